/*
 * Base behaviour for menu panels. While enabled it listens for OUYA button events and ignores any
 * that are not from player one or arrive while the menu handler's State differs from this panel's
 * MenuState. Pressing button A closes the panel by raising PAUSE when a GameLogic singleton
 * exists, and MAIN otherwise.
 */
using static OuyaSDK;
using UnityEngine;

public class BasePanel : MonoBehaviour
{
    public MenuSystemEvent.MenuStates MenuState;

    public GameObject Legend;

    public virtual void OnEnable()
    {
        OuyaInputManager.OuyaButtonEvent.addButtonEventListener(HandleButtonEvents);
        // The legend is hidden when input devices exist and the joystick override is on, or when
        // no devices were found; in any other case it is left as it is.
        if (MenuSystemHandler.Singleton.GetDevices().Count > 0 && MenuSystemHandler.OverrideJoystick)
        {
            Legend.gameObject.SetActiveRecursively(false);
        }
        else if (MenuSystemHandler.Singleton.GetDevices().Count == 0)
        {
            Legend.gameObject.SetActiveRecursively(false);
        }
    }

    public virtual void OnClose()
    {
        if (null != GameLogic.Singleton)
            MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.PAUSE);
        else
            MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.MAIN);
    }

    public virtual void HandleButtonEvents(OuyaPlayer player, KeyEnum button, InputAction buttonState)
    {
        if (player != OuyaPlayer.player1 || MenuSystemHandler.Singleton.State != MenuState)
            return;
		

		if(button == KeyEnum.BUTTON_A && buttonState == InputAction.KeyDown)
        {
            OnClose();
        }
    }

    public virtual void OnDisable()
    {
        OuyaInputManager.OuyaButtonEvent.removeButtonEventListener(HandleButtonEvents);
        OuyaInputManager.initKeyStates();
    }
}
