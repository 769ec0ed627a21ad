/*
 * Keeps the boss core tied to the boss's main blob and drives its collider size, its eye sprite
 * and its reaction to other boss pieces. Each frame the core snaps to the main blob's position.
 * Each physics step it eases toward its parent matter, eases its sphere collider radius toward a
 * target, and moves and reframes the eye from the blob's velocity and the aim object's rotation.
 * Its trigger callbacks handle overlapping influence colliders of other BossMatter pieces:
 * repelling, recombining, pulling the blob toward larger pieces, or pushing smaller moveable ones.
 * All of this goes through BossEntity.Singleton, so that singleton and its MainBlob must exist
 * before these callbacks run.
 */
using UnityEngine;
using System;


public class BossCore : MonoBehaviour
{
    /// <summary>
    /// Local x range of the eye texture; m_eyePos 0 maps to the minimum and 1 to the maximum.
    /// </summary>
    const float m_minEyePos = -0.25f;
    const float m_maxEyePos = 0.5f;

    private BossMatter m_parentMatter;

    public GameObject AimPivot;
    public GameObject Influence;
    public GameObject Eye;
    public UITexture EyeTexture;
    /// <summary>
    /// Radius the sphere collider eases toward in FixedUpdate; SetRadius changes only this target,
    /// never the collider directly.
    /// </summary>
    private float m_targetRadius;

    public float RepelForce = 110.0f;


    public float GetRadius()
    {
        return m_targetRadius;
    }

    public void SetRadius(float radius)
    {
        m_targetRadius = radius;
    }

    void Awake()
    {
        // Seeds the target from the starting radius so the easing in FixedUpdate begins at rest;
        // the cast assumes a SphereCollider is attached.
        m_targetRadius = (collider as SphereCollider).radius;
    }

    /// <summary>
    /// Next wall-clock time the eye sprite may change; MinValue makes the first physics step update
    /// it at once.
    /// </summary>
    private DateTime m_timerExpression = DateTime.MinValue;

    /// <summary>
    /// Blend factor for the eye's x position, 0 for the left end and 1 for the right.
    /// </summary>
    private float m_eyePos = 1;
    void Update()
    {
        SetDefaultPosition(BossEntity.Singleton.MainBlob.transform.position);

    }
    
    void FixedUpdate()
    {
        if (m_parentMatter)
        {
            // Covers a fraction 10 * fixedDeltaTime of the remaining gap each step, for example
            // 0.2 at a 0.02 s step, so the core trails the parent and slows as it nears it.
            transform.position = Vector3.Lerp(transform.position, m_parentMatter.transform.position, Time.fixedDeltaTime * 10.0f);
        }

        if (collider && collider is SphereCollider)
        {
            (collider as SphereCollider).radius = Mathf.Lerp((collider as SphereCollider).radius, m_targetRadius, Time.fixedDeltaTime * 10.0f);
        }

        //Eye
        Vector3 posEye = EyeTexture.gameObject.transform.localPosition;
        // Moving left faster than 1 unit/s drifts the eye toward 0, and moving right faster than 1
        // drifts it toward 1; between these speeds the eye keeps its place.
        if (BossEntity.Singleton.MainBlob.rigidbody.velocity.x < -1)
        {
            m_eyePos = Mathf.Lerp(m_eyePos, 0, Time.fixedDeltaTime);
        }
        else if (BossEntity.Singleton.MainBlob.rigidbody.velocity.x > 1)
        {
            m_eyePos = Mathf.Lerp(m_eyePos, 1, Time.fixedDeltaTime);
        }
        // For example, m_eyePos 0.5 gives x = -0.25 + 0.75 * 0.5 = 0.125.
        posEye.x = Mathf.Lerp(m_minEyePos, m_maxEyePos, m_eyePos);
        EyeTexture.gameObject.transform.localPosition = posEye;

        
        if (m_timerExpression < DateTime.Now)
        {
            // Uses DateTime.Now, so the 0.25 s throttle follows wall-clock time rather than
            // Time.timeScale.
            m_timerExpression = DateTime.Now + TimeSpan.FromSeconds(0.25f);
            float ZAngle = BossEntity.Singleton.AimObject.transform.rotation.eulerAngles.z;
            Rect uvRect = EyeTexture.uvRect;
            // Each 45-degree sector picks a column at x steps of 0.25, and the pattern repeats
            // after 180 degrees; for example, 100 degrees is under 135 and gives x 0.5.
            if (ZAngle < 45)
            {
                uvRect.x = 0;
            }
            else if (ZAngle < 90)
            {
                uvRect.x = 0.25f;
            }
            else if (ZAngle < 135)
            {
                uvRect.x = 0.50f;
            }
            else if (ZAngle < 180)
            {
                uvRect.x = 0.75f;
            }
            else if (ZAngle < 225)
            {
                uvRect.x = 0.00f;
            }
            else if (ZAngle < 270)
            {
                uvRect.x = 0.25f;
            }
            else if (ZAngle < 315)
            {
                uvRect.x = 0.50f;
            }
            else
            {
                uvRect.x = 0.75f;
            }

            // Only angles strictly between 90 and 270 pick the second row, so 100 degrees gives y
            // 0.25, while exactly 90 or 270 keeps row 0.
            if (90 < ZAngle && ZAngle < 270)
            {
                uvRect.y = 0.25f;
            }
            else
            {
                uvRect.y = 0;
            }
            EyeTexture.uvRect = uvRect;
        }
    }

