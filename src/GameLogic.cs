/*
 * Runs one level of the game as a singleton MonoBehaviour: it reads controller, touch or mouse
 * input, turns button releases into shots, retracts, pauses and mute toggles, and keeps time,
 * deaths, shots and the collectable for a score. Keyboard, mouse and touch callbacks map their
 * presses onto HandleButtonEvents, which acts only in the Play state. LevelEvent broadcasts drive
 * the bookkeeping: HandleLevelEvent resets counters on START, restores interactive objects on
 * CHECKPOINT_RESPAWN and saves best time and score on COMPLETE. FixedUpdate watches the player's
 * state to respawn at a checkpoint after a death, or to grant awards and open a menu after a win.
 * It also destroys objects that other code queued for removal. Zoom, mute, counts and best results
 * persist in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IPauseListener = OuyaSDK.IPauseListener;
using IResumeListener = OuyaSDK.IResumeListener;
using OuyaPlayer = OuyaSDK.OuyaPlayer;
using KeyEnum = OuyaSDK.KeyEnum;
using InputAction = OuyaSDK.InputAction;

/// <summary>
/// Awake makes this instance the Singleton that other scripts reach through GameLogic.Singleton,
/// and it registers the button, pause, resume and level-event listeners that OnDestroy removes
/// again.
/// </summary>
public class GameLogic : MonoBehaviour, IPauseListener, IResumeListener
{
    /// <summary>
    /// IsBeta and IsDemo change only what a win leads to: either one opens STORE instead of raising
    /// COMPLETE, so no best time or score is saved in those builds.
    /// </summary>
    public bool IsBeta = false;
    public bool IsDemo = false;
    public GameObject BetaComplete;
    
    /// <summary>
    /// Applied once in Awake as downward world gravity, so 250 gives Physics.gravity (0, -250, 0);
    /// changing the field later has no effect.
    /// </summary>
    public float Gravity = 250.0f;
    /// <summary>
    /// Snapshot of one child of the _Interactives object, taken at level START and used on
    /// CHECKPOINT_RESPAWN to put it back at Position and to stop animations that were not playing
    /// when the snapshot was taken.
    /// </summary>
    public class InteractiveItem
    {
        public GameObject RefGameObject = null;
        public Vector3 Position = Vector3.zero;
        public bool AnimationIsPlaying = false;
    }
    /// <summary>
    /// Button events act only in Play. PopupMenu lets the death or win handling in FixedUpdate run.
    /// NextLevel makes FixedGameStates load m_gameNextLevel once no scene load is in progress.
    /// </summary>
    public enum GameStates
    {
        Play,
        Pause,
        Reload,
        PopupMenu,
        NextLevel,
        Loading,
        FinishLine,
    }
    [SerializeField]
    public List<DeathAnimation> DeathAnimations;
    public Transform player = null;
    public PlayerEntity playerEntity = null;
    public Transform SpawnPoint;
    /// <summary>
    /// The three Enable flags pick the input branch in Update, tried in the order joystick, touch,
    /// mouse; Start sets them from the stored device_type.
    /// </summary>
    public bool EnableJoyStick = false;
    public bool EnableMouseUI = true;
    public bool EnableTouchUI = false;
    public UIPanel TouchUI;
    /// <summary>
    /// Index 0 drives movement and index 1 drives aiming in the touch branch of Update.
    /// </summary>
    public UIJoystick[] touchJoysticks;
    public UILabel CoinScore = null;
    public UILabel DeathCount = null;
    /// <summary>
    /// Once set, it adds a fixed 1000 to GetScore and keeps the Collectable hidden on respawn.
    /// </summary>
    [HideInInspector]
    public bool CollectableFound = false;
    [HideInInspector]
    public GameObject Collectable = null;
    /// <summary>
    /// Award18 grants its award on a win when true; Award23 blocks its award on build index 19 when
    /// true. Start clears both.
    /// </summary>
    [HideInInspector]
    public bool Award18 = false;
    [HideInInspector]
    public bool Award23 = false;
    /// <summary>
    /// MitosisShotCount and RetractShotCount are checked on a win in build index 19.
    /// SmallMitosisShotCount goes up with each BUTTON_RT shot and is checked on build index 24.
    /// Start sets all three to zero.
    /// </summary>
    [HideInInspector]
    public int MitosisShotCount = 0;
    [HideInInspector]
    public int SmallMitosisShotCount = 0;
    [HideInInspector]
    public int RetractShotCount = 0;
    [HideInInspector]
    public GameObject SmallShotParent = null;
    /// <summary>
    /// Camera local positions for Zoom 0 and Zoom 1; UpdateZoom interpolates between them and keeps
    /// the camera's own x.
    /// </summary>
    private Vector3 m_cameraMaxIn = new Vector3( 0, 8.1f, -35.06f );
    private Vector3 m_cameraMaxOut = new Vector3( 0, 27.4f, -77.52f );
    /// <summary>
    /// Objects queued in these lists are destroyed by the next FixedUpdate instead of at the call,
    /// the deferred destroy CombineMatter notes. Matter goes first, then game objects, rigidbodies
    /// and colliders.
    /// </summary>
    private List<PlayerMatter> m_destroyMatter = new List<PlayerMatter>();
    private List<GameObject> m_destroyGameObject = new List<GameObject>();
    private List<Rigidbody> m_destroyRigidBody = new List<Rigidbody>();
    private List<Collider> m_destroyCollider = new List<Collider>();
    /// <summary>
    /// Earliest time the next BUTTON_LT shot may fire; MinValue lets the first shot through.
    /// </summary>
    private System.DateTime m_timerFireRate = System.DateTime.MinValue;
    /// <summary>
    /// Exponent on the left stick's x magnitude in Update. Above 1 it softens small deflections:
    /// 0.5 becomes about 0.47 while 1.0 stays 1.0.
    /// </summary>
    private float m_leftStickSensitivity = 1.1f;
    /// <summary>
    /// Filled on level START and cleared on END.
    /// </summary>
    private List<InteractiveItem> m_interactives = new List<InteractiveItem>();

    #region Singleton
    /// <summary>
    /// Set in Awake, so the instance that awoke last is the one returned.
    /// </summary>
    private static GameLogic m_instance = null;
    public static GameLogic Singleton
    {
        get
        {
            return m_instance;
        }
    }
    #endregion

    /// <summary>
    /// Aim vector from the last Update: stick units for controller and touch input, a pixel offset
    /// from the screen centre for the mouse. Shooting needs its length above 0.4.
    /// </summary>
    private Vector3 m_aimPoint;
    private GameStates m_gameState;
    private int m_gameNextLevel;

    public GameStates GameState
    {
        get
        {
            return m_gameState;
        }
        set
        {
            m_gameState = value;
        }
    }

    /// <summary>
    /// Chooses the shot OnAimTouchUp sends: false sends BUTTON_RT, true sends BUTTON_LT.
    /// </summary>
    bool m_shotToggle = false;
    public void SetShotToggle()
    {
        m_shotToggle = !m_shotToggle;
        Debug.Log( string.Format( "ShotToggle:{0}", m_shotToggle ) );
    }
    /// <summary>
    /// Goes through HandleButtonEvents as a player-one BUTTON_A release, so it retracts only in
    /// Play with the player alive, unlike OnRetract.
    /// </summary>
    public void OnRetractClick()
    {
        HandleButtonEvents( OuyaPlayer.player1, KeyEnum.BUTTON_A, InputAction.KeyUp );
    }

    const string KEY_ZOOM = "GraviZoom";
    /// <summary>
    /// Camera zoom kept in PlayerPrefs for all levels; with no stored value it is 1, the
    /// m_cameraMaxOut position. The setter does not clamp, and every caller here clamps to [0,1]
    /// first.
    /// </summary>
    public float Zoom
    {
        get
        {
            if ( PlayerPrefs.HasKey( KEY_ZOOM ) )
            {
                return PlayerPrefs.GetFloat( KEY_ZOOM );
            }
            return 1.0f;
        }
        set
        {
            PlayerPrefs.SetFloat( KEY_ZOOM, value );
        }
    }

    const string KEY_TIMES = "GraviTimes";
    /// <summary>
    /// Best completion time in whole seconds for the loaded scene, stored under GraviTimes_ plus
    /// the scene name; 0 means no record, as SaveElapsed treats it.
    /// </summary>
    public int Times
    {
        get
        {
            string key = string.Format( "{0}_{1}", KEY_TIMES, Application.loadedLevelName );
            if ( PlayerPrefs.HasKey( key ) )
            {
                return PlayerPrefs.GetInt( key );
            }
            return 0;
        }
        set
        {
            string key = string.Format( "{0}_{1}", KEY_TIMES, Application.loadedLevelName );
            PlayerPrefs.SetInt( key, value );
        }
    }

    const string KEY_SCORES = "GraviScores";
    /// <summary>
    /// Best score for the loaded scene, stored under GraviScores_ plus the scene name; 0 means no
    /// record.
    /// </summary>
    public int Scores
    {
        get
        {
            string key = string.Format( "{0}_{1}", KEY_SCORES, Application.loadedLevelName );
            if ( PlayerPrefs.HasKey( key ) )
            {
                return PlayerPrefs.GetInt( key );
            }
            return 0;
        }
        set
        {
            string key = string.Format( "{0}_{1}", KEY_SCORES, Application.loadedLevelName );
            PlayerPrefs.SetInt( key, value );
        }
    }

    public bool DebugOn = false;
    /// <summary>
    /// True whenever DebugOn is set; otherwise only when a menu handler exists and no menu is
    /// showing, so a missing handler blocks shooting.
    /// </summary>
    public bool CanShoot()
    {
        if ( DebugOn )
        {
            return true;
        }
        if ( null != MenuSystemHandler.Singleton && 
            MenuSystemHandler.Singleton.State == MenuSystemEvent.MenuStates.NONE )
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Collectable total under one key shared by all levels, unlike the per-scene death counts; the
    /// Play state shows it in the CoinScore label.
    /// </summary>
    public int GetCoinScore()
    {
        const string KEY_COIN_SCORE = "CoinScore";

        if ( PlayerPrefs.HasKey( KEY_COIN_SCORE ) )
        {
            return PlayerPrefs.GetInt( KEY_COIN_SCORE );
        }
        else
        {
            return 0;
        }
    }

    private void SetCoinScore( int score )
    {
        const string KEY_COIN_SCORE = "CoinScore";
        PlayerPrefs.SetInt( KEY_COIN_SCORE, score );
    }

    /// <summary>
    /// The key is the scene name followed directly by DeathCount with no separator. Start writes 0
    /// here on each scene load, so this counts deaths since the level was loaded.
    /// </summary>
    public int GetDeaths()
    {
        const string KEY_DEATH_COUNT = "DeathCount";
        string key = string.Format( "{0}{1}", Application.loadedLevelName, KEY_DEATH_COUNT );

        if ( PlayerPrefs.HasKey( key ) )
        {
            return PlayerPrefs.GetInt( key );
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Uses the same scene-name prefix as GetDeaths, so this total is per level too, but Start does
    /// not reset it.
    /// </summary>
    public int GetLifetimeDeaths()
    {
        const string KEY_DEATH_COUNT = "LifetimeDeathCount";
        string key = string.Format( "{0}{1}", Application.loadedLevelName, KEY_DEATH_COUNT );

        if ( PlayerPrefs.HasKey( key ) )
        {
            return PlayerPrefs.GetInt( key );
        }
        else
        {
            return 0;
        }
    }

    private void SetDeaths( int deaths )
    {
        const string KEY_DEATH_COUNT = "DeathCount";
        string key = string.Format( "{0}{1}", Application.loadedLevelName, KEY_DEATH_COUNT );

        PlayerPrefs.SetInt( key, deaths );
    }
    /// <summary>
    /// The award fires when the stored value equals exactly 100, so for each level key it is raised
    /// on the step from 99 to 100 and not after.
    /// </summary>
    private void SetLifetimeDeaths( int deaths )
    {
        const string KEY_DEATH_COUNT = "LifetimeDeathCount";
        string key = string.Format( "{0}{1}", Application.loadedLevelName, KEY_DEATH_COUNT );

        PlayerPrefs.SetInt( key, deaths );

        if( deaths == 100 )
            AwardEvent.awardEvent( 8 );
    }

    /// <summary>
    /// Reached through the pause listener registered in Awake. A timeScale of 0 freezes physics and
    /// scaled time, and audio is muted without changing the user's mute choice.
    /// </summary>
    public void OuyaOnPause()
    {
        Time.timeScale = 0;
        ToggleGameAudio( false );
    }

    /// <summary>
    /// ToggleGameAudio keeps sound muted here if the user muted it with BUTTON_U.
    /// </summary>
    public void OuyaOnResume()
    {
        Time.timeScale = 1;
        ToggleGameAudio( true );
    }

    /// <summary>
    /// Update zooms in when this is positive and out when it is negative.
    /// </summary>
    public float ScrollWheel
    {
        get
        {
            return Input.GetAxis( "Mouse ScrollWheel" );
        }
    }

    /// <summary>
    /// Runs before Start, so HandleLevelEvent is already listening when Start raises the START
    /// level event.
    /// </summary>
    void Awake( ) 
	{
        // The Mute preference holds 1 when sound is on and 0 when muted, as HandleButtonEvents
        // writes it. With no key stored, m_mute keeps its default and the audio source is left
        // untouched.
        const string MUTE_KEY = "Mute";
        if ( PlayerPrefs.HasKey( MUTE_KEY ) )
        {
            if ( PlayerPrefs.GetInt( MUTE_KEY ) > 0 )
            {
                m_mute = false;
            }
            else
            {
                m_mute = true;
            }
            ToggleGameAudio( !m_mute );
        }

        m_instance = this;
        // Every button event from the input manager goes to HandleButtonEvents, which ignores all
        // but player one.
        OuyaInputManager.OuyaButtonEvent.addButtonEventListener( HandleButtonEvents );

        Physics.gravity = new Vector3( 0.0f, -Gravity, 0.0f );

        IgnoreLayers( );

        OuyaSDK.registerPauseListener( this );
        OuyaSDK.registerResumeListener( this );

        // Applies the stored Zoom to Camera.main right away.
        UpdateZoom();

        LevelEvent.addEventListener( HandleLevelEvent );
    }

    /// <summary>
    /// Picks the input mode, places the player at SpawnPoint at full size and starts the level,
    /// relying on the listeners Awake registered.
    /// </summary>
    void Start() 
    {
        Resolution[] resols = Screen.resolutions;
        foreach( Resolution r in resols )
        {
            Debug.Log( string.Format("Width:{0} X Height:{1}", r.width, r.height) );
        }

        MenuSystemEvent.menuEvent( MenuSystemEvent.MenuStates.NONE );
        
        // Check Joystick
        List<OuyaGameObject.Device> foundDevice = OuyaGameObject.devices.FindAll( delegate (OuyaGameObject.Device d) { return d.player != OuyaPlayer.none; } );

        // Ouya forces the joystick. Android uses the joystick if a device has a player and the
        // touch UI otherwise. Desktop uses the joystick if found and the mouse otherwise. A
        // missing or unknown device_type keeps the inspector values.
        if ( PlayerPrefs.HasKey( "device_type" ) )
        {
            switch ( PlayerPrefs.GetString( "device_type" ) )
            {
                case "Ouya":
                    EnableMouseUI = false;
                    EnableJoyStick = true;
                    EnableTouchUI = false;
                    TouchUI.gameObject.SetActiveRecursively( false );
                    break;
                case "Android":
                    EnableMouseUI = false;
                    if( foundDevice.Count > 0 )
                    {
                        EnableJoyStick = true;
                        TouchUI.gameObject.SetActiveRecursively( false );
                        EnableTouchUI = false;
                    }
                    else
                    {
                        EnableJoyStick = false;
                        EnableMouseUI = false;
                        EnableTouchUI = true;
                        TouchUI.gameObject.SetActiveRecursively( true );
                    }
                    break;
                case "Desktop":
                    TouchUI.gameObject.SetActiveRecursively( false );
                    EnableTouchUI = false;
                    if( foundDevice.Count > 0 )
                    {
                        EnableJoyStick = true;
                        EnableMouseUI = false;
                    }
                    else
                    {
                        EnableJoyStick = false;
                        EnableMouseUI = true;
                    }
                    break;
            }
        }

        // Applied after device detection, so it overrides every device_type.
        if( MenuSystemHandler.OverrideJoystick)
        {
            EnableJoyStick = false;
            EnableMouseUI = true;
        }

        // COMPLETE leaves timeScale at 0 and that value carries across scene loads, so the new
        // level sets it back to 1.
        Time.timeScale = 1;
        playerEntity.transform.position = SpawnPoint.position;
        playerEntity.MainBlob.transform.position = SpawnPoint.position;
        playerEntity.MainBlob.transform.rotation = Quaternion.identity;
        // Full size leaves maximum minus minimum as spare matter, which the meter shows; a maximum
        // of 5 and a minimum of 1 would show 4.
        playerEntity.MainBlob.SetSize( playerEntity.GetMaxSize() );
        playerEntity.MainBlob.ProjectileEffect.gameObject.SetActiveRecursively( false );
        playerEntity.Core.SetParentMatter( playerEntity.MainBlob );
        // The spawn effect copy destroys itself after two seconds.
        Destroy( Instantiate( playerEntity.SpawnEffect, SpawnPoint.position, Quaternion.identity ), 2.0f );

        playerEntity.SetMatterMeter( playerEntity.GetMaxSize() - playerEntity.GetMinSize() );

        // The per-level death count starts at zero on every load; the lifetime count is kept.
        SetDeaths( 0 );

        // The level number sent is the build index minus one; HandleLevelEvent ignores it and
        // resets the timer and counters.
        LevelEvent.levelEvent( Application.loadedLevelName, Application.loadedLevel - 1, LevelEvent.LevelState.START );

        Award18 = false;
        Award23 = false;
        MitosisShotCount = 0;
        RetractShotCount = 0;
        SmallMitosisShotCount = 0;
    }

    /// <summary>
    /// With Zoom 0.5, y becomes (8.1 + 27.4) / 2 = 17.75 and z becomes (-35.06 - 77.52) / 2 =
    /// -56.29, with x left as it was.
    /// </summary>
    void UpdateZoom( )
    {
        Vector3 pos = Camera.main.transform.localPosition;
        Vector3 newPos = Vector3.Lerp( m_cameraMaxIn, m_cameraMaxOut, Zoom );
        newPos.x = pos.x;
        Camera.main.transform.localPosition = newPos;
    }

    /// <summary>
    /// Each physics step refreshes labels, flushes the destroy queues, reads the zoom buttons and
    /// then reacts to the player being dead or having won.
    /// </summary>
    void FixedUpdate( )
    {
        FixedGameStates( );
        FixedUpdateTimeLabel( );
        FixedUpdateScoreLabel( );

        // Keeps the main core's default position on the main blob while the blob exists.
        if ( playerEntity.MainBlob != null )
        {
            playerEntity.GetMainCore().SetDefaultPosition( playerEntity.MainBlob.transform.position );
        }
        // Each queue is drained from the front until empty. Passing true to DestroyImmediate also
        // allows destroying assets.
        while ( m_destroyMatter.Count > 0 )
        {
            PlayerMatter matter = m_destroyMatter[0];
            DestroyImmediate( matter.gameObject, true );
            m_destroyMatter.RemoveAt(0);
        }
        while ( m_destroyGameObject.Count > 0 )
        {
            GameObject go = m_destroyGameObject[0];
            DestroyImmediate( go, true );
            m_destroyGameObject.RemoveAt(0);
        }
        while ( m_destroyRigidBody.Count > 0 )
        {
            Rigidbody rb = m_destroyRigidBody[0];
            DestroyImmediate( rb, true );
            m_destroyRigidBody.RemoveAt(0);
        }
        while ( m_destroyCollider.Count > 0 )
        {
            Collider c = m_destroyCollider[0];
            DestroyImmediate( c, true );
            m_destroyCollider.RemoveAt(0);
        }

        // LB zooms out and RB zooms in by one fixed time step per press, clamped to [0,1]. A press
        // at the limit changes nothing and skips the camera update.
        if ( null != MenuSystemHandler.Singleton &&
            MenuSystemHandler.Singleton.State == MenuSystemEvent.MenuStates.NONE )
        {
            if ( OuyaInputManager.GetButtonDown( "LB", OuyaPlayer.player1 ) )
            {
                float zoom = Zoom;
                float newZoom = Mathf.Clamp( zoom + Time.fixedDeltaTime, 0.0f, 1.0f );
                if ( newZoom != zoom )
                {
                    Zoom = newZoom;
                    UpdateZoom();
                }
            }
            if ( OuyaInputManager.GetButtonDown( "RB", OuyaPlayer.player1 ) )
            {
                float zoom = Zoom;
                float newZoom = Mathf.Clamp( zoom - Time.fixedDeltaTime, 0.0f, 1.0f );
                if ( newZoom != zoom )
                {
                    Zoom = newZoom;
                    UpdateZoom();
                }
            }
        }

        // A dead or winning player is handled only once GameState is PopupMenu; with the state
        // still Play this switch does nothing.
        switch ( playerEntity.GetPlayerState( ) )
        {
            // Death path: MenuPopupDelay sets PopupMenu and dead and raises CHECKPOINT_RESPAWN.
            // The next step raises DEATH, which counts the death and resets the boss.
            // RestoreLastCheckpoint then returns the state to Play, so this runs once per death.
            case PlayerEntity.PlayerState.dead:
                if ( GameState == GameStates.PopupMenu )
                {
                    LevelEvent.levelEvent( Application.loadedLevelName, Application.loadedLevel - 1, LevelEvent.LevelState.DEATH );
                    RestoreLastCheckpoint();
                }
                break;
            // Win path, only while no menu is open: it raises awards for the loaded build index,
            // then opens the end, complete or store menu.
            case PlayerEntity.PlayerState.win:
                if ( GameState == GameStates.PopupMenu && null != MenuSystemHandler.Singleton && 
                    MenuSystemHandler.Singleton.State == MenuSystemEvent.MenuStates.NONE )
                {
                    // CoinScore is the total across all levels, compared against 1, 20 and 40.
                    if( PlayerPrefs.HasKey( "CoinScore" ) )
                    {
                        int score = PlayerPrefs.GetInt( "CoinScore" );
                        if( score > 0 )
                            AwardEvent.awardEvent( 0 );
                        if( score >= 20 )
                            AwardEvent.awardEvent( 6 );
                        if( score >= 40 )
                            AwardEvent.awardEvent( 7 );
                    }

                    // Build indices select level-specific awards. GetDeathCount is the in-memory
                    // count since START, not the stored one.
                    if ( Application.loadedLevel == 19 )
                    {
                        if ( MitosisShotCount <= 2 )
                            AwardEvent.awardEvent( 21 );

                        if ( RetractShotCount == 0 )
                            AwardEvent.awardEvent( 22 );
                    }
                    
                    if ( Award18 )
                        AwardEvent.awardEvent( 18 );
                    
                    // GetElapsed counts whole seconds, so the limit of 5 accepts any time under
                    // six seconds.
                    if ( Application.loadedLevel == 6 && GameLogic.Singleton.GetElapsed() <= 5 )
                        AwardEvent.awardEvent( 16 );

                    // Granted on a win without deaths in any level except build index 2.
                    if ( ( Singleton.GetDeathCount() == 0 && Application.loadedLevel != 2 ) )
                        AwardEvent.awardEvent( 9 );
                    
                    if ( Application.loadedLevel == 11 )
                    {
                        AwardEvent.awardEvent( 1 );

                        if( Singleton.GetDeathCount() == 0 )
                            AwardEvent.awardEvent( 12 );
                        
                        // Needs fewer than 37 whole seconds, so an elapsed time below 37 s, and
                        // the collectable found.
                        if( GetElapsed() < 37 && CollectableFound )
                            AwardEvent.awardEvent( 19 );
                        
                    }
                    if ( Application.loadedLevel == 12 && CollectableFound )
                    {
                        AwardEvent.awardEvent( 20 );
                    }
                    if ( Application.loadedLevel == 19 && !Award23 )
                    {
                        AwardEvent.awardEvent( 23 );
                    }
                    if ( Application.loadedLevel == 21 )
                    {
                        AwardEvent.awardEvent( 2 );
                        
                        if( Singleton.GetDeathCount() == 0 )
                            AwardEvent.awardEvent( 13 );
                    }
                    // Stores a flag for the path chosen this run. The award needs flags for all
                    // three paths, and because they stay in PlayerPrefs they can come from
                    // separate runs.
                    if ( Application.loadedLevel == 23 )
                    {
                        PlayerPrefs.SetInt( string.Format( "Award23State_{0}", AwardTriggerCustom.ChoosenPath.ToString() ), 1 );
                        PlayerPrefs.Save();

                        if ( PlayerPrefs.HasKey( string.Format( "Award23State_{0}", AwardTriggerCustom.Award22States.UP.ToString() ) ) &&
                            PlayerPrefs.HasKey( string.Format( "Award23State_{0}", AwardTriggerCustom.Award22States.DOWN.ToString() ) ) &&
                            PlayerPrefs.HasKey( string.Format( "Award23State_{0}", AwardTriggerCustom.Award22States.MIDDLE.ToString() ) ) )
                        {
                            AwardEvent.awardEvent( 24 );
                        }
                    }
                    if ( Application.loadedLevel == 24 && SmallMitosisShotCount == 0 )
                    {
                        AwardEvent.awardEvent( 25 );
                    }
                    if ( Application.loadedLevel == 31 )
                    {
                        AwardEvent.awardEvent( 3 );
                        
                        if( Singleton.GetDeathCount() == 0 )
                            AwardEvent.awardEvent( 14 );
                    }
                    // Build index 41 opens ENDGAME instead of COMPLETE, so no COMPLETE level event
                    // is raised and no best time or score is saved for it.
                    if ( Application.loadedLevel == 41 )
                    {
                        AwardEvent.awardEvent( 4 );
                        
                        if( Singleton.GetDeathCount() == 0 )
                            AwardEvent.awardEvent( 15 );
                        
                        MenuSystemEvent.menuEvent( MenuSystemEvent.MenuStates.ENDGAME );
                    } else
                    {
                        // Only the full game raises COMPLETE, which saves time and score and sets
                        // timeScale to 0; beta and demo builds go to STORE.
                        if( !IsBeta && !IsDemo )
                        {
                            LevelEvent.levelEvent( Application.loadedLevelName, Application.loadedLevel - 1, LevelEvent.LevelState.COMPLETE );
                            MenuSystemEvent.menuEvent( MenuSystemEvent.MenuStates.COMPLETE );
                        }
                        else if ( IsBeta )
                        {
                            MenuSystemEvent.menuEvent( MenuSystemEvent.MenuStates.STORE );
                        }
                        else if( IsDemo )
                        {
                            MenuSystemEvent.menuEvent( MenuSystemEvent.MenuStates.STORE );
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Handles input every frame while no menu is open or DebugOn is set. Exactly one of the
    /// joystick, touch or mouse branches runs, in that priority.
    /// </summary>
    void Update( )
    {
        if ( DebugOn || ( null != MenuSystemHandler.Singleton && MenuSystemHandler.Singleton.State == MenuSystemEvent.MenuStates.NONE ) )
        {
            if ( EnableJoyStick == true )
            {
                Vector2 moveAxis;
                moveAxis.x = OuyaInputManager.GetAxis( "LX", OuyaPlayer.player1 );
                moveAxis.y = OuyaInputManager.GetAxis( "LY", OuyaPlayer.player1 );

                // Keeps the stick's sign while raising its magnitude to m_leftStickSensitivity.
                // Only x moves the player; the y that is read is not used.
                if ( moveAxis.x < 0 )
                {
                    moveAxis.x = -Mathf.Pow( Mathf.Abs( moveAxis.x ), m_leftStickSensitivity );
                }
                else
                {
                    moveAxis.x = Mathf.Pow( Mathf.Abs( moveAxis.x ), m_leftStickSensitivity );
                }
                if ( playerEntity )
                {
                    playerEntity.Move( moveAxis.x, 0.0f, 0.0f );
                }

                Vector2 rightAxis;
                rightAxis.x = OuyaInputManager.GetAxis( "RX", OuyaPlayer.player1 );
                rightAxis.y = OuyaInputManager.GetAxis( "RY", OuyaPlayer.player1 );

                // Stored so HandleButtonEvents can require a minimum aim length before a shot.
                m_aimPoint = rightAxis;
                if ( playerEntity )
                {
                    playerEntity.AimWithController( m_aimPoint.x, m_aimPoint.y, 0.0f );
                }
            }
            else if( EnableTouchUI )
            {
                Vector2 moveAxis;
                moveAxis.x = touchJoysticks[0].position.x;
                moveAxis.y = touchJoysticks[0].position.y;

                playerEntity.Move( moveAxis.x, 0.0f, 0.0f );

                // The second touch joystick's y is negated before it is passed as aim.
                m_aimPoint = new Vector2( touchJoysticks[1].position.x, touchJoysticks[1].position.y * -1.0f );

                playerEntity.AimWithController( m_aimPoint.x, m_aimPoint.y, 0.0f );
            }
            else if( EnableMouseUI )
            {
                // ============ Mouse support =================
                m_aimPoint = new Vector2( Input.mousePosition.x - (Screen.width/2), Input.mousePosition.y - (Screen.height/2) );
                // AimWithMouse takes no arguments. m_aimPoint serves only the 0.4 length check
                // when shooting, and as a pixel offset it passes once the cursor is more than 0.4
                // pixels from the centre.
                playerEntity.AimWithMouse( );

                Vector2 leftAxis = new Vector2( Input.GetAxis( "Horizontal" ), Input.GetAxis( "Vertical" ) );
                playerEntity.Move( leftAxis.x, 0.0f, 0.0f );

                // Keys and clicks become player-one releases: Space retracts, left click is
                // BUTTON_RT, right click is BUTTON_LT, Escape opens the pause menu and X toggles
                // mute.
                if ( Input.GetKeyDown( KeyCode.Space ) )
                {
                    HandleButtonEvents( OuyaPlayer.player1, KeyEnum.BUTTON_A, InputAction.KeyUp );
                }

                if ( Input.GetMouseButtonDown(0) )
                {
                    HandleButtonEvents( OuyaPlayer.player1, KeyEnum.BUTTON_RT, InputAction.KeyUp );
                }
                if( Input.GetMouseButtonDown(1) )
                {
                    HandleButtonEvents( OuyaPlayer.player1, KeyEnum.BUTTON_LT, InputAction.KeyUp );
                }

                if ( Input.GetKeyDown( KeyCode.Escape ) )
                {
                    HandleButtonEvents( OuyaPlayer.player1, KeyEnum.BUTTON_Y, InputAction.KeyUp );
                }

                if ( Input.GetKeyDown( KeyCode.X ) )
                {
                    HandleButtonEvents( OuyaPlayer.player1, KeyEnum.BUTTON_U, InputAction.KeyUp );
                }

                if ( Input.GetKeyDown( KeyCode.R ) )
                {
                    HandleButtonEvents( OuyaPlayer.player1, KeyEnum.BUTTON_O, InputAction.KeyUp );
                }

                // Scrolling down zooms out and scrolling up zooms in, at 4 units per second of
                // frame time, clamped to [0,1]; at 60 frames per second one frame moves about
                // 0.067.
                if ( ScrollWheel < 0.0f )
                {
                    float zoom = Zoom;
                    float newZoom = Mathf.Clamp( zoom + (4.0f * Time.deltaTime), 0.0f, 1.0f );
                    if ( newZoom != zoom )
                    {
                        Zoom = newZoom;
                        UpdateZoom();
                    }
                }
                else if ( ScrollWheel > 0.0f )
                {
                    float zoom = Zoom;
                    float newZoom = Mathf.Clamp( zoom - (4.0f * Time.deltaTime), 0.0f, 1.0f );
                    if ( newZoom != zoom )
                    {
                        Zoom = newZoom;
                        UpdateZoom();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Play refreshes the collectable and death labels from PlayerPrefs every step. NextLevel loads
    /// the level once no scene load is in progress.
    /// </summary>
    void FixedGameStates()
    {
        switch ( m_gameState )
        {
            case GameStates.Play:
                if ( CoinScore )
                {
                    CoinScore.text = string.Format( "Collectables: {0}", GetCoinScore() );
                }
                if ( DeathCount )
                {
                    DeathCount.text = string.Format( "Deaths: {0}", GetDeaths() );
                }
                break;
            case GameStates.Pause:
                break;
            case GameStates.Reload:
                break;
            case GameStates.NextLevel:
                if ( Application.isLoadingLevel == false )
                {
                    Application.LoadLevel( m_gameNextLevel );
                }
                break;
            case GameStates.Loading:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Acts only on releases from player one and only in Play; in Pause or PopupMenu every button
    /// is ignored. The checks run in sequence, and each handles only the button it names.
    /// </summary>
    void HandleButtonEvents( OuyaPlayer p, KeyEnum b, InputAction bs )
    {
        if ( false == OuyaPlayer.player1.Equals( p ) )
        {
            // Skip this request, its for another player.
            return;
        }

        // Opens the pause menu only while the player is alive and no menu is up. PopupMenu then
        // blocks every other button until GameState is set back to Play.
        if ( b.Equals( KeyEnum.BUTTON_Y ) && bs.Equals( InputAction.KeyUp ) )
        {
            switch ( m_gameState )
            {
                case GameStates.Play:
                    if ( playerEntity.GetPlayerState().Equals( PlayerEntity.PlayerState.alive ) &&
                        null != MenuSystemHandler.Singleton &&
                        MenuSystemHandler.Singleton.State == MenuSystemEvent.MenuStates.NONE )
                    {
                        m_gameState = GameStates.PopupMenu;
                        MenuSystemEvent.menuEvent( MenuSystemEvent.MenuStates.PAUSE );
                    }
                    break;
                case GameStates.Pause:
                    break;
                case GameStates.PopupMenu:
                    break;
            }
        }
        if ( b.Equals( KeyEnum.BUTTON_U ) && bs.Equals( InputAction.KeyUp ) )
        {
            switch ( m_gameState )
            {
                case GameStates.Play:
                    // Flips the user's mute choice, applies it, then stores 1 for sound on or 0
                    // for muted.
                    m_mute = !m_mute;
                    ToggleGameAudio( !m_mute );

                    const string MUTE_KEY = "Mute";
                    if ( m_mute )
                    {
                        PlayerPrefs.SetInt( MUTE_KEY, 0 );
                    }
                    else
                    {
                        PlayerPrefs.SetInt( MUTE_KEY, 1 );
                    }
                    break;
                case GameStates.Pause:
                    break;
                case GameStates.PopupMenu:
                    break;
            }
        }

        if ( b.Equals( KeyEnum.BUTTON_RT ) && bs.Equals( InputAction.KeyUp ) )
        {
            switch (m_gameState)
            {
                case GameStates.Play:
                    // BUTTON_RT fires all spare matter at once. The spare must be at least the
                    // minimum size, so the blob must be at least twice the minimum. With a minimum
                    // of 1, size 3 gives spare 2 and Mitosis(2); size 1.5 gives spare 0.5 and
                    // shows the text instead.
                    if ( playerEntity.GetPlayerState() == PlayerEntity.PlayerState.alive &&
                        m_aimPoint.magnitude>0.4f &&
                        playerEntity.MainBlob)
                    {
                        float size = playerEntity.MainBlob.GetSize() - playerEntity.GetMinSize();
                        if ( playerEntity.GetMinSize() <= size )
                        {
                            // The SHOOT event makes HandleLevelEvent count a shot, which lowers
                            // the score by 5.
                            LevelEvent.levelEvent( Application.loadedLevelName, Application.loadedLevel - 1, LevelEvent.LevelState.SHOOT );
                            playerEntity.Mitosis( size );
                            Singleton.SmallMitosisShotCount++;
                        }
                        else
                        {
                            playerEntity.SetEntityText( "Hey, I can't do that yet!" );
                        }
                    }
                    else
                    {
                    }
                    break;
                case GameStates.Pause:
                    break;
                case GameStates.PopupMenu:
                    break;
            }
        }
        if ( b.Equals( KeyEnum.BUTTON_LT ) && bs.Equals( InputAction.KeyUp ) )
        {
            switch ( m_gameState )
            {
                case GameStates.Play:
                    // BUTTON_LT fires a fixed piece of twice the size increment whenever any spare
                    // matter remains, at most once per 100 ms. With the touch UI, both the aim
                    // length check and the rate limit are skipped.
                    if ( playerEntity.GetPlayerState() == PlayerEntity.PlayerState.alive && 
                            ( ( m_aimPoint.magnitude > 0.4f && m_timerFireRate < System.DateTime.Now ) ||
                                EnableTouchUI) )
                    {
                        // The timer moves forward before the ammo check, so an out-of-ammo attempt
                        // also starts the 100 ms wait.
                        m_timerFireRate = System.DateTime.Now + System.TimeSpan.FromMilliseconds( 100.0 );
                        if ( playerEntity.MainBlob )
                        {
                            float size = playerEntity.MainBlob.GetSize( ) - playerEntity.GetMinSize( );
                            if (size > 0.0f)
                            {
                                LevelEvent.levelEvent( Application.loadedLevelName, Application.loadedLevel - 1, LevelEvent.LevelState.SHOOT );
                                playerEntity.Mitosis( playerEntity.GetSizeIncrement( ) * 2 );
                            }
                            else
                            {
                                playerEntity.SetEntityText("Out of ammo!");
                            }
                        }
                        else
                        {
                        }
                    }
                    break;
                case GameStates.Pause:
                    break;
                case GameStates.PopupMenu:
                    break;
            }
        }

        if ( b.Equals( KeyEnum.BUTTON_A ) && bs.Equals( InputAction.KeyUp ) )
        {
            switch ( m_gameState )
            {
                case GameStates.Play:
                    // BUTTON_A pulls the pieces back through ReverseMitosis while the player is
                    // alive.
                    if ( playerEntity && playerEntity.GetPlayerState( ) == PlayerEntity.PlayerState.alive )
                    {
                        playerEntity.ReverseMitosis();
                    }
                    break;
                case GameStates.Pause:
                    break;
                case GameStates.PopupMenu:
                    break;
            }
        }
    }

    /// <summary>
    /// Wall-clock start of the level timer. It uses DateTime, so a timeScale of 0 does not stop it;
    /// StopElapsed stops only the label updates.
    /// </summary>
    System.DateTime m_timerElapsed = System.DateTime.Now;
    /// <summary>
    /// While true, the time and score labels refresh on every physics step.
    /// </summary>
    bool m_elapsedUpdate = false;
    /// <summary>
    /// 0 during play and 5000 after COMPLETE.
    /// </summary>
    int m_scoreBonus = 0;
    int m_deathCount = 0;
    int m_shotCount = 0;

    /// <summary>
    /// Restarts the timer and turns label updates back on; called on START and END.
    /// </summary>
    void ResetElapsed()
    {
        m_timerElapsed = System.DateTime.Now;
        m_elapsedUpdate = true;
    }

    /// <summary>
    /// Truncates to whole seconds, so 12.9 s gives 12.
    /// </summary>
    public int GetElapsed()
    {
        System.TimeSpan elapsed = System.DateTime.Now - m_timerElapsed;
        return (int)elapsed.TotalSeconds;
    }

    void StopElapsed()
    {
        m_elapsedUpdate = false;
    }

    /// <summary>
    /// Keeps the lowest time. A stored 0 means no record and is replaced; otherwise only a shorter
    /// time replaces it. A level finished in under one second stores 0, which still counts as no
    /// record next time.
    /// </summary>
    void SaveElapsed()
    {
        if ( Times == 0 )
        {
            Times = GetElapsed();
        }
        else if ( Times > GetElapsed() )
        {
            Times = GetElapsed();            
        }
    }

    public int GetDeathCount()
    {
        return m_deathCount;
    }

    /// <summary>
    /// Each part starts at 1000 and is clamped to [0,1000]: minus 3 per second, minus 200 per
    /// death, minus 5 per shot. For example, 100 s, 2 deaths and 10 shots give 700 + 600 + 950 =
    /// 2250; the collectable adds 1000 and COMPLETE adds 5000, for 8250.
    /// </summary>
    public int GetScore()
    {
        int timeScore = Mathf.Clamp( 1000 - 3 * GetElapsed(), 0, 1000 );
        int deathScore = Mathf.Clamp( 1000 - 200 * m_deathCount, 0, 1000 );
        int shotScore = Mathf.Clamp( 1000 - 5 * m_shotCount, 0, 1000 );
        int COLLECTABLE_BONUS = 1000;
        int collectBonus = 0;
        if ( CollectableFound )
        {
            collectBonus = COLLECTABLE_BONUS;
        }
        return Mathf.Max(  0, m_scoreBonus + timeScore + deathScore + shotScore + collectBonus );
    }

    void SaveScore()
    {
        // A stored 0 counts as no record yet. Afterwards only a higher score replaces the stored
        // one, so this keeps the best score, as SaveElapsed keeps the best time.
        if ( Scores == 0 )
        {
            Scores = GetScore();
        }
        else if ( Scores < GetScore() )
        {
            Scores = GetScore();
        }
    }

    void ResetScoreBonus()
    {
        m_scoreBonus = 0;
    }

    /// <summary>
    /// Sets rather than adds, so repeated COMPLETE events still give the bonus once.
    /// </summary>
    void AddScoreBonus()
    {
        m_scoreBonus = 5000;
    }

    void ResetDeaths()
    {
        m_deathCount = 0;
    }

    void AddDeath()
    {
        ++m_deathCount;
    }

    void ResetShots()
    {
        m_shotCount = 0;
    }

    void AddShot()
    {
        ++m_shotCount;
    }

    /// <summary>
    /// 83.45 s shows as Time: 00:01:23.4, with tenths taken from the milliseconds divided by 100.
    /// The label is looked up by name on every step.
    /// </summary>
    void FixedUpdateTimeLabel()
    {
        if (m_elapsedUpdate)
        {
            System.TimeSpan elapsed = System.DateTime.Now - m_timerElapsed;
            GameObject go = GameObject.Find( "LevelTime" );
            if ( go )
            {
                UILabel levelName = go.GetComponent<UILabel>();
                if ( levelName )
                {
                    levelName.text = string.Format( "Time: {0:00}:{1:00}:{2:00}.{3:0}",
                        elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds / 100 );
                }
                else
                {
                    Debug.LogError( "Can't find LevelTime label" );
                }
            }
            else
            {
                Debug.LogError( "Can't find LevelTime" );
            }
        }
    }

    /// <summary>
    /// The score is padded to at least four digits, so 950 shows as 0950.
    /// </summary>
    void FixedUpdateScoreLabel()
    {
        if ( m_elapsedUpdate )
        {
            GameObject go = GameObject.Find( "LevelScore" );
            if ( go )
            {
                UILabel levelName = go.GetComponent<UILabel>();
                if ( levelName )
                {
                    levelName.text = string.Format( "Score: {0:0000}",
                        GetScore() );
                }
                else
                {
                    Debug.LogError( "Can't find LevelScore label" );
                }
            }
            else
            {
                Debug.LogError( "Can't find LevelScore" );
            }
        }
    }

    Vector3 m_bossStartPos = Vector3.zero;
    /// <summary>
    /// Saves the boss main blob position at START so that ResetBossState can restore it after each
    /// player death.
    /// </summary>
    void RememberBossState()
    {
        if( null != BossEntity.Singleton )
        {
            if( null != BossEntity.Singleton.MainBlob )
            {
                m_bossStartPos = BossEntity.Singleton.MainBlob.transform.position;
            }
        }
    }
    /// <summary>
    /// Acts only when a boss and its main blob exist; otherwise a death leaves the boss as it is.
    /// </summary>
    void ResetBossState()
    {
        if ( null != BossEntity.Singleton )
        {
            if ( null != BossEntity.Singleton.MainBlob )
            {
                BossEntity.Singleton.ResetBossState( m_bossStartPos );
            }
        }
    }

    /// <summary>
    /// Receives every LevelEvent broadcast, including those this class raises. Only the state is
    /// used; the name and number are ignored.
    /// </summary>
    void HandleLevelEvent( string LevelName, int LevelNumber, LevelEvent.LevelState State )
    {
        switch ( State )
        {
            case LevelEvent.LevelState.START:
                // Records the build index only when no CurrentLevel is stored yet; later starts do
                // not overwrite it.
                if( !PlayerPrefs.HasKey("CurrentLevel") )
                {
                    PlayerPrefs.SetInt( "CurrentLevel", Application.loadedLevel);
                }
                Time.timeScale = 1;
                ResetElapsed();
                ResetScoreBonus();
                ResetDeaths();
                ResetShots();
                RememberBossState();
                m_interactives.Clear();
                // Only direct children of _Interactives are snapshotted, each with its position
                // and whether its animation was playing.
                GameObject rootObject = GameObject.Find( "_Interactives" );
                if ( null == rootObject )
                {
                    Debug.Log( "No interactives found" );
                }
                else
                {
                    for( int i = 0; i < rootObject.transform.GetChildCount(); ++i )
                    {
                        Transform t = rootObject.transform.GetChild( i );
                        if ( t && t.gameObject )
                        {
                            InteractiveItem item = new InteractiveItem();
                            item.Position = t.position;
                            item.RefGameObject = t.gameObject;
                            if ( t.gameObject.animation )
                            {
                                item.AnimationIsPlaying = t.gameObject.animation.isPlaying;
                            }
                            m_interactives.Add( item );
                        }
                    }
                }
                break;
            case LevelEvent.LevelState.CHECKPOINT_PASS:
                break;
            case LevelEvent.LevelState.CHECKPOINT_RESPAWN:
                // The collectable shows again only if it is not found, as in RestoreLastCheckpoint.
                if( null != Singleton.Collectable && false == Singleton.CollectableFound )
                {
                    Singleton.Collectable.SetActiveRecursively( true );
                }
                // Every item is moved back. Items that were not animating at START are also
                // stopped and rewound if they are animating now; items that were animating keep
                // running.
                foreach ( InteractiveItem item in m_interactives )
                {
                    if ( item.RefGameObject )
                    {
                        item.RefGameObject.transform.position = item.Position;
                        if ( false == item.AnimationIsPlaying )
                        {
                            if ( item.RefGameObject.animation )
                            {
                                if ( item.RefGameObject.animation.isPlaying )
                                {
                                    item.RefGameObject.animation.Stop();
                                    item.RefGameObject.animation.Rewind();
                                }
                            }
                        }
                    }
                }
                break;
            // AddDeath feeds GetDeathCount and the score, separately from the PlayerPrefs count
            // that IncrementDeaths keeps.
            case LevelEvent.LevelState.DEATH:
                AddDeath();
                ResetBossState();
                break;
            case LevelEvent.LevelState.SHOOT:
                AddShot();
                break;
            case LevelEvent.LevelState.COMPLETE:
                // The bonus and labels are updated before StopElapsed, so the final time and score
                // on screen match what SaveElapsed and SaveScore store. Setting timeScale to 0
                // then freezes the level.
                AddScoreBonus();
                //values are still the same, for awards.
                FixedUpdateTimeLabel();
                FixedUpdateScoreLabel();
                StopElapsed();
                SaveElapsed();
                SaveScore();
                Time.timeScale = 0;
                break;
            case LevelEvent.LevelState.END:
                m_interactives.Clear();
                ResetElapsed();
                ResetScoreBonus();
                ResetDeaths();
                ResetShots();
                break;
        }
    }

    /// <summary>
    /// Returns false and adds nothing when the piece is already listed.
    /// </summary>
    public bool AddPiece(PlayerMatter matter)
    {
        if ( playerEntity.PieceList.Contains( matter ) )
        {
            return false;
        }

        playerEntity.PieceList.Add( matter );
        return true;
    }

    public void DestroyGameObject(GameObject go)
    {
        m_destroyGameObject.Add( go );
    }

    /// <summary>
    /// Refuses null, the main blob itself, and any call made while there is no main blob. Otherwise
    /// the piece is hidden at once, dropped from PieceList and queued once for destruction in the
    /// next FixedUpdate.
    /// </summary>
    public bool DestroyMatterSafe( PlayerMatter matter )
    {
        if ( null == matter )
        {
            return false;
        }
        PlayerMatter main = playerEntity.MainBlob;
        if ( null == main )
        {
            return false;
        }
        if ( matter == main )
        {
            return false;
        }
        matter.gameObject.SetActiveRecursively( false );
        if ( playerEntity.PieceList.Contains( matter ) )
        {
            playerEntity.PieceList.Remove( matter );
        }
        if ( false == m_destroyMatter.Contains( matter ) )
        {
            m_destroyMatter.Add( matter );
        }
        return true;
    }

    /// <summary>
    /// True from DestroyMatterSafe until the next FixedUpdate destroys the piece, so CombineMatter
    /// does not merge the piece again in between.
    /// </summary>
    public bool IsMarkedForDeletion( PlayerMatter matter )
    {
        return m_destroyMatter.Contains( matter );
    }

    /// <summary>
    /// Scales the velocity down to MaxSpeed and keeps its direction: (30, 40, 0) has speed 50, and
    /// with MaxSpeed 25 it becomes (15, 20, 0). Speeds at or below the cap are left as they are.
    /// </summary>
    public void CapVelocity(Rigidbody rb)
    {
        if ( rb.velocity == Vector3.zero )
        {
            return;
        }

        float curSpeed = Vector3.Magnitude( rb.velocity );
        if ( curSpeed > Singleton.playerEntity.MaxSpeed )
        {
            rb.velocity = rb.velocity / curSpeed * Singleton.playerEntity.MaxSpeed;
        }
    }

    /// <summary>
    /// Depth-first over t and its whole hierarchy.
    /// </summary>
    public void SetLayerRecursively( Transform t, int layer )
    {
        t.gameObject.layer = layer;
        for ( int i = 0; i < t.childCount; ++i )
        {
            Transform child = t.GetChild( i );
            SetLayerRecursively( child, layer );
        }
    }

    public void DestroyRigidBody( Rigidbody rb )
    {
        m_destroyRigidBody.Add( rb );
    }

    /// <summary>
    /// Queues the Rigidbody on t and on each descendant; they are destroyed in the next
    /// FixedUpdate, after the queued matter and game objects.
    /// </summary>
    public void DestroyRigidBodyRecursively( Transform t )
    {
        Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
        if ( rb )
        {
            DestroyRigidBody( rb );
        }
        for ( int i = 0; i < t.childCount; ++i )
        {
            Transform child = t.GetChild( i );
            DestroyRigidBodyRecursively( child );
        }
    }

    public void DestroyCollider( SphereCollider c )
    {
        m_destroyCollider.Add( c );
    }

    /// <summary>
    /// Only SphereColliders are found and queued; other collider types stay.
    /// </summary>
    public void DestroyColliderRecursively( Transform t )
    {
        SphereCollider c = t.gameObject.GetComponent<SphereCollider>();
        if ( c )
        {
            DestroyCollider( c );
        }
        for ( int i = 0; i < t.childCount; ++i )
        {
            Transform child = t.GetChild( i );
            DestroyColliderRecursively( child );
        }
    }

    /// <summary>
    /// Merges two pieces, and is skipped if either is null, retracting or already queued. The new
    /// size is the sum capped at the maximum: sizes 3 and 4 with a maximum of 6 give 6, so the
    /// excess is lost.
    /// </summary>
    public void CombineMatter( PlayerMatter a, PlayerMatter b )
    {
        if ( null == a || null == b )
        {
            return;
        }
        if ( true == a.GetMatterState( PlayerMatter.MatterState.reverseMitosis ) || true == b.GetMatterState( PlayerMatter.MatterState.reverseMitosis ) )
        {
            return;
        }

        if ( Singleton.IsMarkedForDeletion( a ) ||
            Singleton.IsMarkedForDeletion( b ) )
        {
            return;
        }

        float newSize = Mathf.Min(a.GetSize() + b.GetSize(), playerEntity.GetMaxSize() );

        // When the main blob takes part, the meter shows its spare matter, the new size minus the
        // minimum.
        if ( a.name.Equals( "MainBlob" ) || b.name.Equals( "MainBlob" ) )
        {
            float min = newSize - playerEntity.GetMinSize();
            playerEntity.SetMatterMeter( min );
        }

        // The piece not named MainBlob is removed and the other one grows. If a is not the main
        // blob, a is removed even when b is not the main blob either. If both are named MainBlob,
        // nothing is resized.
        if ( false == a.name.Equals( "MainBlob" ) )
        {
            // Ouya crash problem, need to defer the destroy
            DestroyMatterSafe( a );
            b.SetSize( newSize );
        }
        else if ( false == b.name.Equals( "MainBlob" ) )
        {
            // Ouya crash problem, need to defer the destroy
            DestroyMatterSafe( b );
            a.SetSize( newSize );
        }
    }

    /// <summary>
    /// Called from FixedUpdate after a death. It removes every piece, moves the main blob to the
    /// last checkpoint (or leaves it in place if there is none), refills it to full size and
    /// reactivates the core parts that the death hid.
    /// </summary>
    void RestoreLastCheckpoint()
    {
        // Each DestroyMatterSafe call that gets past its checks removes the first piece from
        // PieceList, which is what moves this loop forward.
        while ( playerEntity.PieceList.Count > 0 )
        {
            PlayerMatter pieceMatter =  playerEntity.PieceList[0];
            DestroyMatterSafe( pieceMatter );
        }
        Transform checkpoint = playerEntity.FindLastCheckPoint( );
        if ( checkpoint )
        {
            playerEntity.MainBlob.transform.position = checkpoint.position;
        }
        float newSize = playerEntity.GetMaxSize( );
        playerEntity.MainBlob.SetSize( newSize );

        playerEntity.MainBlob.transform.parent = playerEntity.transform.parent;
        float min = newSize - playerEntity.GetMinSize();
        playerEntity.SetMatterMeter( min );
        // Back to Play, so the dead branch in FixedUpdate does not run again for this death.
        Singleton.GameState = GameStates.Play;
        playerEntity.SetPlayerState( PlayerEntity.PlayerState.alive );
        Destroy( Instantiate( playerEntity.SpawnEffect, playerEntity.MainBlob.transform.position, playerEntity.MainBlob.transform.localRotation ), 2.0f );
        PlayerCore core = playerEntity.GetMainCore();
        core.gameObject.active = true;
        core.AimPivot.SetActiveRecursively( true );
        core.Influence.SetActiveRecursively( true );
        core.ProgressBar.SetActiveRecursively( true );
        playerEntity.MainBlob.gameObject.active = true;
        playerEntity.Core.EyeTexture.gameObject.active = true;
        // Clearing both velocities stops the blob from carrying momentum from before the death.
        playerEntity.MainBlob.rigidbody.velocity = Vector3.zero;
        playerEntity.MainBlob.rigidbody.angularVelocity = Vector3.zero;
        if ( false == CollectableFound && null != Collectable )
        {
            Collectable.SetActiveRecursively( true );
        }
    }

    /// <summary>
    /// Releasing the aim touch shoots with the button chosen by SetShotToggle.
    /// </summary>
    public void OnAimTouchUp()
    {
        KeyEnum shotKeyType = KeyEnum.BUTTON_RT;
        if ( m_shotToggle )
        {
            shotKeyType = KeyEnum.BUTTON_LT;
        }
        HandleButtonEvents( OuyaPlayer.player1, shotKeyType, InputAction.KeyUp );
    }

    /// <summary>
    /// Retracts directly in Play without HandleButtonEvents, so it does not check that the player
    /// is alive.
    /// </summary>
    public void OnRetract()
    {
        if( m_gameState == GameStates.Play && playerEntity )
        {
            playerEntity.ReverseMitosis();
        }
    }

    bool m_mute = false;
    /// <summary>
    /// Mutes Camera.main's AudioSource when the user mute is on or flag is false; flag true unmutes
    /// only while the user mute is off.
    /// </summary>
    public void ToggleGameAudio( bool flag )
    {
        AudioSource source = Camera.main.GetComponent<AudioSource>();
        if ( m_mute || !flag )
        {
            source.mute = true;
        }
        else
        {
            source.mute = false;
        }
    }

    /// <summary>
    /// Raises both stored counts by one; the lifetime count can raise its award when it reaches
    /// exactly 100.
    /// </summary>
    public void IncrementDeaths()
    {
        SetDeaths( GetDeaths() + 1 );
        SetLifetimeDeaths( GetLifetimeDeaths() + 1 );
    }

    public void IncrementCoinScore()
    {
        SetCoinScore( GetCoinScore() + 1 );
    }

    /// <summary>
    /// Runs once from Awake and turns off physics contacts for each listed layer pair in the whole
    /// scene. Matter pieces pass through each other and through the Player layer, and
    /// InfluenceCollider ignores MatterCollider, Matter, Default and itself.
    /// </summary>
    private void IgnoreLayers()
    {
        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "Core" ), LayerMask.NameToLayer( "Default" ) );

        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "Matter" ), LayerMask.NameToLayer( "Matter" ) );
        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "Player" ), LayerMask.NameToLayer( "Matter" ) );

        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "InfluenceCollider" ), LayerMask.NameToLayer( "MatterCollider" ) );
        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "InfluenceCollider" ), LayerMask.NameToLayer( "InfluenceCollider" ) );
        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "InfluenceCollider" ), LayerMask.NameToLayer( "Matter" ) );
        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "InfluenceCollider" ), LayerMask.NameToLayer( "Default" ) );

        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "Core" ), LayerMask.NameToLayer( "Matter" ) );
        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "Core" ), LayerMask.NameToLayer( "Default" ) );
        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "Core" ), LayerMask.NameToLayer( "Player" ) );
        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "Core" ), LayerMask.NameToLayer( "MatterCollider" ) );

        Physics.IgnoreLayerCollision( LayerMask.NameToLayer( "MatterCollider" ), LayerMask.NameToLayer( "Core" ) );
    }

    /// <summary>
    /// Coroutine: hides the eye at once and waits the given seconds of scaled time. It then marks
    /// the player dead in PopupMenu and raises CHECKPOINT_RESPAWN, which restores the collectable
    /// and the interactives. The next FixedUpdate does the rest of the death handling.
    /// </summary>
    public IEnumerator MenuPopupDelay( float seconds )
    {
        playerEntity.Core.EyeTexture.gameObject.active = false;
        yield return new WaitForSeconds( seconds );
        GameState = GameStates.PopupMenu;
        playerEntity.SetPlayerState( PlayerEntity.PlayerState.dead );
        LevelEvent.levelEvent( Application.loadedLevelName, Application.loadedLevel - 1, LevelEvent.LevelState.CHECKPOINT_RESPAWN );
    }

    /// <summary>
    /// Removes the listeners Awake added, so a destroyed instance gets no more events, and resets
    /// the input manager's key states.
    /// </summary>
    void OnDestroy()
    {
        LevelEvent.removeEventListener( HandleLevelEvent );
        OuyaInputManager.OuyaButtonEvent.removeButtonEventListener( HandleButtonEvents);
        OuyaSDK.unregisterPauseListener( this );
        OuyaSDK.unregisterResumeListener( this );
        OuyaInputManager.initKeyStates();
    }
}
