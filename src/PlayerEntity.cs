/*
 * Controls the player organism: Move and the two aim methods turn input into forces on the main
 * blob and a rotation of the aim object, and Mitosis splits matter off the main blob into new
 * pieces that Recombine later folds back. Size changes flow through SetMatterMeter, which stores
 * the matter above MinSize and drives the HUD slider, and through SetRadius on the core so
 * PlayerCore eases its collider to match. A 0.02 s repeating FixedUpdate2 rescales the influence
 * display to the core's diameter and swaps its particle effect whenever PieceList's count changes.
 * Death handling, checkpoint lookup and a self-clearing entity label use counters and deletion in
 * GameLogic.Singleton.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;



public class PlayerEntity : MonoBehaviour
{
    public enum PlayerState
    {
        none,
        dead,
        alive,
        win
    }

    public AudioSource CoreAudioSource;

    public AudioClip ShootSound;
    public UISlider GUIHud;


    /// <summary>
    /// Matter above MinSize, as last passed to SetMatterMeter.
    /// </summary>
    private float m_matterMeter;

    /// <summary>
    /// Its count is compared on each FixedUpdate2 tick to decide when to rebuild the influence
    /// particle effect.
    /// </summary>
    public List<PlayerMatter> PieceList = new List<PlayerMatter>();

    public UILabel EntityText;

    public PlayerCore Core;

    public PlayerInfluence Influence;

    public GameObject InfluenceObjectDisplay;

    public PlayerMatter MainBlob;

    public PlayerMatter PrefabPlayerMatter;

    public Transform Pieces;

    public Transform AimObject;

    /// <summary>
    /// Set when PieceList's count changes and cleared once FixedUpdate2 has built a new influence
    /// effect.
    /// </summary>
    public bool ReinitParticleSystem;

    public float MaxSize;

    public float MinSize;

    public float MaxSpeed;

    public float Acceleration;

    public float Deceleration;

    public float AimSpeed;

    public float AimRangeMax;

    public float AimRangeMin;

    public float SizeIncrement = 1f;

    [SerializeField]
    public List<PlayerCheckpoint> CheckPoints;

    public List<GameObject> gravityFieldsIn;

    public List<GameObject> gravityFieldsOut;

    public GameObject SpawnEffect;

    /// <summary>
    /// HUD parent rotation captured in Start; Move eases back to it when there is no horizontal
    /// input.
    /// </summary>
    private Quaternion m_GUIHudStartRotation;

    private int m_playerCheckpoint;

    private int m_lastPieceCount;

    private PlayerState m_playerState = PlayerState.alive;

    private Vector3 m_influenceObjectDisplay = Vector3.zero;

    /// <summary>
    /// Exponent applied to stick input when computing force outside mouse mode; see Move.
    /// </summary>
    private float m_accelerationSensitivity = 16f;

    /// <summary>
    /// Stick values under 0.25 in magnitude count as zero and values from 0.9 as full; see
    /// InterpolateDeadZone.
    /// </summary>
    private float m_innerDeadZone = 0.25f;

    private float m_outerDeadZone = 0.9f;

    private Transform m_effectTransform;

    private GameObject m_InfluenceEffect;

    /// <summary>
    /// False until FixedUpdate2 builds the first effect; afterwards it replaces the existing child
    /// rather than adding another.
    /// </summary>
    private bool m_effectCreated;

    /// <summary>
    /// Unity Method  Use this for initialization
    /// </summary>
    private void Start()
    {
        m_GUIHudStartRotation = GUIHud.transform.parent.rotation;
        // A stored device type of "Android" overrides the inspector Deceleration with 3.5.
        if (PlayerPrefs.HasKey("device_type") && PlayerPrefs.GetString("device_type") == "Android")
        {
            Deceleration = 3.5f;
        }

        // Called by name every 0.02 s of scaled game time, apart from Unity's own FixedUpdate.
        InvokeRepeating("FixedUpdate2", 0.02f, 0.02f);
    }

    private void FixedUpdate2()
    {
        if (m_lastPieceCount != PieceList.Count)
        {
            m_lastPieceCount = PieceList.Count;
            ReinitParticleSystem = true;
        }

        if ((bool)GetMainCore() && InfluenceObjectDisplay.active)
        {
            // Display diameter follows the core's target radius, e.g. radius 3 gives a uniform
            // scale of 6.
            float size = GetMainCore().GetRadius() * 2f;
            m_influenceObjectDisplay.x = size;
            m_influenceObjectDisplay.y = size;
            m_influenceObjectDisplay.z = size;
            InfluenceObjectDisplay.transform.localScale = m_influenceObjectDisplay;
            if (m_effectCreated)
            {
                // If no child named influenceEffect is found, ReinitParticleSystem stays set and
                // the swap is retried on the next tick.
                m_effectTransform = InfluenceObjectDisplay.transform.Find("influenceEffect");
                if (null != m_effectTransform && ReinitParticleSystem)
                {
                    // Smaller blobs pick later prefabs: MaxSize 10 and size 5 give (10 − 5) / 2 =
                    // 2.5, truncated to 2; an index past the list falls back to 0.
                    int effectIndex = (int) ((GetMaxSize() - MainBlob.GetSize()) / 2f);
                    if (effectIndex >= gravityFieldsIn.Count)
                    {
                        effectIndex = 0;
                    }

                    GameObject gameObject = Instantiate(
                            gravityFieldsIn[effectIndex],
                            m_effectTransform.position, Quaternion.identity)
                        as GameObject;
                    gameObject.name = "influenceEffect";
                    gameObject.transform.parent = InfluenceObjectDisplay.transform;
                    gameObject.transform.localPosition = Vector3.zero;
                    // The old effect goes only after the replacement is parented, leaving one
                    // influenceEffect child once Unity's deferred Destroy runs.
                    Destroy(m_effectTransform.gameObject);
                    ReinitParticleSystem = false;
                }
            }
            else if (ReinitParticleSystem)
            {
                int effectIndex = (int) ((GetMaxSize() - MainBlob.GetSize()) / 2f);
                if (effectIndex >= gravityFieldsIn.Count)
                {
                    effectIndex = 0;
                }

                GameObject gameObject = Instantiate(gravityFieldsIn[effectIndex], transform.position,
                    Quaternion.identity) as GameObject;
                gameObject.name = "influenceEffect";
                gameObject.transform.parent = InfluenceObjectDisplay.transform;
                gameObject.transform.localPosition = Vector3.zero;
                m_effectCreated = true;
                ReinitParticleSystem = false;
            }
        }
    }

    public void Move(float x, float y, float z)
    {
        Vector2 input = Vector2.zero;
        // Mouse-only mode takes both axes raw; any other mode uses only x, passed through the dead
        // zone, and input.y stays 0.
        if (GameLogic.Singleton.EnableMouseUI && !GameLogic.Singleton.EnableJoyStick)
        {
            input = new Vector2(x, y);
        }
        else
        {
            input.x = InterpolateDeadZone(x);
        }

        if (input.x != 0f)
        {
            // HUD tilts toward 45 degrees times the normalized x; with y at 0 that is always the
            // full 45 in the direction of x.
            GUIHud.transform.parent.rotation = Quaternion.Slerp(GUIHud.transform.parent.rotation,
                Quaternion.Euler(0f, 0f, 45f * input.normalized.x), Time.deltaTime);
        }
        else
        {
            GUIHud.transform.parent.rotation = Quaternion.Slerp(GUIHud.transform.parent.rotation,
                m_GUIHudStartRotation, Time.deltaTime);
        }

        if (MainBlob != null && MainBlob.rigidbody != null)
        {
            // Force is added only at or under MaxSpeed; above it, or with no input, the else
            // branch bleeds velocity toward zero at Deceleration × deltaTime per frame.
            if ((input.x != 0f || input.y != 0f) && MainBlob.rigidbody.velocity.magnitude <= MaxSpeed)
            {
                float sizeBoost = 1f;
                // A size of exactly 5 multiplies the force by 5; any other size uses 1.
                if (MainBlob.GetSize() == 5f)
                {
                    sizeBoost = 5f;
                }

                if (GameLogic.Singleton.EnableMouseUI)
                {
                    // The raw y parameter becomes the world y component and input.y the z
                    // component. This branch depends on EnableMouseUI alone, so with the joystick
                    // also enabled the dead-zoned x still gets this force.
                    MainBlob.rigidbody.AddForce(
                        new Vector3(input.x, y, input.y) * Acceleration * MainBlob.GetSize() *
                        (GetMaxSize() * 0.8f) * sizeBoost, ForceMode.Acceleration);
                }
                else
                {
                    // Raising |x| to the 16th makes partial tilts nearly powerless: x 0.5 gives
                    // about 0.000015, 0.9 about 0.19, full tilt 1.
                    float force = Time.deltaTime * Acceleration *
                                 Mathf.Abs(Mathf.Pow(input.x, m_accelerationSensitivity)) * 20f;
                    MainBlob.rigidbody.AddForce(
                        new Vector3(input.x, y, input.y) * force * MainBlob.GetSize() * GetMaxSize() * sizeBoost,
                        ForceMode.Acceleration);
                }
            }
            else
            {
                MainBlob.rigidbody.velocity = Vector3.Lerp(MainBlob.rigidbody.velocity, Vector3.zero,
                    Time.deltaTime * Deceleration);
            }

            GameLogic.Singleton.CapVelocity(MainBlob.rigidbody);
        }
    }

    public float InterpolateDeadZone(float rawInput)
    {
        if (Mathf.Abs(rawInput) < m_innerDeadZone)
        {
            return 0f;
        }

        // Rescales the live range 0.25–0.9 to 0–1, clamped beyond 0.9 and with the sign kept:
        // 0.575 gives 0.5, −1 gives −1.
        if (rawInput < 0f)
        {
            return -Mathf.InverseLerp(-m_innerDeadZone, -m_outerDeadZone, rawInput);
        }

        return Mathf.InverseLerp(m_innerDeadZone, m_outerDeadZone, rawInput);
    }

    public bool HasAxisInput(float rawInput)
    {
        return InterpolateDeadZone(rawInput) != 0f;
    }

    public void AimWithController(float x, float y, float z)
    {
        Vector3 stick = new Vector3(x, y, z);
        // Sticks shorter than 0.4 hide the aim object and leave its rotation unchanged.
        if (stick.magnitude < 0.4f)
        {
            AimObject.gameObject.SetActiveRecursively(false);
            return;
        }

        AimObject.gameObject.SetActiveRecursively(true);
        // Angle from straight down (0–180) gives the magnitude and the dot with left gives the
        // side: stick (1,0) yields 90 with side −1, so −270 − 90 = −360, aiming along +x; (−1,0)
        // yields −180, aiming along −x; (0,−1) yields −270, i.e. 90, aiming up.
        float angle = Vector3.Angle(Vector3.down, stick);
        float side = Vector3.Dot(Vector3.left, stick);
        float zRotation;
        if (side < 0f)
        {
            zRotation = -270f - angle;
        }
        else
        {
            zRotation = -270f + angle;
        }

        AimObject.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, zRotation));
    }

    public void AimWithMouse()
    {
        AimObject.gameObject.SetActiveRecursively(true);
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = (Camera.main.transform.position - AimObject.position).z;
        Vector3 aimScreenPosition = Camera.main.WorldToScreenPoint(AimObject.position);
        mousePosition.x -= aimScreenPosition.x;
        mousePosition.y -= aimScreenPosition.y;
        // Angle of the cursor relative to the aim object's screen position, in degrees (57.29578
        // is 180/π), so a cursor straight right of it gives 0 and straight above gives 90.
        float angle = Mathf.Atan2(mousePosition.y, mousePosition.x) * 57.29578f;
        AimObject.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, angle));
    }

    public void Mitosis(float amount)
    {
        // Only this entry point checks CanShoot; MitosisInDirection does not.
        if (!GameLogic.Singleton.CanShoot())
        {
            return;
        }

        // The aim object's local +x is the shot direction, matching the rotations set by both aim
        // methods.
        Vector3 aimDirection = AimObject.rotation * Vector3.right;
        MitosisInDirection(amount, MainBlob.transform.position, aimDirection);
    }

    public void MitosisInDirection(float amount, Vector3 startPosition, Vector3 aimDirection)
    {
        GameLogic.Singleton.MitosisShotCount++;
        // Spawns one current size-length out along the aim, sized at most the matter above
        // MinSize: size 8, MinSize 2 and amount 3 give a piece of 3; amount 10 gives 6.
        PlayerMatter playerMatter = Create(
            startPosition + aimDirection.normalized * MainBlob.GetSize(),
            Quaternion.identity, Mathf.Min(amount, MainBlob.GetSize() - GetMinSize()), "SubMatter");
        GameLogic.Singleton.AddPiece(playerMatter);
        playerMatter.Move(aimDirection.normalized);
        // Same example: 8 − 3 leaves 5 with meter 3; 8 − 10 is raised to MinSize 2 with meter 0.
        float remainingSize = MainBlob.GetSize() - amount;
        // The piece takes at most the matter above MinSize, so a shot creates no matter.
        remainingSize = Mathf.Max(remainingSize, GetMinSize());
        MainBlob.SetSize(remainingSize);
        float matterAmount = remainingSize - GetMinSize();
        SetMatterMeter(matterAmount);
        // The core radius is set to the whole new size, not the meter; PlayerCore then eases its
        // collider there.
        GetMainCore().SetRadius(MainBlob.GetSize());
        CoreAudioSource.PlayOneShot(ShootSound, 0.25f);
    }

    public void ReverseMitosis(PlayerMatter matter)
    {
        // Counters and SmallShotParent change before the guard, so they update even when the piece
        // is skipped.
        GameLogic.Singleton.RetractShotCount++;
        GameLogic.Singleton.SmallShotParent = null;
        // Skips null pieces, inhibited ones and those already retracting, so a second call on the
        // same piece does nothing.
        if (!matter || matter.GetMatterState(PlayerMatter.MatterState.inhibited) ||
            matter.GetMatterState(PlayerMatter.MatterState.reverseMitosis))
        {
            return;
        }

        matter.SetMatterState(PlayerMatter.MatterState.reverseMitosis, true);
        matter.SourcePosition = matter.transform.position;
        matter.TimerMitosis = DateTime.Now + TimeSpan.FromSeconds(1.0);
        if ((bool)matter.InfluenceCollider)
        {
            if ((bool)matter.InfluenceCollider.collider)
            {
                matter.InfluenceCollider.collider.enabled = false;
            }

            // Deactivates the influence collider's whole hierarchy, then reactivates only its
            // root, leaving its children off.
            matter.InfluenceCollider.gameObject.SetActiveRecursively(false);
            matter.InfluenceCollider.gameObject.active = true;
        }

        // Leaves the piece as a visual only: near-zero mass, Passthrough layer, rigidbodies and
        // colliders removed, renderer hidden and its particle effect shown.
        matter.SetMass(0.01f);
        GameLogic.Singleton.SetLayerRecursively(matter.gameObject.transform,
            LayerMask.NameToLayer("Passthrough"));
        GameLogic.Singleton.DestroyRigidBodyRecursively(matter.gameObject.transform);
        GameLogic.Singleton.DestroyColliderRecursively(matter.gameObject.transform);
        matter.renderer.enabled = false;
        matter.ParticleEffect.gameObject.SetActiveRecursively(true);
    }

    public void ReverseMitosis()
    {
        // Each piece passes through the guards above, so inhibited or already retracting pieces
        // are left alone.
        for (int i = 0; i < PieceList.Count; i++)
        {
            PlayerMatter matter = PieceList[i];
            ReverseMitosis(matter);
        }
    }

    public void NeutralizeMatter(PlayerMatter matter)
    {
        if ((bool)matter)
        {
            // Clears all three matter states that ReverseMitosis and PlayerCore check.
            matter.SetMatterState(PlayerMatter.MatterState.inhibited, false);
            matter.SetMatterState(PlayerMatter.MatterState.reverseMitosis, false);
            matter.SetMatterState(PlayerMatter.MatterState.reversePolarity, false);
        }
    }

    public void NeutralizeMatter()
    {
        for (int i = 0; i < PieceList.Count; i++)
        {
            PlayerMatter matter = PieceList[i];
            NeutralizeMatter(matter);
        }
    }

    public void Gravitate()
    {
    }

    public void Recombine(PlayerMatter matter)
    {
        if (null == matter)
        {
            return;
        }

        // Pieces already queued for deletion are skipped, so repeated trigger calls on one piece
        // add its size only once.
        if (GameLogic.Singleton.IsMarkedForDeletion(matter))
        {
            return;
        }

        PlayerMatter mainBlob = MainBlob;
        float newSize = mainBlob.GetSize();
        newSize += matter.GetSize();
        // The sum is capped at MaxSize and anything above is discarded: size 8 plus a piece of 5
        // with MaxSize 10 gives 10, not 13.
        newSize = Mathf.Min(newSize, GetMaxSize());
        mainBlob.SetSize(newSize);
        float matterAmount = newSize - GetMinSize();
        SetMatterMeter(matterAmount);
        // matterAmount + MinSize equals newSize, so the core radius tracks the blob size as in
        // MitosisInDirection.
        GetMainCore().SetRadius(matterAmount + GetMinSize());
        matter.name = "oldMatter";
        GameLogic.Singleton.DestroyMatterSafe(matter);
    }

    public void Diffusion()
    {
    }

    public void Osmosis()
    {
    }

    public PlayerMatter Create(Vector3 startPosition, Quaternion startRotation, float size, string matterName)
    {
        // Instantiating a PlayerMatter prefab returns the component on the new copy.
        PlayerMatter playerMatter =
            Instantiate(PrefabPlayerMatter, startPosition, startRotation) as PlayerMatter;
        playerMatter.name = matterName;
        playerMatter.SetPosition(startPosition);
        playerMatter.SetSize(size);
        // New pieces sit under Pieces with their player effect, influence collider and particle
        // effect hierarchies switched off.
        playerMatter.transform.parent = Pieces.transform;
        playerMatter.PlayerEffect.gameObject.SetActiveRecursively(false);
        playerMatter.InfluenceCollider.gameObject.SetActiveRecursively(false);
        playerMatter.ParticleEffect.gameObject.SetActiveRecursively(false);
        return playerMatter;
    }

    public void GroosomDeath(GameObject deathPrefab)
    {
        // These two GameLogic flags are cleared on every death, with or without a prefab.
        GameLogic.Singleton.Award18 = false;
        GameLogic.Singleton.Award23 = false;
        // Counts the death only if the state wasn't already dead, so a repeated call doesn't count
        // twice.
        SetPlayerState(PlayerState.dead);
        if (null != deathPrefab)
        {
            // Runs after SetPlayerState has called IncrementDeaths, so the count tested includes
            // this death.
            if (GameLogic.Singleton.GetDeaths() == 100)
            {
                AwardEvent.awardEvent(8);
                StartCoroutine(AwardEvent.awardEventWait(11, 1f));
            }

            // Hides the core, its aim, influence and progress bar objects and the main blob; the
            // spawned effect is parented to the core and destroyed after 3 seconds.
            Core.gameObject.active = false;
            Core.AimPivot.SetActiveRecursively(false);
            Core.Influence.SetActiveRecursively(false);
            Core.ProgressBar.SetActiveRecursively(false);
            MainBlob.gameObject.active = false;
            GameObject gameObject =
                (GameObject) Instantiate(deathPrefab, Core.transform.position, Quaternion.identity);
            gameObject.transform.position = Core.transform.position;
            gameObject.transform.parent = Core.transform;
            Destroy(gameObject.gameObject, 3f);
        }

        // The menu popup is scheduled one second later even when no death prefab is given.
        StartCoroutine(GameLogic.Singleton.MenuPopupDelay(1f));
    }

    public PlayerCore GetMainCore()
    {
        return Core;
    }

    public float GetMaxSize()
    {
        return MaxSize;
    }

    public float GetMinSize()
    {
        return MinSize;
    }

    public float GetSizeIncrement()
    {
        return SizeIncrement;
    }

    public float GetMatterMeter()
    {
        return m_matterMeter;
    }

    public UISlider GetGUIHud()
    {
        return GUIHud;
    }

    public PlayerState GetPlayerState()
    {
        return m_playerState;
    }

    public Transform FindCheckPoint(int checkpoint)
    {
        // First entry with a matching Id; null when none matches or its GameObject is unset.
        PlayerCheckpoint playerCheckpoint = CheckPoints.Find(cp => cp.Id == checkpoint);
        if (playerCheckpoint != null && null != playerCheckpoint.checkpoint)
        {
            return playerCheckpoint.checkpoint.transform;
        }

        return null;
    }

    public int FindCheckPoint(GameObject other)
    {
        // Matches by GameObject equality and returns 0 when no entry matches.
        PlayerCheckpoint playerCheckpoint = CheckPoints.Find(cp => cp.checkpoint.Equals(other));
        if (playerCheckpoint != null)
        {
            return playerCheckpoint.Id;
        }

        return 0;
    }

    public Transform FindLastCheckPoint()
    {
        // Uses the Id from SetCheckpoint, 0 before any call.
        return FindCheckPoint(m_playerCheckpoint);
    }

    public void SetCheckpoint(int id)
    {
        m_playerCheckpoint = id;
    }

    public void SetPlayerState(PlayerState state)
    {
        if (state == PlayerState.dead && m_playerState != state)
        {
            GameLogic.Singleton.IncrementDeaths();
        }

        m_playerState = state;
    }

    public void SetMatterMeter(float matterAmount)
    {
        m_matterMeter = matterAmount;
        // Shows matter as a fraction of MaxSize − MinSize, clamped to 0–1: MaxSize 10, MinSize 2
        // and matter 3 give 0.375.
        GetGUIHud().sliderValue = Mathf.InverseLerp(0f, GetMaxSize() - GetMinSize(), matterAmount);
    }

    public void SetEntityText(string text)
    {
        // Stopping by name cancels any pending FadeText, so each new text gets a full 1.5 s.
        StopCoroutine("FadeText");
        if ((bool)EntityText)
        {
            EntityText.text = text;
        }

        StartCoroutine("FadeText");
    }

    private IEnumerator FadeText()
    {
        yield return new WaitForSeconds(1.5f);
        // Clearing goes back through SetEntityText, which starts another FadeText, so the empty
        // text is reapplied every 1.5 s.
        SetEntityText(string.Empty);
    }
}
