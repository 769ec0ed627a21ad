/*
 * Debug component that logs each controller button event and shows the first player's analog
 * sticks, d-pad and triggers as text labels on every GUI pass. The button listener is registered
 * in Start and removed in OnDestroy with the same method, so the input manager stops calling it
 * once the object is gone.
 */
using UnityEngine;
public class TestController : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
        OuyaInputManager.OuyaButtonEvent.addButtonEventListener(HandleButtonEvents);
	}

	void OnDestroy () {
        OuyaInputManager.OuyaButtonEvent.removeButtonEventListener(HandleButtonEvents);
	}

    private void HandleButtonEvents(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState)
    {
        // Each line lists player, button and state, such as Player:player1 Button:BUTTON_O
        // ButtonState:KeyDown.
        Debug.Log(string.Format("Player:{0} Button:{1} ButtonState:{2}",player,button,buttonState));
    }

    void OnGUI()
    {
        // Each axis value passes through InterpolateDeadZone before display, so the labels show
        // the dead-zone-adjusted reading rather than the raw axis.
        Vector2 analogLeftStick = new Vector2(OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("LX", OuyaSDK.OuyaPlayer.player1)), OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("LY", OuyaSDK.OuyaPlayer.player1)));
        GUILayout.Label(string.Format("LX:{0},LY:{1}", analogLeftStick.x, analogLeftStick.y));

        Vector2 analogRightStick = new Vector2(OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("RX", OuyaSDK.OuyaPlayer.player1)), OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("RY", OuyaSDK.OuyaPlayer.player1)));
        GUILayout.Label(string.Format("RX:{0},RY:{1}", analogRightStick.x, analogRightStick.y));

        // D-pad directions are read as four separate axes and paired into up/down and left/right
        // for display.
        Vector2 digitalDPadUD = new Vector2(OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("DPU", OuyaSDK.OuyaPlayer.player1)), OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("DPD", OuyaSDK.OuyaPlayer.player1)));
        GUILayout.Label(string.Format("DPU:{0},DPD:{1}", digitalDPadUD.x, digitalDPadUD.y));

        Vector2 digitalDPadLR = new Vector2(OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("DPL", OuyaSDK.OuyaPlayer.player1)), OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("DPR", OuyaSDK.OuyaPlayer.player1)));
        GUILayout.Label(string.Format("DPL:{0},DPR:{1}", digitalDPadLR.x, digitalDPadLR.y));

        Vector2 triggers = new Vector2(OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("LT", OuyaSDK.OuyaPlayer.player1)), OuyaGameObject.Singleton.InterpolateDeadZone(OuyaInputManager.GetAxis("RT", OuyaSDK.OuyaPlayer.player1)));
        GUILayout.Label(string.Format("LT:{0},RT:{1}", triggers.x, triggers.y));
    }

}
