/*
 * Menu and level-load controller that lives across scene loads. Awake makes it the singleton,
 * subscribes to menu and load events, shows the main menu, builds the device list, may switch to
 * the joystick prompt, and restores the joystick override. A menu event sets State and shows one
 * panel after hiding all of them. A START load event begins an async level load behind a random
 * loading picture, and Update reports that load's completion as a COMPLETE load event. FixedUpdate
 * turns player one's left stick into single D-pad presses.
 */
using System.Collections.Generic;
using static OuyaSDK;
using System;
using UnityEngine;

public class MenuSystemHandler : MonoBehaviour
{
    public const string DEVICE_ANDROID = "Android";
    public const string DEVICE_OUYA = "Ouya";
    public const string DEVICE_IOS = "iOS";
    public const string DEVICE_DESKTOP = "Desktop";

	public bool StoreEnabled = false;
	public UIPanel MainMenuPanel;
	public UIPanel MainMenuPausePanel;
	public UIPanel LevelSelectPanel;
	public UIPanel AwardsPanel;
	public UIPanel OptionsMenuPanel;
	public UIPanel StorePanel;
	public UIPanel StoreDisabledPanel;
	public UIPanel LevelCompletePanel;
	public UIPanel JoystickDetectedPanel;
	public UIPanel EndGamePanel;
    public UIPanel LoadPanel;
    public UITexture LoadTexture;

    public List<Texture> LoadScreenTextures;

	/// <summary>
	/// Panels compare this against their own MenuState to decide whether input is theirs;
	/// HandleMenuEvents sets it on every menu event.
	/// </summary>
	public MenuSystemEvent.MenuStates State = MenuSystemEvent.MenuStates.NONE;
	
	private static MenuSystemHandler m_instance = null;
	private AsyncOperation m_loadOP = null;
	private List<OuyaGameObject.Device> m_devices = new List<OuyaGameObject.Device>();
	/// <summary>
	/// Static, so it is shared by all instances; BasePanel reads it when deciding whether to hide
	/// its legend.
	/// </summary>
	private static bool m_overridejoystick = false;
	
	public static MenuSystemHandler Singleton
	{	
		get{ return m_instance; }
	}
	public static bool OverrideJoystick
	{
		get { return m_overridejoystick; }
		set { m_overridejoystick = value; }
	}

	void Awake()
	{
		//setup singleton
		m_instance = this;
		// Keeps this object alive through LoadLevelAsync so its listeners and panel references
		// persist.
		DontDestroyOnLoad(gameObject);
		
		MenuSystemEvent.addEventListener(HandleMenuEvents);
		LoadEvent.addEventListener(HandleLoadEvent);
		
		// Raised after subscribing, so HandleMenuEvents receives it and shows the main menu.
		MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.MAIN);

