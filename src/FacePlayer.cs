/*
 * Turns this object so its back faces the player's MainBlob, keeping its starting pitch and roll.
 * A yaw offset drifts towards a new random target between -30 and 30 degrees, picked every two
 * seconds.
 */
using UnityEngine;

public class FacePlayer : MonoBehaviour {
    private float m_offset = 0.0f;
    private float m_targetOffset = 0.0f;
    private Vector3 m_eulers = Vector3.zero;
    private System.DateTime m_timerOffset = System.DateTime.MinValue;
	void Start()
	{
		m_eulers = transform.rotation.eulerAngles;
	}
	void OnGUI()
	{
		transform.LookAt(GameLogic.Singleton.playerEntity.MainBlob.transform.position);
		transform.Rotate(0.0f, 180.0f, 0.0f);
        // Only the yaw from LookAt is kept, plus the offset; x and z come from the starting
        // rotation.
        transform.rotation = Quaternion.Euler(m_eulers.x, transform.rotation.eulerAngles.y + m_offset, m_eulers.z);

        // used to randomize the facing
        if (m_timerOffset < System.DateTime.Now)
        {
            m_timerOffset = System.DateTime.Now + System.TimeSpan.FromSeconds(2);
            m_targetOffset = Random.Range(-30.0f, 30.0f);
        }

        // lerp towards the offset
        m_offset = Mathf.Lerp(m_offset, m_targetOffset, Time.deltaTime);


	}
}
