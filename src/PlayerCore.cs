/*
 * Drives the player's core sphere: it eases its SphereCollider radius toward a target set through
 * SetRadius, trails the PlayerMatter given to SetParentMatter each physics step, and animates an
 * eye texture from the main blob's velocity and the aim angle. Two repeating invokes started in
 * Start run the radius and eye smoothing on fixed intervals rather than every frame. Its trigger
 * callbacks react to objects on the InfluenceCollider layer. Close pieces are recombined into the
 * player, larger ones pull the main blob toward them, and others with a moveable unit are parented
 * to it and given a velocity change. The main blob, aim object and velocity cap are all reached
 * through GameLogic.Singleton.
 */
using System;
using UnityEngine;



public class PlayerCore : MonoBehaviour
{
    public UILabel NGUILabel;
    private PlayerMatter m_parentMatter;

    public GameObject AimPivot;

    public GameObject Influence;

    public GameObject MainCamera;

    public GameObject ProgressBar;

    public UITexture EyeTexture;
    /// <summary>
    /// Radius the SphereCollider eases toward; seeded from the collider in Awake and afterwards set
    /// by PlayerEntity through SetRadius.
    /// </summary>
    public float m_targetRadius;

    /// <summary>
    /// -0.25 and 0.5 are the eye's local x at m_eyePos 0 and 1, the same values LerpEye maps onto.
    /// </summary>
    private const float m_minEyePos = -0.25f;

    private const float m_maxEyePos = 0.5f;

    /// <summary>
    /// Next wall-clock time the eye's UV frame may change; MinValue makes the first LerpEye call
    /// update it at once.
    /// </summary>
    private DateTime m_timerExpression = DateTime.MinValue;

    /// <summary>
    /// Blend factor from 0 (eye fully left) to 1 (fully right); starting at 1 places the eye at x
    /// 0.5.
    /// </summary>
    private float m_eyePos = 1f;

    /// <summary>
    /// Upward force added to the main blob on each trigger callback with a reverse-polarity piece.
    /// </summary>
    public float RepelForce = 110f;

    public PlayerCore()
    {
    }

    public float GetRadius()
    {
        return m_targetRadius;
    }

    public void SetRadius(float radius)
    {
        m_targetRadius = radius;
    }

    private void Awake()
    {
        // Requires a SphereCollider on this object; with any other collider the cast yields null
        // and this line throws.
        m_targetRadius = (collider as SphereCollider).radius;
    }

    private void Start()
    {
        // InvokeRepeating calls by method name, so renaming LerpRadius or LerpEye stops them
        // without an error; the direct calls below apply a first step without waiting for the 0.2
        // s and 0.02 s delays.
        InvokeRepeating("LerpRadius", 0.2f, 0.2f);
        InvokeRepeating("LerpEye", 0.02f, 0.02f);
        LerpRadius();
        LerpEye();
    }

    private void LerpRadius()
    {
        // Moves the radius a fixed fraction of the gap each 0.2 s tick: with fixedDeltaTime 0.02
        // the factor is 0.2, so radius 4 toward target 6 becomes 4.4, then 4.72.
        if ((bool)collider && collider is SphereCollider)
        {
            (collider as SphereCollider).radius = Mathf.Lerp((collider as SphereCollider).radius,
                m_targetRadius, Time.fixedDeltaTime * 10);
        }
    }

