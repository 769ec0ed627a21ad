/*
 * Drives both the main player blob (the object named "MainBlob") and the matter pieces split from
 * it, branching on that name throughout. Pieces that hit a surface stick to it: they lose their
 * rigidbody, become 0.8-radius triggers on the MatterCollider layer and spawn an influence effect.
 * When recalled, FixedUpdate slides them back toward the main blob and merges their size into it.
 * The main blob rides platforms by reparenting, reacts to gravity, surface and ramp volumes, dies
 * on hazards with a death animation picked from the hazard's names, and records checkpoints and
 * collectables. Shared state lives on GameLogic.Singleton.playerEntity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMatter : MonoBehaviour
{
    /// <summary>
    /// Per-piece flags kept in matterDictionary; a state with no entry reads as false.
    /// </summary>
    public enum MatterState
    {
        inhibited = 0,
        reversePolarity = 1,
        reverseMitosis = 2
    };

    public enum DeathTypes
    {
        BASE = 0,
        SPIKES = 1,
        FIRE = 2,
        TESLA = 3,
        GRINDER = 4,
        ACID = 5
    };

    /// <summary>
    /// Only inhibited is seeded; the other states get an entry on their first SetMatterState call.
    /// </summary>
    Dictionary<MatterState, bool> matterDictionary = new Dictionary<MatterState, bool>{ { MatterState.inhibited, false } };
    public AudioClip ImpactSound;
    public AudioClip BumpedSFX;
    public GameObject InfluenceCollider;
    public GameObject ParticleEffect;
    public GameObject ProjectileEffect;
    public GameObject PlayerEffect;
    /// <summary>
    /// Holds the player's deceleration as it was just before a slippery surface, a bare
    /// SurfaceTension volume or a ramp zeroed it.
    /// </summary>
    private float m_deceleration;
    private DeathTypes m_deathType;
    [HideInInspector]
    public Vector3 SourcePosition = Vector3.zero;
    /// <summary>
    /// Deadline for a recall; while DateTime.Now is before it the piece moves toward the main blob,
    /// and once it passes the piece is merged. MinValue is written back after the merge.
    /// </summary>
    public DateTime TimerMitosis = DateTime.MinValue;
    /// <summary>
    /// Uniform target scale; GetSize reads its x component, while the real localScale only eases
    /// toward it in UpdateScale.
    /// </summary>
    private Vector3 m_targetSize = Vector3.one;
    public GameObject MoveableUnit;
    public Transform PlatformUnit;
    public List<GameObject> gravityFieldsIn;
    public List<GameObject> gravityFieldsPolarity;

    /// <summary>
    /// Parent of the main blob when play began; OnCollisionExit restores it when the blob leaves a
    /// platform.
    /// </summary>
    private Transform m_oldParent;

    public float getDeceleration(){
        return m_deceleration;
    }

    void Start()
    {
        // Initial start point of the recall lerp in FixedUpdate.
        SourcePosition = transform.position;
        m_oldParent = GameLogic.Singleton.playerEntity.MainBlob.transform.parent;
    }

    void UpdateScale()
    {
        // Each physics step covers a fixed share of the remaining gap, giving exponential easing;
        // with a 0.02 s step the factor is 0.2, so 20% of the difference is closed per step.
        transform.localScale = Vector3.Lerp(transform.localScale, m_targetSize, Time.fixedDeltaTime*10);
    }

    void Update(){
        // Boss contact is found by distance rather than by a collision: the main blob dies once
        // its centre is closer to the boss's main blob than the player's max size, unless it is
        // already dead. The boss collider is passed so DoDeath can classify the death.
        if(null != BossEntity.Singleton
            && name.Equals("MainBlob")
            && Vector3.Distance(transform.position, BossEntity.Singleton.MainBlob.gameObject.transform.position) < GameLogic.Singleton.playerEntity.GetMaxSize()
            && GameLogic.Singleton.playerEntity.GetPlayerState()!=PlayerEntity.PlayerState.dead){
            DoDeath(BossEntity.Singleton.MainBlob.collider);
        }
    }

    void FixedUpdate()
    {
        // Waking the body every physics step stops it from going to sleep while it rests.
        if(transform.rigidbody)
        transform.rigidbody.WakeUp();

        UpdateScale();
        if ( GetMatterState(MatterState.reverseMitosis) )
        {
            // Player is recalling us
            if ( TimerMitosis < DateTime.Now )
            {
                // Sizes add and are capped at the max. Example: main 2, piece 1, max 2.5 gives
                // 2.5; with min size 1 the matter meter becomes 1.5 and the core radius 1.5 + 1 =
                // 2.5.
                float totalSize = GameLogic.Singleton.playerEntity.MainBlob.GetSize() + GetSize();
                totalSize = Mathf.Min( totalSize, GameLogic.Singleton.playerEntity.GetMaxSize() );

                GameLogic.Singleton.playerEntity.MainBlob.SetSize(totalSize);
                float matterMeter = totalSize - GameLogic.Singleton.playerEntity.GetMinSize();
                GameLogic.Singleton.playerEntity.SetMatterMeter(matterMeter);

                // The core collider is switched off around the radius change and switched back on
                // only when the main blob exists.
                GameLogic.Singleton.playerEntity.GetMainCore().collider.enabled = false;
                GameLogic.Singleton.playerEntity.GetMainCore().SetRadius(matterMeter+GameLogic.Singleton.playerEntity.GetMinSize());
                if(GameLogic.Singleton.playerEntity.MainBlob){
                    GameLogic.Singleton.playerEntity.GetMainCore().collider.enabled = true;
                }
                // The piece is taken out of the player's PieceList before it is destroyed, so the
                // list no longer holds it.
                if(GameLogic.Singleton.playerEntity.PieceList.Contains(this)){
                    GameLogic.Singleton.playerEntity.PieceList.Remove(this);
                }
                GameLogic.Singleton.DestroyMatterSafe( this );

                // Resets the deadline once the merge has run.
                TimerMitosis = DateTime.MinValue;
            }
            else
            {
                // delta is the number of seconds left and t = 1 - delta. Example: at 0.25 s left t
                // is 0.75. Lerp clamps t, so with more than 1 s left the piece stays at
                // SourcePosition, and it only moves during the final second.
                float delta = (float)(TimerMitosis - DateTime.Now).TotalSeconds;
                transform.position = Vector3.Lerp( SourcePosition, GameLogic.Singleton.playerEntity.MainBlob.transform.position, 1-delta );
            }
        }
    }

    public void Move(Vector3 moveDirection)
    {
        // VelocityChange ignores mass, so the scaled direction changes velocity directly;
        // CapVelocity then limits the result.
        rigidbody.AddForce(moveDirection*200, ForceMode.VelocityChange);
        GameLogic.Singleton.CapVelocity(rigidbody);
    }

    public void SetMass(float mass)
    {
        // GetComponent returns null when no Rigidbody is attached, and in that case the mass is
        // left unset.
        Rigidbody myRigidBody = GetComponent<Rigidbody>();
        if (myRigidBody)
        {
            myRigidBody.mass = mass;
        }
    }

    public void SetDrag(float drag)
    {
        rigidbody.drag = drag;
    }

    public void SetSize(float size)
    {
        // Only the target is stored; the visible scale catches up over several FixedUpdate steps,
        // and GetSize reports the target, not the current scale.
        m_targetSize = new Vector3(size,size,size);
    }

    public float GetSize()
    {
        return m_targetSize.x;
    }

    public void SetPosition(Vector3 position)
    {
        transform.localPosition = position;
    }

    public bool GetMatterState( MatterState matterState )
    {
        if ( matterDictionary.ContainsKey(matterState) )
            return matterDictionary[matterState];
        return false;
    }

    public void SetMatterState( MatterState matterState, bool value )
    {
        matterDictionary[matterState] = value;
    }

    /// <summary>
    /// When the main blob leaves a Platform-tagged object it goes back to its original parent; its
    /// world position is saved and reapplied around the reparent.
    /// </summary>
    void OnCollisionExit(Collision other)
    {
        if(other.gameObject.tag == "Platform"){
            if(name == "MainBlob"){
                if(null != GameLogic.Singleton.playerEntity.MainBlob.rigidbody){
                    Vector3 pos = GameLogic.Singleton.playerEntity.MainBlob.transform.position;
                    GameLogic.Singleton.playerEntity.MainBlob.transform.parent = m_oldParent;
                    GameLogic.Singleton.playerEntity.MainBlob.transform.position = pos;
                    PlatformUnit = null;
                }
            }
        }
    }

    void OnCollisionEnter(Collision other)
    {
        // When the main blob lands on a Platform it is parented to it so it rides along.
        // PlatformUnit remembers the platform for Unparent to use.
        if(other.gameObject.tag == "Platform"){
            if(name == "MainBlob"){
                if(null != GameLogic.Singleton.playerEntity.MainBlob.rigidbody){
                    Vector3 pos = GameLogic.Singleton.playerEntity.MainBlob.transform.position;
                    GameLogic.Singleton.playerEntity.MainBlob.transform.parent = other.transform;
                    GameLogic.Singleton.playerEntity.MainBlob.transform.position = pos;
                    PlatformUnit = other.transform;
                }
            }
        }
        // The rest of this method applies only to pieces, and contacts with the main blob are
        // ignored.
        if (gameObject && !gameObject.name.Equals("MainBlob") && !other.gameObject.name.Equals("MainBlob"))
        {
            // Pieces need an InfluenceCollider to react, and objects named "Grate" never make them
            // stick.
            if(InfluenceCollider && !other.gameObject.name.Equals("Grate")){
                // A piece hitting a Moveable object is parented to it and becomes GameLogic's
                // SmallShotParent, so it moves with that object.
                if(other.gameObject.layer.Equals(LayerMask.NameToLayer("Moveable"))){
                    MoveableUnit = other.gameObject;
                    transform.parent = other.transform;
                    GameLogic.Singleton.SmallShotParent = MoveableUnit;
                }
                // Any surface that is not on the Bounce layer makes the piece stick. The effect
                // prefab index is (int)GetSize()/2: the cast comes first, then integer division,
                // so size 3.9 gives 3/2 = 1 and size 1.5 gives 1/2 = 0.
                if(other.gameObject.layer != LayerMask.NameToLayer("Bounce"))
                {
                        AudioSource auds = GameLogic.Singleton.playerEntity.CoreAudioSource;
                        auds.PlayOneShot(ImpactSound, 0.5f);

                        GameLogic.Singleton.DestroyRigidBody(rigidbody);
                        if(InfluenceCollider){
                            InfluenceCollider.gameObject.SetActiveRecursively(true);
                            GameObject tmp = Instantiate(gravityFieldsIn[(int)GetSize()/2], InfluenceCollider.transform.position, Quaternion.identity) as GameObject;
                            tmp.name = "influenceEffect";
                            tmp.transform.parent = InfluenceCollider.transform;
                            tmp.transform.localPosition = Vector3.zero;
                        }
                        ((SphereCollider)collider).radius = 0.8f;
                        collider.isTrigger = true;

                        gameObject.layer = LayerMask.NameToLayer("MatterCollider");
                        InfluenceCollider.collider.enabled = true;
                    // A piece stuck to a NonStick SurfaceTension object makes the player call
                    // ReverseMitosis.
                    if(other.gameObject.layer.Equals(LayerMask.NameToLayer("SurfaceTension")))
                    {
                        if (other.gameObject.GetComponent<SurfaceTension>() != null)
                        {
                            SurfaceTension.SurfaceLayer currentLayer = other.gameObject.GetComponent<SurfaceTension>().Layer;
                            switch (currentLayer)
                            {
                                case SurfaceTension.SurfaceLayer.NonStick:
                                    PlayerEntity mPlayerEntity = GameLogic.Singleton.playerEntity;
                                    mPlayerEntity.ReverseMitosis();
                                    break;
                            }
                        }
                    }
                }
                else if(null == transform.FindChild("BouncePin"))
                {
                    // An empty object is cloned from a temporary template, and the template is
                    // then destroyed.
                    GameObject template = new GameObject();
                    GameObject anchor = (GameObject)Instantiate(template);
                    Destroy(template);
                    anchor.name = "BouncePin";
                    anchor.transform.parent = transform;
                    anchor.transform.localPosition = Vector3.zero;
                    anchor.transform.localScale = new Vector3(1.5f,1.5f,1.5f);
                    anchor.AddComponent<BouncePin>();
                    // The pin's trigger sphere lives on the 1.5-scaled child, so it reaches beyond
                    // the piece's own collider.
                    SphereCollider bounceCollider = anchor.AddComponent<SphereCollider>();
                    bounceCollider.isTrigger = true;
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // The main blob picks up a ScoreItem by hiding the item's parent and flagging it as found.
        // It is only saved to PlayerPrefs at a later checkpoint or at the win, in Behaviors.
        if(name.Equals("MainBlob")){
            if(other.gameObject.layer == LayerMask.NameToLayer("ScoreItem")){
                GameLogic.Singleton.Collectable = other.transform.parent.gameObject;
                GameLogic.Singleton.Collectable.SetActiveRecursively(false);
                GameLogic.Singleton.CollectableFound = true;
            }
        }
        else if(!other.gameObject.name.Equals("MainBlob") && !other.name.Equals("Grate")){
            GameLogic.Singleton.CombineMatter(this,other.GetComponent<PlayerMatter>());
        }
        // Behaviors runs on entry as well as on every stay, so one-shot effects also fire on the
        // first frame of contact.
        Behaviors(other);
    }

    void OnTriggerStay(Collider other)
    {
        // Boss-tagged triggers are skipped while overlapping, because boss contact is handled by
        // the distance check in Update.
        if(other && other.tag.Equals("Boss")) return;
        Behaviors(other);
    }

    void OnTriggerExit(Collider other)
    {
        // The coroutine starts for any trigger exit while deceleration is zero and the player is
        // alive, so more than one can be running at once.
        if(GameLogic.Singleton.playerEntity.Deceleration == 0f &&
            GameLogic.Singleton.playerEntity.GetPlayerState()==PlayerEntity.PlayerState.alive){
            StartCoroutine(RestoreDeceleration());
        }
        // Pieces clear their polarity and inhibited flags when they leave those volumes, which
        // pairs with Behaviors setting them.
        if(!name.Equals("MainBlob")){
            if(other.gameObject.layer.Equals(LayerMask.NameToLayer("ReversePolarity"))){
                SetMatterState(MatterState.reversePolarity, false);
            }
            if(other.gameObject.layer.Equals(LayerMask.NameToLayer("Inhibited"))){
                SetMatterState(MatterState.inhibited, false);
            }
        }
    }
    /// <summary>
    /// Does nothing once the player has won. The hazard type is matched by substring on the
    /// collider's parent name or its grandparent name, and the parent is used when there is no
    /// grandparent. The first match wins, in order. Example: a parent named "Spikes_Left" becomes
    /// "SPIKES_LEFT", which matches SPIKES. If nothing matches, m_deathType keeps its previous
    /// value (BASE at first). The collider must have a parent.
    /// </summary>
    private void DoDeath(Collider other){
        if(GameLogic.Singleton.playerEntity.GetPlayerState()!= PlayerEntity.PlayerState.win){
            Debug.Log(other.transform.parent.name.ToUpper());
            Transform grandPa = other.transform.parent;
            if(null!= other.transform.parent.transform.parent) grandPa = other.transform.parent.transform.parent;
            if(other.transform.parent.name.ToUpper().Contains("SPIKES") || grandPa.name.ToUpper().Contains("SPIKES")){
                m_deathType = DeathTypes.SPIKES;
            }
            else if(other.transform.parent.name.ToUpper().Contains("BURNER") || grandPa.name.ToUpper().Contains("BURNER")){
                m_deathType = DeathTypes.FIRE;
            }
            else if(other.transform.parent.name.ToUpper().Contains("TESLA") || grandPa.name.ToUpper().Contains("TESLA")){
                m_deathType = DeathTypes.TESLA;
            }
            else if(other.transform.parent.name.ToUpper().Contains("GRINDER") || grandPa.name.ToUpper().Contains("GRINDER")){
                m_deathType = DeathTypes.GRINDER;
            }
            else if (other.transform.parent.name.ToUpper().Contains("ACID") || grandPa.name.ToUpper().Contains("ACID"))
            {
                m_deathType = DeathTypes.ACID;
            }
            else if (other.transform.parent.name.ToUpper().Contains("BASE") || grandPa.name.ToUpper().Contains("BASE") || other.transform.root.name.ToUpper().Contains("BOSS"))
            {
                m_deathType = DeathTypes.BASE;
            }
            DeathAnimation deathAnimation = null;
            // Each case looks up the named animation in DeathAnimations and writes a PlayerPrefs
            // key so the death kind is remembered across sessions.
            switch (m_deathType){
                case DeathTypes.SPIKES:
                    deathAnimation = GameLogic.Singleton.DeathAnimations.Find(delegate(DeathAnimation d) {return d.name == "SpikeDeath";});
                    PlayerPrefs.SetInt("SpikeDeath",1);
                    break;
                case DeathTypes.FIRE:
                    deathAnimation = GameLogic.Singleton.DeathAnimations.Find(delegate(DeathAnimation d) {return d.name == "FireDeath";});
                    PlayerPrefs.SetInt("FireDeath",1);
                    break;
                case DeathTypes.TESLA:
                    deathAnimation = GameLogic.Singleton.DeathAnimations.Find(delegate(DeathAnimation d) {return d.name == "TeslaDeath";});
                    PlayerPrefs.SetInt("TeslaDeath",1);
                    break;
                case DeathTypes.GRINDER:
                    deathAnimation = GameLogic.Singleton.DeathAnimations.Find(delegate(DeathAnimation d) {return d.name == "GrindDeath";});
                    PlayerPrefs.SetInt("GrindDeath",1);
                    break;
                case DeathTypes.ACID:
                    deathAnimation = GameLogic.Singleton.DeathAnimations.Find(delegate(DeathAnimation d) { return d.name == "AcidDeath"; });
                    PlayerPrefs.SetInt("AcidDeath",1);
                    break;
                case DeathTypes.BASE:
                    deathAnimation = GameLogic.Singleton.DeathAnimations.Find(delegate(DeathAnimation d) { return d.name == "BaseDeath"; });
                    PlayerPrefs.SetInt("BaseDeath",1);
                    break;
                default:
                    deathAnimation = GameLogic.Singleton.DeathAnimations.Find(delegate(DeathAnimation d) { return d.name == "BaseDeath"; });
                    PlayerPrefs.SetInt("BaseDeath",1);
                    break;
            }
            if (deathAnimation != null)
            {
                // Award event 17 fires whenever all six death keys exist, so it repeats on every
                // later death once all six are recorded.
                if(PlayerPrefs.HasKey("SpikeDeath") && PlayerPrefs.HasKey("FireDeath") && PlayerPrefs.HasKey("TeslaDeath") && PlayerPrefs.HasKey("GrindDeath") && PlayerPrefs.HasKey("AcidDeath") && PlayerPrefs.HasKey("BaseDeath"))
                {
                    AwardEvent.awardEvent(17);
                }
                // The death only plays when a matching animation was found in the list.
                GameLogic.Singleton.playerEntity.GroosomDeath(deathAnimation.prefab);
            }
        }
    }

    /// <summary>
    /// Handles trigger volumes each enter and stay frame, with separate handling for the main blob
    /// and for pieces.
    /// </summary>
    void Behaviors(Collider other){
        if(name.Equals("MainBlob")){
            PlayerEntity playEnt = GameLogic.Singleton.playerEntity;
            if(other.gameObject.layer.Equals(LayerMask.NameToLayer("Gravity"))){
                //if it has a gravity component
                if(other.GetComponent<Gravity>()){
                    Gravity theGravity = other.GetComponent<Gravity>();
                    // Smaller blobs get pushed harder: force = ±Amount × (max - size + 1) × 25.
                    // Example: max 3, size 2, Amount 1, Positive gives 1 × 2 × 25 = 50 upward.
                    float sizeRatio = playEnt.GetMaxSize() - GetSize();
                    rigidbody.AddForce(new Vector3(0, (theGravity.Layer==Gravity.GravityLayer.Positive ? 1 : -1) * theGravity.Amount * (sizeRatio+1) * 25, 0),ForceMode.Acceleration);
                }
                else
                {
                    // With no Gravity component the push is always upward with a fixed amount of
                    // 20; at max 3 and size 2 that is 20 × 2 × 25 = 1000.
                    float sizeRatio = playEnt.GetMaxSize() - GetSize();
                    rigidbody.AddForce(new Vector3(0, 20 * (sizeRatio + 1) * 25, 0),ForceMode.Acceleration);
                }

                GameLogic.Singleton.CapVelocity(rigidbody);
            }
            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("SurfaceTension")) && name == "MainBlob")
            {
                if (other.GetComponent<SurfaceTension>() != null)
                {
                    SurfaceTension.SurfaceLayer currentLayer = other.GetComponent<SurfaceTension>().Layer;
                    switch (currentLayer)
                    {
                        // Slippery saves the current deceleration and then zeroes it;
                        // RestoreDeceleration brings it back after the blob exits. SpeedUp and
                        // SlowDown change nothing.
                        case SurfaceTension.SurfaceLayer.Slippery:
                            if(playEnt.Deceleration != 0f){
                                if(playEnt.Deceleration != 0){
                                    m_deceleration = playEnt.Deceleration;
                                }
                                playEnt.Deceleration = 0f;
                            }
                        break;
                        case SurfaceTension.SurfaceLayer.SpeedUp:
                        break;
                        case SurfaceTension.SurfaceLayer.SlowDown:
                        break;
                    }
                }
                else
                {
                    if(playEnt.Deceleration != 0f){
                        if(playEnt.Deceleration != 0){
                            m_deceleration = playEnt.Deceleration;
                        }
                        playEnt.Deceleration = 0f;
                    }
                }
            }
            // Ramps also zero deceleration while the blob is inside them.
            if(other.gameObject.layer.Equals(LayerMask.NameToLayer("Ramp")) && name == "MainBlob")
            {
                if(playEnt.Deceleration != 0f){
                    if(playEnt.Deceleration != 0){
                        m_deceleration = playEnt.Deceleration;
                    }
                    playEnt.Deceleration = 0f;
                }
            }
            // If a collectable was picked up this life but not yet saved for this level, dying
            // clears the flag and shows the item again, so it must be collected again.
            if(other.gameObject.layer.Equals(LayerMask.NameToLayer("InstantDeath")) || other.gameObject.tag.Equals("InstantDeath"))
            {
                if(GameLogic.Singleton.playerEntity.GetPlayerState()!=PlayerEntity.PlayerState.dead){
                    string collectableKey = string.Format("Collectable_{0}",Application.loadedLevelName);
                    if(GameLogic.Singleton.CollectableFound && !PlayerPrefs.HasKey(collectableKey)){
                        GameLogic.Singleton.CollectableFound = false;
                        GameLogic.Singleton.Collectable.gameObject.SetActiveRecursively(true);
                    }
                    DoDeath(other);
                }
            }
            // Reaching the checkpoint named "Win" sets the win state and opens the popup menu. A
            // found collectable is saved and a coin is counted only once per level, guarded by the
            // Collectable_<level> key.
            if(other.gameObject.layer.Equals(LayerMask.NameToLayer("Checkpoint"))){
                if(other.gameObject.name.Equals("Win")){
                    GameLogic.Singleton.playerEntity.SetPlayerState(PlayerEntity.PlayerState.win);
                    GameLogic.Singleton.GameState = GameLogic.GameStates.PopupMenu;
                    string collectableKey = string.Format("Collectable_{0}",Application.loadedLevelName);
                    if(GameLogic.Singleton.CollectableFound && !PlayerPrefs.HasKey(collectableKey)){
                        PlayerPrefs.SetInt(collectableKey,1);
                        GameLogic.Singleton.IncrementCoinScore();
                    }
                }
                else{
                    // Checkpoints are compared by the index FindCheckPoint returns. Only advancing
                    // saves the collectable, but any different checkpoint becomes current.
                    // Example: at current 2, touching 1 saves nothing but still sets 1 and fires
                    // CHECKPOINT_PASS.
                    int checkpointId = GameLogic.Singleton.playerEntity.FindCheckPoint(other.gameObject);
                    Transform currentCheckpoint = playEnt.FindLastCheckPoint();
                    int currentId = GameLogic.Singleton.playerEntity.FindCheckPoint(currentCheckpoint.gameObject);

                    if(checkpointId>currentId){
                        string collectableKey = string.Format("Collectable_{0}",Application.loadedLevelName);
                        if(GameLogic.Singleton.CollectableFound && !PlayerPrefs.HasKey(collectableKey)){
                            PlayerPrefs.SetInt(collectableKey,1);
                            GameLogic.Singleton.IncrementCoinScore();
                        }
                    }

                    if(checkpointId != currentId){
                        GameLogic.Singleton.playerEntity.SetCheckpoint(checkpointId);
                        LevelEvent.levelEvent(string.Empty, 0, LevelEvent.LevelState.CHECKPOINT_PASS);
                    }
                }
            }
        }
        else
        {
            // A piece's first entry into a ReversePolarity volume makes it stick in the same way a
            // collision does. The effect index uses the main blob's size, not the piece's own:
            // (max - main)/2 in float, then truncated, so max 4 and main 1 give 1.5, which becomes
            // 1.
            if(other.gameObject.layer.Equals(LayerMask.NameToLayer("ReversePolarity")) && !GetMatterState(MatterState.reversePolarity)){
                SetMatterState(MatterState.reversePolarity, true);

                {
                    AudioSource auds = GameLogic.Singleton.playerEntity.CoreAudioSource;
                    auds.PlayOneShot(ImpactSound, 0.5f);

                    GameLogic.Singleton.DestroyRigidBody(rigidbody);
                    if(InfluenceCollider){
                        InfluenceCollider.gameObject.SetActiveRecursively(true);
                        GameObject tmp = Instantiate(gravityFieldsPolarity[(int)((GameLogic.Singleton.playerEntity.GetMaxSize() - GameLogic.Singleton.playerEntity.MainBlob.GetSize())/2)], InfluenceCollider.transform.position, Quaternion.identity) as GameObject;
                        tmp.name = "influenceEffect";
                        tmp.transform.parent = InfluenceCollider.transform;
                        tmp.transform.localPosition = Vector3.zero;
                    }
                }
            }

            // The inhibited flag is set while the piece is in an Inhibited volume and cleared in
            // OnTriggerExit.
            if ( matterDictionary.ContainsKey(MatterState.inhibited))
            {
                if(other.gameObject.layer.Equals(LayerMask.NameToLayer("Inhibited"))){
                    if ( matterDictionary[MatterState.inhibited] == false )
                    {
                        SetMatterState(MatterState.inhibited, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// After half a second deceleration is set to the fixed value 3.5, not to the saved
    /// m_deceleration.
    /// </summary>
    IEnumerator RestoreDeceleration(){
        yield return new WaitForSeconds(0.5f);
        PlayerEntity playEnt = GameLogic.Singleton.playerEntity;
        playEnt.Deceleration = 3.5f;
    }
}