    public void SetDefaultPosition(Vector3 position)
    {
        transform.position = position;
    }

    public void SetParentMatter(BossMatter parentMatter)
    {
        m_parentMatter = parentMatter;
    }


    void OnTriggerEnter(Collider other)
    {
        // Entering runs the same handling as staying, so the first overlapping step already
        // applies forces or recombines.
        OnTriggerStay(other);
    }

    void OnTriggerStay(Collider other)
    {
        BossMatter mainBlob = BossEntity.Singleton.MainBlob;
        // The main blob's own influence field is skipped.
        if (mainBlob.InfluenceCollider == other.gameObject)
        {
            return;
        }

        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("InfluenceCollider")))
        {
            float sizeSelf = BossEntity.Singleton.MainBlob.GetSize();
            float distanceToCenter = Vector3.Distance(transform.position, other.transform.position);

            // The influence collider is expected on a child of the BossMatter object; if that
            // parent has no BossMatter, the overlap is ignored.
            BossMatter otherMatter = other.gameObject.transform.parent.gameObject.GetComponent<BossMatter>();

            if (null == otherMatter)
            {
                return;
            }

			if(otherMatter.GetMatterState(BossMatter.MatterState.reversePolarity))
            {
                // Added on every physics step the overlap lasts, whichever distance branch below
                // applies.
                BossEntity.Singleton.MainBlob.rigidbody.AddForce(Vector3.up * RepelForce);

            }
            // Within 8 units the other piece is merged back through Recombine, and no pull or push
            // is applied.
            if (distanceToCenter < 8.0f)
            {
                BossEntity.Singleton.Recombine(otherMatter);
            }
            else if(other.transform.parent.localScale.x > sizeSelf)
            {
                if (distanceToCenter > 0.0f)
                {
                    // The offset below is not normalized, so the force grows with the square of
                    // the distance: at distance 10 and size 2 this gives 10 * 2 * 0.02 = 0.4,
                    // times 25 is 10, and on a 10-unit offset the force is 100.
                    float powerFieldCalc = distanceToCenter * sizeSelf * 0.02f; //magic
                    Vector3 grate = (other.transform.position - transform.position);
				

						// A reverse-polarity piece's repel force was added above, so it does not pull.
						if (!otherMatter.GetMatterState(BossMatter.MatterState.reversePolarity))
                    {
                        BossEntity.Singleton.MainBlob.rigidbody.AddForce(grate * powerFieldCalc * 25);
                    }
                    GameLogic.Singleton.CapVelocity(BossEntity.Singleton.MainBlob.rigidbody);
                }

            }
            else if (otherMatter.MoveableUnit != null)
            {
                // Re-parents the piece's object under its MoveableUnit before pushing that unit's
                // rigidbody.
                other.transform.parent.transform.parent = otherMatter.MoveableUnit.transform;

                // Positive when the distance exceeds the piece's scale, so the push goes toward
                // the core: scale 5, distance 10 and size 2 give (5 - 10) * 2 * -0.04 = 0.4, a
                // velocity change of 4 along the 10-unit vector; inside the scale the sign flips
                // and the push goes away.
                float strengthCalc = (other.transform.localScale.x - distanceToCenter) * sizeSelf * -0.04f; //magic
                Vector3 vector = transform.position - other.transform.position;
				
                Rigidbody grateBody = otherMatter.MoveableUnit.GetComponent<Rigidbody>();
                if (grateBody)
                {
                    if (otherMatter.GetMatterState(BossMatter.MatterState.reversePolarity))
                    {
                        // Reverse polarity turns the push around.
                        grateBody.AddForce(-vector * strengthCalc, ForceMode.VelocityChange);
                    }
                    else
                    {
                        grateBody.AddForce(vector * strengthCalc, ForceMode.VelocityChange);
                    }
                    GameLogic.Singleton.CapVelocity(grateBody);
                }
            }
        }
    }
}
