using UnityEngine;

/// <summary>
/// Touch thumb stick: a press and drag move position within -1..1, a release centres it. The aim
/// stick ("AimThumbStick") shoots on release, before it centres, so the shot goes where it aimed.
/// </summary>
public class UIJoystick : MonoBehaviour
{
    public Vector2 position = Vector2.zero;
    public float radius = 100.0f;
    public GameLogic GameLogicReciever;

    private Vector2 m_drag = Vector2.zero;

    void OnPress( bool pressed )
    {
        if ( false == pressed && name == "AimThumbStick" && null != GameLogicReciever )
        {
            GameLogicReciever.OnAimTouchUp();
        }
        m_drag = Vector2.zero;
        position = Vector2.zero;
    }

    void OnDrag( Vector2 delta )
    {
        // Drag deltas add up; position is their sum over the radius, clamped per axis.
        m_drag.x += delta.x;
        m_drag.y += delta.y;
        position = new Vector2( Mathf.Clamp( m_drag.x / radius, -1.0f, 1.0f ), Mathf.Clamp( m_drag.y / radius, -1.0f, 1.0f ) );
    }
}