    private void LerpEye()
    {
        Vector3 localPosition = EyeTexture.gameObject.transform.localPosition;
        // Between -1 and 1 on x neither branch runs, so the eye holds its last position instead of
        // drifting back to center.
        if (GameLogic.Singleton.playerEntity.MainBlob.rigidbody.velocity.x < -1f)
        {
            m_eyePos = Mathf.Lerp(m_eyePos, 0f, Time.fixedDeltaTime);
        }
        else if (GameLogic.Singleton.playerEntity.MainBlob.rigidbody.velocity.x > 1f)
        {
            m_eyePos = Mathf.Lerp(m_eyePos, 1f, Time.fixedDeltaTime);
        }

        // Maps the blend onto local x, e.g. m_eyePos 0.5 gives -0.25 + 0.5 × 0.75 = 0.125.
        localPosition.x = Mathf.Lerp(-0.25f, 0.5f, m_eyePos);
        EyeTexture.gameObject.transform.localPosition = localPosition;
        // UV frame changes are throttled to once per 0.25 s of wall-clock time, independent of the
        // 0.02 s invoke rate.
        if (m_timerExpression < DateTime.Now)
        {
            m_timerExpression = DateTime.Now + TimeSpan.FromSeconds(0.25);
            // eulerAngles.z lies in [0, 360), so the chain below covers every aim angle.
            float z = GameLogic.Singleton.playerEntity.AimObject.transform.rotation.eulerAngles.z;
            Rect uvRect = EyeTexture.uvRect;
            // Picks one of four 0.25-wide columns per 45-degree band, the same column sequence
            // repeating for each half turn; e.g. z 100 gives x 0.5 and z 300 also gives 0.5.
            if (z < 45f)
            {
                uvRect.x = 0f;
            }
            else if (z < 90f)
            {
                uvRect.x = 0.25f;
            }
            else if (z < 135f)
            {
                uvRect.x = 0.5f;
            }
            else if (z < 180f)
            {
                uvRect.x = 0.75f;
            }
            else if (z < 225f)
            {
                uvRect.x = 0f;
            }
            else if (z < 270f)
            {
                uvRect.x = 0.25f;
            }
            else if (z < 315f)
            {
                uvRect.x = 0.5f;
            }
            else
            {
                uvRect.x = 0.75f;
            }

            // Row 0.75 for aims strictly between 90 and 270 degrees, 0.5 otherwise, so z 100 lands
            // on (0.5, 0.75) and z 300 on (0.5, 0.5); exactly 90 or 270 takes 0.5.
            if (90f < z && z < 270f)
            {
                uvRect.y = 0.75f;
            }
            else
            {
                uvRect.y = 0.5f;
            }

            EyeTexture.uvRect = uvRect;
        }
    }

    private void FixedUpdate()
    {
        if (m_parentMatter)
        {
            // Eases toward the parent matter by 10 × fixedDeltaTime of the gap per step (0.2 at a
            // 0.02 s step); until SetParentMatter is called the core does not move here.
            transform.position = Vector3.Lerp(transform.position, m_parentMatter.transform.position,
                Time.fixedDeltaTime * 10);
        }
    }

    public void SetDefaultPosition(Vector3 position)
    {
        transform.position = position;
    }

    public void SetParentMatter(PlayerMatter parentMatter)
    {
        m_parentMatter = parentMatter;
    }

