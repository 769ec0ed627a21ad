/*
 * Enemy collision handling: touching MainBlob kills the player unless they have won, and a
 * PlayerMatter hit within 15 units starts a fade that shrinks the target to nothing over FadeTime
 * seconds and then destroys it. The fade runs on a wall-clock DateTime deadline checked in OnGUI.
 */
using UnityEngine;

public class DeleteOnCollision : MonoBehaviour {

    public Transform TargetGameObject;
    public Rigidbody TargetRigidBody;
    public Collider TargetCollider;

    /// <summary>
    /// MinValue means no fade is running; otherwise it holds the moment the fade ends.
    /// </summary>
    private System.DateTime m_timerFade = System.DateTime.MinValue;
    public float FadeTime = 1.0f;
	void OnGUI () {

        if (m_timerFade != System.DateTime.MinValue)
        {
            // Seconds left over the fade length gives the scale; e.g. FadeTime 1 with 0.25 s left
            // gives scale 0.25.
            float timerSeconds = (float)(m_timerFade - System.DateTime.Now).TotalSeconds;
            float currentScale = timerSeconds / FadeTime;
            if (currentScale > 0)
            {
                Vector3 newScale = Vector3.one * (currentScale);
                TargetGameObject.localScale = newScale;
            }
            else
            {
                // Once time is up, this object is deactivated and GameLogic is asked to destroy
                // the target.
                gameObject.SetActiveRecursively(false);
                GameLogic.Singleton.DestroyGameObject(TargetGameObject.gameObject);
            }
        }
	}

    void OnCollisionEnter(Collision other)
    {
        //did this object collide with a player?
        if (other.gameObject.name.Equals("MainBlob"))
        {
	       	// After a MainBlob hit, execution still goes on to the PlayerMatter check below.
	       	if(GameLogic.Singleton.playerEntity.GetPlayerState() != PlayerEntity.PlayerState.win)
	       	{
		        GameLogic.Singleton.playerEntity.GroosomDeath(null);
		    }
        }
        else if (other.gameObject.name.Equals("Influence"))
        {
            // Influence collisions are ignored entirely.
            return;
        }

        //did this object collide with a matter of our player?
        PlayerMatter pMatter = other.gameObject.GetComponent<PlayerMatter>();
        if (pMatter)
        {
           float dist = Vector3.Distance(transform.position, other.transform.position);
           if (dist <= 15.0f)
            {
                Debug.Log(string.Format("Enemy killed by={0}", other.gameObject.name));
                // Only the first qualifying hit starts the timer; later hits leave the deadline as
                // it is.
                if (m_timerFade == System.DateTime.MinValue)
                {
                    m_timerFade = System.DateTime.Now + System.TimeSpan.FromSeconds(FadeTime);
                    if (TargetRigidBody)
                    {
                        // Physics is removed and the collider disabled so the shrinking target
                        // stops colliding; this happens only when a rigidbody is assigned.
                        GameLogic.Singleton.DestroyRigidBody(TargetRigidBody);
                        TargetCollider.enabled = false;
                    }
                }
            }
        }
    }
}
