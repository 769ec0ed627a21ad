/*
 * Drives one piece of the boss's matter, either the main blob or a split-off piece, from Unity
 * physics callbacks. A collision stops a piece, turns its collider into a trigger and spawns a
 * gravity-field effect. Trigger contacts apply gravity, deceleration and death rules to the main
 * blob, and the polarity rule to other pieces. Per-piece flags live in a state dictionary; the
 * reverseMitosis flag together with TimerMitosis makes FixedUpdate slide a piece back and merge
 * its size into the main blob. Scale is only stored as a target and eased toward it each physics
 * step, and most boss-wide actions are forwarded to BossEntity.Singleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class BossMatter : MonoBehaviour
{
    /// <summary>
    /// Last death cause chosen in DoDeath; it starts as BASE and keeps its previous value when a
    /// hazard name matches none of the keywords.
    /// </summary>
    private DeathTypes m_deathType;

    /// <summary>
    /// Child object enabled once the piece sticks, with spawned field effects parented under it;
    /// OnCollisionEnter skips all its sticking logic while this is unset.
    /// </summary>
    public GameObject InfluenceCollider;
    public GameObject MoveableUnit; //stored object being hit

    /// <summary>
    /// Field-effect prefabs indexed by piece size / 2 when a piece sticks; a size whose index is
    /// past the end spawns no effect.
    /// </summary>
    public List<GameObject> gravityFieldsIn;
    /// <summary>
    /// Field-effect prefabs for reverse polarity, indexed by (max size - main blob size) / 2.
    /// </summary>
    public List<GameObject> gravityFieldsPolarity;

    public enum MatterState
    {
        // negative gravity field increase decrease speed
        inhibited,

        reversePolarity, // postive gravity fields increase speed
        reverseMitosis
    }

    public enum DeathTypes
    {
        BASE,
        SPIKES,
        FIRE,
        TESLA,
        GRINDER
    }
    /// <summary>
    /// Per-piece flags; a state that was never set reads as false through GetMatterState.
    /// </summary>
    private Dictionary<MatterState, Boolean> matterDictionary = new Dictionary<MatterState, Boolean>();
    /// <summary>
    /// World position the piece slides back from during reverse mitosis; Start sets it to the spawn
    /// position.
    /// </summary>
    [HideInInspector]
    public Vector3 SourcePosition = Vector3.zero;
    /// <summary>
    /// Moment the reverse-mitosis merge happens; MinValue marks no pending merge.
    /// </summary>
    [HideInInspector]
    public DateTime TimerMitosis = DateTime.MinValue;

    /// <summary>
    /// Scale the object eases toward; GetSize reports this target, not the current scale.
    /// </summary>
    private Vector3 m_targetSize = Vector3.one;

    /// <summary>
    /// Parent of the main blob at start-up, restored when it leaves a platform.
    /// </summary>
    private Transform m_oldParent;

    /// <summary>
    /// Boss deceleration saved just before a slippery surface or a ramp sets it to zero.
    /// </summary>
    private float m_deceleration;

    /// <summary>
    /// Reads BossEntity.Singleton and its MainBlob, so both must exist before any matter starts.
    /// </summary>
    private void Start()
    {
        SourcePosition = transform.position;

        m_oldParent = BossEntity.Singleton.MainBlob.transform.parent;
    }

    /// <summary>
    /// Sends the named event to an FSM component on this same object; without one it only logs the
    /// event name.
    /// </summary>
    public void SetFSMState(string eventName)
    {
        PlayMakerFSM fsmComponent = GetComponent<PlayMakerFSM>();
        if (fsmComponent)
        {
            fsmComponent.SendEvent(eventName);
        }
        else
        {
            Debug.Log(string.Format("No FSM change State to: {0}", eventName));
        }
    }

    /// <summary>
    /// Stays zero until the main blob touches a slippery surface or ramp while the boss
    /// deceleration is nonzero.
    /// </summary>
    public float getDeceleration()
    {
        return m_deceleration;
    }


    /// <summary>
    /// This and the next four methods forward unchanged to BossEntity.Singleton.
    /// </summary>
    public void MoveTo(GameObject point)
    {
        BossEntity.Singleton.MoveTo(point);
    }

    public void Mitosis()
    {
        BossEntity.Singleton.Mitosis();
    }

    public void Mitosis(float size)
    {
        BossEntity.Singleton.Mitosis(size);
    }

    public void AimAtObject(GameObject obj)
    {
        BossEntity.Singleton.AimAtObject(obj);
    }

    public void ReverseMitosis()
    {
        BossEntity.Singleton.ReverseMitosis();
    }

/// <summary>
/// Moves a fraction fixedDeltaTime * 10 of the remaining gap each step; at a 0.02 s step that is
/// 20%, so a change from 1 to 2 gives 1.2, then 1.36.
/// </summary>
private void UpdateScale()
{
	transform.localScale = Vector3.Lerp(transform.localScale, m_targetSize, Time.fixedDeltaTime * 10f);
}

    void FixedUpdate()
    {
        //If Matter is Protoplasma
        if (transform.rigidbody)
        {
            // Waking the body every physics step keeps it from sleeping while it rests against
            // something.
            transform.rigidbody.WakeUp();
        }

        // Handle Scaling
        // this is the correct location for all updates of scale 
        UpdateScale();

        if (this.GetMatterState(MatterState.reverseMitosis))
        {

            // Time is up return me to the MainBlob then combine the blob back, de-scale size
            if (TimerMitosis < DateTime.Now)
            {
                // Merge example: main blob 3 plus piece 2 gives 5, which the next line caps to a
                // maximum of 4.
                float newSize = BossEntity.Singleton.MainBlob.GetSize() + this.GetSize();

                newSize = Mathf.Min(newSize, BossEntity.Singleton.GetMaxSize());

                BossEntity.Singleton.MainBlob.SetSize(newSize);

                // The radius set below is massRadius + min size, which works out to newSize.
                float massRadius = newSize - BossEntity.Singleton.GetMinSize();

                // The core collider is off while its radius changes and is switched back on only
                // if MainBlob is still present.
                BossEntity.Singleton.GetMainCore().collider.enabled = false;
                BossEntity.Singleton.GetMainCore().SetRadius(massRadius + BossEntity.Singleton.GetMinSize());
                
                if (BossEntity.Singleton.MainBlob)
                {
                    BossEntity.Singleton.GetMainCore().collider.enabled = true;
                }
                 
                if (BossEntity.Singleton.PieceList.Contains(this))
                {
                    BossEntity.Singleton.PieceList.Remove(this);
                }

                // Destroy Me, who is Me? What is Me? 
                BossEntity.Singleton.DestroyMatterSafe(this);
                TimerMitosis = DateTime.MinValue;
            }
            // Linear transition back to the main blob
            else
            {	
                // With t = 1 - secondsLeft, clamped by Lerp, the piece stays at SourcePosition
                // until one second remains, then moves linearly; 0.25 s left puts it 75% of the
                // way to the main blob.
                float timeleft = (float)(TimerMitosis - DateTime.Now).TotalSeconds;
                transform.position = Vector3.Lerp(SourcePosition, BossEntity.Singleton.MainBlob.transform.position, 1 - timeleft);
            }
        }
    }

    /// <summary>
    /// VelocityChange ignores mass, so the push is 200 times the direction whatever the piece's
    /// size, and GameLogic then caps the speed.
    /// </summary>
    public void Move(Vector3 moveDirection)
	{
        rigidbody.AddForce(moveDirection * 200, ForceMode.VelocityChange);
        GameLogic.Singleton.CapVelocity(rigidbody);
    }

    /// <summary>
    /// Does nothing when no Rigidbody is attached.
    /// </summary>
    public void SetMass(float mass)
    {
        Rigidbody rbody = GetComponent<Rigidbody>();
        if (rbody)
        {
            rbody.mass = mass;
        }
    }

    public void SetDrag(float drag)
    {
        rigidbody.drag = drag;
    }

    /// <summary>
    /// Only the target is stored; FixedUpdate eases the actual scale toward it.
    /// </summary>
    public void SetSize(float size)
    {
        m_targetSize = new Vector3(size, size, size);
    }
	
	public float GetSize()
	{
        return m_targetSize.x;
	}

    /// <summary>
    /// Local position, so it is relative to whatever the object is parented to, such as a platform
    /// or a moveable object.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        transform.localPosition = position;
    }

    public bool GetMatterState(MatterState matterState)
    {
        if (matterDictionary.ContainsKey(matterState))
        {
            return matterDictionary[matterState];
        }

        return false; // return false by default
    }

    /// <summary>
    /// Overwrites any earlier value; OnTriggerExit clears the polarity and inhibited flags again.
    /// </summary>
    public void SetMatterState(MatterState matterState, bool value)
    {
        matterDictionary[matterState] = value;
    }

    /// <summary>
    /// Only the main blob reacts, going back to its start-up parent when it leaves a platform; its
    /// world position is captured before reparenting and written back after.
    /// </summary>
    void OnCollisionExit(Collision other)
    {
        if (other.gameObject.tag == "Platform" && name.Equals("MainBlob") && null != BossEntity.Singleton.MainBlob.rigidbody)
        {
            Vector3 position = BossEntity.Singleton.MainBlob.transform.position;
            BossEntity.Singleton.MainBlob.transform.parent = m_oldParent;
            BossEntity.Singleton.MainBlob.transform.position = position;
        }
    }

    /// <summary>
    /// Parenting the main blob to a platform makes it ride along with that platform.
    /// </summary>
    void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.tag == "Platform" && name.Equals("MainBlob") && null != BossEntity.Singleton.MainBlob.rigidbody)
        {
            Vector3 position = BossEntity.Singleton.MainBlob.transform.position;
            BossEntity.Singleton.MainBlob.transform.parent = other.transform;
            BossEntity.Singleton.MainBlob.transform.position = position;
        }

        // Sticking logic applies only to split pieces that have an influence collider, and never
        // to contacts with the main blob or a Grate.
        if (gameObject && !gameObject.name.Equals("MainBlob") && !other.gameObject.name.Equals("MainBlob")
            && InfluenceCollider && !other.gameObject.name.Equals("Grate"))
        {
            // Parenting to the moveable object makes the stuck piece travel with it.
            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Moveable")))
            {
                MoveableUnit = other.gameObject;

                transform.parent = other.transform; // Parent objects to same MoveableEntity, thus the protoplasma can act as one object
            }

            // Any layer other than Bounce makes the piece stick; Bounce gives it a spring pin
            // instead.
            if (other.gameObject.layer != LayerMask.NameToLayer("Bounce"))
            {
                BossEntity.Singleton.IsMoving = false; // No longer moving, will not damage

                BossEntity.Singleton.DestroyRigidBody(rigidbody); // God stop this Matter!!!

                if (InfluenceCollider)
                {
                    InfluenceCollider.gameObject.SetActiveRecursively(true);
                    // Effect index from size: size 3 gives 3 / 2 = 1; an index at or past the end
                    // of the list spawns nothing.
                    int index = (int)GetSize() / 2;
                    if (index < gravityFieldsIn.Count)
                    {
                        GameObject matterObj = (GameObject)Instantiate(gravityFieldsIn[(int)GetSize() / 2], 
                                                                       InfluenceCollider.transform.position, Quaternion.identity);
                        matterObj.name = "influenceEffect";
                        matterObj.transform.parent = InfluenceCollider.transform;
                        matterObj.transform.localPosition = Vector3.zero;
                    }
                }

                (collider as SphereCollider).radius = 0.8f;
                // Stick where Matter collides with SurfaceTension
                collider.isTrigger = true;

                // The stuck piece moves to the MatterCollider layer after its collider becomes a
                // trigger with radius 0.8.
                gameObject.layer = LayerMask.NameToLayer("MatterCollider");

                InfluenceCollider.collider.enabled = true;

                // BossState Changes with SurfaceTension
                if (other.gameObject.layer.Equals(LayerMask.NameToLayer("SurfaceTension")))
                {
                    if (other.gameObject.GetComponent<SurfaceTension>())
                    {
                        SurfaceTension surface = other.gameObject.GetComponent<SurfaceTension>();
                        // Only NonStick changes anything here, by calling the boss's
                        // ReverseMitosis; the other surface layers do nothing.
                        switch (surface.Layer)
                        {
                            case SurfaceTension.SurfaceLayer.NonStick:
                                BossEntity boss = BossEntity.Singleton;
                                boss.ReverseMitosis();
                                break;
                            case SurfaceTension.SurfaceLayer.SpeedUp:
                                break;
                            case SurfaceTension.SurfaceLayer.SlowDown:
                                break;
                            case SurfaceTension.SurfaceLayer.Slippery:
                                break;
                        }
                    }
                }
            }
            else      //SET UP FOR SPRING OBJECTS
            {
                // Looking the pin up by name keeps repeated bounces from adding a second pin.
                if (null == transform.FindChild("BouncePin"))
                {
                    // An empty object is created and cloned, then the template is destroyed,
                    // leaving one empty BouncePin child.
                    GameObject template = new GameObject();
                    GameObject pin = (GameObject)Instantiate(template);
                    Destroy(template);
                    pin.name = "BouncePin";
                    pin.transform.parent = transform;
                    pin.transform.localPosition = Vector3.zero;
                    // The pin's trigger sphere sits at the piece's center with a local scale of
                    // 1.5.
                    pin.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    pin.AddComponent<BouncePin>();
                    SphereCollider pinCollider = pin.AddComponent<SphereCollider>();
                    pinCollider.isTrigger = true;
                }
            }
        }
    }

    /// <summary>
    /// Enter and stay both route to Behaviors, so its effects repeat on every physics step the
    /// contact lasts.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        Behaviors(other);
    }

    void OnTriggerStay(Collider other)
    {
        Behaviors(other);
    }

    /// <summary>
    /// Clearing these flags lets Behaviors apply reverse polarity again on the next entry.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (!name.Equals("MainBlob")) // dirty check for particle collider/ mainBlob collider
        {
            // left my polarity opposition
            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("ReversePolarity")))
            {
                SetMatterState(MatterState.reversePolarity, false);
            }

            // left my inhibitor
            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Inhibited")))
            {
                SetMatterState(MatterState.inhibited, false);
            }
        }
    }

    #region DeathBehaviors
    /// <summary>
    /// Keywords are matched against the upper-cased parent name in order, so a name with both
    /// SPIKES and TESLA counts as spikes; the hazard collider must have a parent.
    /// </summary>
    void DoDeath(Collider collider)
    {
        //  if it's triggered by a death collider
        //  then kill any affected pieces...
        if (GameLogic.Singleton.playerEntity.GetPlayerState() != PlayerEntity.PlayerState.win) // only work while the player is playing
        {
            Debug.Log(collider.transform.parent.name.ToUpper());
            if (collider.transform.parent.name.ToUpper().Contains("SPIKES"))
            {
                m_deathType = BossMatter.DeathTypes.SPIKES;
            }
            else if (collider.transform.parent.name.ToUpper().Contains("BURNER"))
            {
                m_deathType = BossMatter.DeathTypes.FIRE;
            }
            else if (collider.transform.parent.name.ToUpper().Contains("TESLA"))
            {
                m_deathType = BossMatter.DeathTypes.TESLA;
            }
            else if (collider.transform.parent.name.ToUpper().Contains("GRINDER"))
            {
                m_deathType = BossMatter.DeathTypes.GRINDER;
            }

            // If no entry in DeathAnimations has the looked-up name, deathAnimation stays null and
            // no death is triggered.
            DeathAnimation deathAnimation = null;

            switch (m_deathType)
            {
                case BossMatter.DeathTypes.SPIKES:
                    deathAnimation = BossEntity.Singleton.DeathAnimations.Find(d => d.name == "SpikeDeath");
                    break;
                case BossMatter.DeathTypes.FIRE:
                    deathAnimation = BossEntity.Singleton.DeathAnimations.Find(d => d.name == "FireDeath");
                    break;
                case BossMatter.DeathTypes.TESLA:
                    deathAnimation = BossEntity.Singleton.DeathAnimations.Find(d => d.name == "TeslaDeath");
                    break;
                case BossMatter.DeathTypes.GRINDER:
                    deathAnimation = BossEntity.Singleton.DeathAnimations.Find(d => d.name == "GrindDeath");
                    break;
                default:
                    deathAnimation = BossEntity.Singleton.DeathAnimations.Find(d => d.name == "BaseDeath");
                    break;
            }
			
            if (deathAnimation != null)
            {
                BossEntity.Singleton.GroosomDeath(deathAnimation.prefab);
            }
        }
    }
    #endregion SpecificBehavior

    /// <summary>
    /// The main blob gets death, gravity and deceleration rules; any other piece gets only the
    /// reverse-polarity rule.
    /// </summary>
    void Behaviors(Collider other)
    {
        if (name.Equals("MainBlob")) // Main Core
        {
            BossEntity boss = BossEntity.Singleton;
            // Death is skipped once the boss state is dead, so repeated stay calls do not start it
            // again.
            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("InstantDeath")) && BossEntity.Singleton.GetBossState() != BossEntity.BossState.dead) // Safe from death
            {
                DoDeath(other);
            }
            else if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Gravity")))
            {
                if (other.GetComponent<Gravity>())
                {
                    Gravity gravity = other.GetComponent<Gravity>();
                    // Smaller blobs get a stronger push: max 4 and size 2 give SizeAdjust 2, so
                    // the force is Amount * 3 * 25 = 75 * Amount, upward for layer 0 and downward
                    // otherwise.
                    float SizeAdjust = boss.GetMaxSize() - this.GetSize();
                    rigidbody.AddForce(new Vector3(0,
                                                    ((int)gravity.Layer == 0 ? 1 : -1) *
                                                    gravity.Amount * (SizeAdjust + 1) * 25.0f,
                                                    0), ForceMode.Force);
                }
                else
                {
                    // Without a Gravity component a fixed amount of 20 pushes upward; with the
                    // same sizes that is 20 * 3 * 25 = 1500.
                    float SizeAdjust = boss.GetMaxSize() - this.GetSize();
                    rigidbody.AddForce(new Vector3(0, 20.0f * (SizeAdjust + 1) * 25.0f, 0), ForceMode.Force);
                }
                GameLogic.Singleton.CapVelocity(rigidbody);
            }

            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("SurfaceTension")) && name == "MainBlob")
            {
                if (other.GetComponent<SurfaceTension>())
                {
                    SurfaceTension surface = other.GetComponent<SurfaceTension>();
                    switch (surface.Layer)
                    {
                        case SurfaceTension.SurfaceLayer.Slippery:
                            // Stay runs every step, so the nonzero check keeps a later step from
                            // overwriting the saved value with zero.
                            if (boss.Deceleration != 0.0f)
                            {
                                if (boss.Deceleration != 0.0f)
                                {
                                    m_deceleration = boss.Deceleration;
                                }
                                boss.Deceleration = 0.0f;
                            }
                            break;
                        case SurfaceTension.SurfaceLayer.SpeedUp:
                            break;
                        case SurfaceTension.SurfaceLayer.SlowDown:
                            break;
						case SurfaceTension.SurfaceLayer.NonStick:
                            break;
                    }
                }
                else
                {
                    // An object on the SurfaceTension layer without the component is treated like
                    // Slippery.
                    if (boss.Deceleration != 0.0f)
                    {
                        m_deceleration = boss.Deceleration;
                    }
                    boss.Deceleration = 0.0f;
                }
            }

            // Ramps zero the deceleration the same way, saving the old value first.
            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Ramp")) && name == "MainBlob")
            {
                if (boss.Deceleration != 0.0f)
                {
                    m_deceleration = boss.Deceleration;
                }
                boss.Deceleration = 0.0f;
            }
        }

        else
        {
            // polarity opposition
            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("ReversePolarity")) && !GetMatterState(MatterState.reversePolarity))
            {
                // Setting the flag first means this runs once per entry, until OnTriggerExit
                // clears it.
                SetMatterState(MatterState.reversePolarity, true);

                BossEntity.Singleton.DestroyRigidBody(rigidbody);

                if (InfluenceCollider)
                {
                    InfluenceCollider.gameObject.SetActiveRecursively(true);
                    // Index from the main blob's missing size: max 6 and main blob 2 give (6 - 2)
                    // / 2 = 2.
                    GameObject matterObject = (GameObject)Instantiate(gravityFieldsPolarity[(int)((BossEntity.Singleton.GetMaxSize() - BossEntity.Singleton.MainBlob.GetSize()) / 2)],
                                                                       InfluenceCollider.transform.position, Quaternion.identity);
								
                    matterObject.name = "influenceEffect";
                    matterObject.transform.parent = InfluenceCollider.transform;
                    matterObject.transform.localPosition = Vector3.zero;
                }
            }
        }
    }
}
