using UnityEngine;


/// <summary>
/// Pushes the object back inside a target's box each physics step, treating localScale as full
/// size.
/// </summary>
public class KeepInBounds : MonoBehaviour {

    public MeshRenderer m_boundsTarget = null;
	
	void FixedUpdate() {
		
        if (m_boundsTarget)
        {
            // move the top left corner to within our target's top left corner
            Vector3 thisPos = transform.position - transform.localScale * 0.5f;
            Vector3 thatPos = m_boundsTarget.transform.position - m_boundsTarget.transform.localScale * 0.5f; ;

            thisPos.x = Mathf.Max(thisPos.x, thatPos.x);
            thisPos.y = Mathf.Max(thisPos.y, thatPos.y);
            thisPos.z = Mathf.Max(thisPos.z, thatPos.z);

            Vector3 newPosition = thisPos + transform.localScale * 0.5f;

            // Only one corner is corrected per step, so the far side waits for the next step.
            if (newPosition != transform.position)
            {
                transform.position = newPosition;
                return;
            }

            // next do the bottom right corner
            thisPos = transform.position + transform.localScale * 0.5f;
            // Localscale stands for size, so parenting or non-unit meshes make the box differ.
            thatPos = m_boundsTarget.transform.position + m_boundsTarget.transform.localScale * 0.5f;

            // move the bottom right corner to within our target's
            thisPos.x = Mathf.Min(thisPos.x, thatPos.x);
            thisPos.y = Mathf.Min(thisPos.y, thatPos.y);
            thisPos.z = Mathf.Min(thisPos.z, thatPos.z);

            newPosition = thisPos - transform.localScale * 0.5f;

            if (newPosition != transform.position)
            {
                transform.position = newPosition;
                return;
            }
        }
	}
    /// <summary>
    /// Same test as FixedUpdate without moving; false when no target is set.
    /// </summary>
    public bool IsOutOfBounds()
    {
        if (m_boundsTarget)
        {
            // move the top left corner to within our target's top left corner
            Vector3 thisPos = transform.position - transform.localScale * 0.5f;
            Vector3 thatPos = m_boundsTarget.transform.position - m_boundsTarget.transform.localScale * 0.5f; ;

            thisPos.x = Mathf.Max(thisPos.x, thatPos.x);
            thisPos.y = Mathf.Max(thisPos.y, thatPos.y);
            thisPos.z = Mathf.Max(thisPos.z, thatPos.z);

            Vector3 newPosition = thisPos + transform.localScale * 0.5f;

            if (newPosition != transform.position)
            {
                return true;
            }

            // next do the bottom right corner
            thisPos = transform.position + transform.localScale * 0.5f;
            thatPos = m_boundsTarget.transform.position + m_boundsTarget.transform.localScale * 0.5f;

            // move the bottom right corner to within our target's
            thisPos.x = Mathf.Min(thisPos.x, thatPos.x);
            thisPos.y = Mathf.Min(thisPos.y, thatPos.y);
            thisPos.z = Mathf.Min(thisPos.z, thatPos.z);

            newPosition = thisPos - transform.localScale * 0.5f;

            if (newPosition != transform.position)
            {
                return true;
            }
        }
        return false;
    }
	
}
