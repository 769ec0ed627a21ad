/*
 * Pulls a piece of player matter toward this object's centre once a SubMatter object enters its
 * trigger. FixedUpdate moves the piece by a fraction fixedDeltaTime of the gap each step until it
 * is within 0.5 units. It lets the piece go as soon as the piece is in the reverseMitosis state.
 */
using UnityEngine;

public class ReversePolarity : MonoBehaviour
{
    private bool m_moveToCenter = false;

    private PlayerMatter m_matter;

    void Start ()
    {
    }
    
    void FixedUpdate()
    {
        if (m_moveToCenter == true)
        {
            if (m_matter && m_matter.GetMatterState(PlayerMatter.MatterState.reverseMitosis))
            {
                m_matter = null;
                m_moveToCenter = false;
                return;
            }
            else if (m_matter)
            {
                var distanceCalc = Vector3.Distance(m_matter.transform.position, transform.position);
                if (distanceCalc > 0.5f)
                {
                    m_matter.transform.position = Vector3.Lerp(m_matter.transform.position, transform.position, Time.fixedDeltaTime);
                }
                else
                {
                    m_moveToCenter = false;
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // A SubMatter object without a PlayerMatter component leaves m_matter null, so FixedUpdate
        // moves nothing.
        if (other.gameObject.name == "SubMatter" && other.gameObject)
        {
            m_moveToCenter = true;
            PlayerMatter parentMatter = other.gameObject.GetComponent<PlayerMatter>();
            m_matter = parentMatter;
        }
    }
}