    /// <summary>
    /// Unity Method ColliderEvent
    /// OnTriggerExit is called when a Collider has stopped touching the trigger colliders. 
    /// In situations where zero total time is spent touching (eg. if the movement of one object 
    /// would cause it to just graze another, or both objects are passing through each other), 
    /// the OnTriggerExit function may not be called. 
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerExit(Collider other)
    {
        PlayerMatter playerMatter = GameLogic.Singleton.playerEntity.MainBlob;
        // Skips the main blob's own influence collider; for other InfluenceCollider-layer objects,
        // clearing their PlayerMatter's parent undoes the MoveableUnit parenting done in
        // OnTriggerStay. Expects that collider's object to have a parent transform.
        if (playerMatter.InfluenceCollider != other.gameObject)
        {
            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("InfluenceCollider")))
            {
                PlayerMatter otherMatter = other.gameObject.transform.parent.gameObject
                    .GetComponent<PlayerMatter>();
                if ((bool)otherMatter) otherMatter.transform.parent = null;
            }
        }
    }

    /// <summary>
    /// Unity Method  including colliders enter the trigger zone.
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerEnter(Collider other)
    {
        // Boss-tagged colliders are ignored here as in OnTriggerStay; otherwise the first contact
        // gets the same handling as a continuing one.
        if ((bool)other && other.tag.Equals("Boss"))
        {
            return;
        }

        OnTriggerStay(other);
    }

    private void OnTriggerStay(Collider other)
    {
        if ((bool)other && other.tag.Equals("Boss"))
        {
            return;
        }

        PlayerMatter playerMatter = null;
        // Leaves playerMatter null if GameLogic, the player entity or its main blob is missing, so
        // the own-collider check below is skipped.
        if (null != GameLogic.Singleton && null != GameLogic.Singleton.playerEntity &&
            null != GameLogic.Singleton.playerEntity.MainBlob)
        {
            playerMatter = GameLogic.Singleton.playerEntity.MainBlob;
        }

        if ((bool)playerMatter && playerMatter.InfluenceCollider == other.gameObject)
        {
            return;
        }

        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("InfluenceCollider")))
        {
            PlayerEntity playerEntity = GameLogic.Singleton.playerEntity;
            float size = playerEntity.MainBlob.GetSize();
            float distance = Vector3.Distance(transform.position, other.transform.position);
            PlayerMatter otherMatter =
                other.gameObject.transform.parent.gameObject.GetComponent<PlayerMatter>();
            // Reverse polarity adds RepelForce straight up on every stay callback while
            // overlapping, before the distance checks, so it applies even when the piece is then
            // recombined.
            if ((bool)otherMatter && otherMatter.GetMatterState(PlayerMatter.MatterState.reversePolarity))
            {
                GameLogic.Singleton.playerEntity.MainBlob.rigidbody.AddForce(Vector3.up * RepelForce);
            }

            // Within 10 units the piece is absorbed via Recombine and no pull or push follows;
            // Recombine ignores pieces already marked for deletion, so repeated stay calls don't
            // absorb the same piece twice.
            if (distance < 10f)
            {
                GameLogic.Singleton.playerEntity.Recombine(otherMatter);
                return;
            }

            // Compares the other's parent scale with the main blob's size: a larger one attracts
            // the main blob, otherwise the other piece is moved.
            if (other.transform.parent.localScale.x > size)
            {
                if (distance > 0f)
                {
                    // Force grows with the square of the distance because toOther is not
                    // normalized: distance 20 and size 4 give 20 × 4 × 0.02 = 1.6, times 25 and a
                    // length-20 vector, about 800.
                    float pullStrength = distance * size * 0.02f;
                    Vector3 toOther = other.transform.position - transform.position;
                    // A reverse-polarity piece's repel force was added above, so it does not pull.
                    if (!((bool)otherMatter && otherMatter.GetMatterState(PlayerMatter.MatterState.reversePolarity)))
                    {
                        GameLogic.Singleton.playerEntity.MainBlob.rigidbody.AddForce(toOther * pullStrength * 25f);
                    }

                    // Velocity is capped even when the reverse-polarity case added no pull.
                    GameLogic.Singleton.CapVelocity(GameLogic.Singleton.playerEntity.MainBlob.rigidbody);
                    return;
                }
            }
            else if ((bool)otherMatter && otherMatter.MoveableUnit != null)
            {
                // Parents the piece under its moveable unit so it travels with it; OnTriggerExit
                // clears this parent again.
                otherMatter.transform.parent = otherMatter.MoveableUnit.transform;

                // Sign flips at the collider's own scale: localScale.x 12, distance 15 and size 4
                // give (12 − 15) × 4 × −0.04 = 0.48, and with the length-15 fromOther that is a
                // 7.2 velocity change toward this core; closer than 12 the value turns negative
                // and sends the unit away.
                float pushStrength = (other.transform.localScale.x - distance) * size * -0.04f;
                Vector3 fromOther = transform.position - other.transform.position;
                Rigidbody mainRigidbody = otherMatter.MoveableUnit.GetComponent<Rigidbody>();

                if ((bool) mainRigidbody)
                {
                    // Reverse polarity inverts the direction; VelocityChange ignores the unit's
                    // mass.
                    if (otherMatter.GetMatterState(PlayerMatter.MatterState.reversePolarity))
                    {
                        mainRigidbody.AddForce(-fromOther * pushStrength, ForceMode.VelocityChange);
                    }
                    else
                    {
                        mainRigidbody.AddForce(fromOther * pushStrength, ForceMode.VelocityChange);
                    }

                    GameLogic.Singleton.CapVelocity(mainRigidbody);
                }
            }
        }
    }
}