		//setup ouya input devices
		string deviceType = GetDeviceType();
		PlayerPrefs.SetString("device_type", deviceType);
		// On OUYA or Android the SDK device list is used as it is. Elsewhere one device is made
		// per Unity joystick name, for example the second name gets id 1 and playerNum 2.
		if(deviceType == DEVICE_OUYA || deviceType == DEVICE_ANDROID)
		{
			m_devices = OuyaGameObject.devices;
		}
		else
		{
			int counter = 0;
			foreach(string joystickname in Input.GetJoystickNames())
			{
				OuyaGameObject.Device newDevice = new OuyaGameObject.Device();
				newDevice.id = counter;
				newDevice.name = joystickname;
				newDevice.player = (OuyaPlayer)(counter+1);
				newDevice.playerNum = (counter+1);
				m_devices.Add(newDevice);
				counter++;
			}
		}
		// The joystick prompt appears only on non-OUYA devices that have a device and no saved
		// "RememberJoystickSettings" key; it replaces the main menu raised just before.
		if(m_devices.Count > 0 && deviceType != DEVICE_OUYA)
		{
			if(PlayerPrefs.HasKey("RememberJoystickSettings") == false)
				MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.JOYSTICK);
		}
		
		//Check if we want to use any joystick to control the ui
		if(PlayerPrefs.HasKey("RememberJoystickSettings") && PlayerPrefs.HasKey("OverrideJoystick"))
		{
			if(PlayerPrefs.GetInt("OverrideJoystick") == 1)
				OverrideJoystick = true;
			else
				OverrideJoystick = false;
		}
	}
    public List<OuyaGameObject.Device> GetDevices()
    {
        return m_devices;
    }
	
	void Update()
	{
        // COMPLETE is sent once, with level 0, and then the operation is cleared so it is not
        // reported again.
        if (null != m_loadOP && m_loadOP.isDone)
        {
            LoadEvent.loadEvent(0, LoadEvent.LoadStates.COMPLETE);
            m_loadOP = null; 
        }
	}
	private void HandleLoadEvent(int Level, LoadEvent.LoadStates State)
	{
		if(LoadEvent.LoadStates.START == State)
		{
			MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.NONE);
            // Random.Range with ints excludes the upper bound, so indexes 0 to Count-1 can be
            // picked; the list needs at least one texture.
            LoadTexture.mainTexture = LoadScreenTextures[UnityEngine.Random.Range(0,LoadScreenTextures.Count)];
			LoadPanel.gameObject.SetActiveRecursively(true);
			Debug.Log(string.Format("Loading Level:{0}", Level));
			m_loadOP = Application.LoadLevelAsync(Level);
		}
		
		if(LoadEvent.LoadStates.COMPLETE == State)
		{
			LoadPanel.gameObject.SetActiveRecursively(false);
		}
	}

	private void HandleMenuEvents(MenuSystemEvent.MenuStates MainMenuState)
	{	
		State = MainMenuState;

        // Every state first hides all panels, so at most one menu panel shows at a time; NONE only
        // hides them.
        switch (MainMenuState)
        {
            case MenuSystemEvent.MenuStates.NONE:
                HideAllMenus();
                break;
            case MenuSystemEvent.MenuStates.MAIN:
                HideAllMenus();
                MainMenuPanel.gameObject.SetActiveRecursively(true);
                break;
            case MenuSystemEvent.MenuStates.LEVELSELECT:
                HideAllMenus();
                LevelSelectPanel.gameObject.SetActiveRecursively(true);
                break;
            case MenuSystemEvent.MenuStates.AWARDS:
                HideAllMenus();
                AwardsPanel.gameObject.SetActiveRecursively(true);
                break;
            case MenuSystemEvent.MenuStates.OPTIONS:
                HideAllMenus();
                OptionsMenuPanel.gameObject.SetActiveRecursively(true);
                break;
            case MenuSystemEvent.MenuStates.STORE:
                HideAllMenus();
                // STORE shows the real store only when StoreEnabled is set, and the disabled-store
                // panel otherwise.
                if (StoreEnabled)
                    StorePanel.gameObject.SetActiveRecursively(true);
                else
                    StoreDisabledPanel.gameObject.SetActiveRecursively(true);
                break;
            case MenuSystemEvent.MenuStates.COMPLETE:
                HideAllMenus();
                LevelCompletePanel.gameObject.SetActiveRecursively(true);
                break;
            case MenuSystemEvent.MenuStates.JOYSTICK:
                HideAllMenus();
                JoystickDetectedPanel.gameObject.SetActiveRecursively(true);
                break;
            case MenuSystemEvent.MenuStates.PAUSE:
                HideAllMenus();
                MainMenuPausePanel.gameObject.SetActiveRecursively(true);

                //pause the level
                Time.timeScale = 0.0f;

                break;
            case MenuSystemEvent.MenuStates.ENDGAME:
                HideAllMenus();
                EndGamePanel.gameObject.SetActiveRecursively(true);
                break;
            default:
                break;
        }
	}

	/// <summary>
	/// LoadPanel is not touched here; load events alone show and hide it.
	/// </summary>
	void HideAllMenus()
	{
		MainMenuPanel.gameObject.SetActiveRecursively(false);
		MainMenuPausePanel.gameObject.SetActiveRecursively(false);
		LevelSelectPanel.gameObject.SetActiveRecursively(false);
		AwardsPanel.gameObject.SetActiveRecursively(false);
		OptionsMenuPanel.gameObject.SetActiveRecursively(false);
		StorePanel.gameObject.SetActiveRecursively(false);
		JoystickDetectedPanel.gameObject.SetActiveRecursively(false);
		LevelCompletePanel.gameObject.SetActiveRecursively(false);
		StoreDisabledPanel.gameObject.SetActiveRecursively(false);
		EndGamePanel.gameObject.SetActiveRecursively(false);
	}

	void OnDestroy()
	{
		MenuSystemEvent.removeEventListener(HandleMenuEvents);
		LoadEvent.removeEventListener(HandleLoadEvent);
	}
	
	void FixedUpdate()
	{
		// Stick navigation runs in every menu state except NONE and COMPLETE.
		if(State != MenuSystemEvent.MenuStates.NONE && State != MenuSystemEvent.MenuStates.COMPLETE)
		{
			m_pointLS = new Vector2(OuyaInputManager.GetAxis("LX",OuyaSDK.OuyaPlayer.player1), OuyaInputManager.GetAxis("LY",OuyaSDK.OuyaPlayer.player1));
			m_lsMove = moveDirection(m_pointLS);
			// mlsBoolDown latches after one synthetic KeyDown, so holding the stick up at 0.8
			// sends only one DPAD_UP. The latch clears only when the stick returns inside the dead
			// zone.
			if(m_lsMove != LSMoveDirections.NONE)
			{
				if(m_lsMove == LSMoveDirections.UP && mlsBoolDown == false)
				{
					OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1, OuyaSDK.KeyEnum.BUTTON_DPAD_UP, OuyaSDK.InputAction.KeyDown);
					mlsBoolDown = true;
				}
				else if(m_lsMove == LSMoveDirections.DOWN && mlsBoolDown == false)
				{
					OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1, OuyaSDK.KeyEnum.BUTTON_DPAD_DOWN, OuyaSDK.InputAction.KeyDown);
					mlsBoolDown = true;
				}
				else if(m_lsMove == LSMoveDirections.LEFT && mlsBoolDown == false)
				{
					OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1, OuyaSDK.KeyEnum.BUTTON_DPAD_LEFT, OuyaSDK.InputAction.KeyDown);
					mlsBoolDown = true;
				}
				else if(m_lsMove == LSMoveDirections.RIGHT && mlsBoolDown == false)
				{
					OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1, OuyaSDK.KeyEnum.BUTTON_DPAD_RIGHT, OuyaSDK.InputAction.KeyDown);
					mlsBoolDown = true;
				}
			}
			
			if(m_lsMove == LSMoveDirections.NONE)
				mlsBoolDown = false;
		}
	}
	
	
	enum LSMoveDirections
	{
		LEFT,
		RIGHT,
		UP,
		DOWN,
		NONE
	}
	private Vector2 m_pointLS;
	private LSMoveDirections m_lsMove = LSMoveDirections.NONE;
	private bool mlsBoolDown = false;
	
	/// <summary>
	/// Axes beyond ±0.25 count as pushed, and exactly 0.25 does not. The vertical test runs second,
	/// so it wins on diagonals: (0.5, -0.6) gives DOWN.
	/// </summary>
	private LSMoveDirections moveDirection(Vector2 point)
	{
		LSMoveDirections result = LSMoveDirections.NONE;
		if(point.x > 0.25f)
			result = LSMoveDirections.RIGHT;
		else if(point.x < -0.25)
			result = LSMoveDirections.LEFT;
		
		if(point.y > 0.25)
			result = LSMoveDirections.UP;
		else if(point.y < -0.25f)
			result = LSMoveDirections.DOWN;
		
		return result;
	}

    public string GetDeviceType()
    {
        string result = string.Empty;

        // The OUYA model test comes first, so an OUYA handheld reports Ouya rather than Android.
        // Non-handhelds fall back to the DeviceType name, for example "Desktop".
        if (SystemInfo.deviceType == DeviceType.Handheld && SystemInfo.deviceModel.ToUpper().Contains("OUYA OUYA CONSOLE"))
            result = DEVICE_OUYA;
        else if (SystemInfo.deviceType == DeviceType.Handheld && SystemInfo.operatingSystem.ToUpper().Contains("ANDROID"))
            result = DEVICE_ANDROID;
        else if (SystemInfo.deviceType == DeviceType.Handheld && (SystemInfo.operatingSystem.ToUpper().Contains("IPAD") || SystemInfo.operatingSystem.ToUpper().Contains("IPHONE") || SystemInfo.operatingSystem.ToUpper().Contains("IOS")))
            result = DEVICE_IOS;
        else
            result = SystemInfo.deviceType.ToString();

        return result;
    }
}
