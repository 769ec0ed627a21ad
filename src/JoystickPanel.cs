/*
 * Dialog that asks whether to override the joystick, driven by both mouse events through NGUI
 * listeners and OUYA controller events through a listener registered in Start and removed in
 * OnDestroy. m_CursorIndex is the one shared piece of state: D-pad left and right move it, hover
 * follows the mouse, and OnButtonClick decides from it alone. The chosen value goes to
 * MenuSystemHandler.OverrideJoystick and, when the remember checkbox is ticked, is also written to
 * PlayerPrefs before the menu returns to MAIN.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class JoystickPanel : MonoBehaviour {
	
	public List<GameObject> Buttons;
	public GameObject RememberCheckBox;
	
	/// <summary>
	/// Starts on the second button, and OnButtonClick treats index 1 as "do not override" and every
	/// other index as "override".
	/// </summary>
	private int m_CursorIndex = 1;
	private bool m_Remember = false;
	
	private void Awake() {
		foreach (GameObject gui in Buttons) {
			// Plain assignment (not +=) makes these the only click and hover delegates on each
			// button.
			UIEventListener.Get(gui).onClick = OnButtonClick;
			UIEventListener.Get(gui).onHover = OnButtonMouseOver;
		}
		// The checkbox reports its state changes through onSelect, which OnActivate handles.
		UIEventListener.Get(RememberCheckBox).onSelect = this.OnActivate;
	}
	
	// Use this for initialization
	void Start () {
		//Add button event handlers
		OuyaInputManager.OuyaButtonEvent.addButtonEventListener(this.HandleButtonEvents);
		
		//Highlight the Yes button.
		Buttons[m_CursorIndex].SendMessage("OnHover",true);
	}
	
	private void HandleButtonEvents(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState) {
		
		//we only deal with player 1 events
		if(player != OuyaSDK.OuyaPlayer.player1 || MenuSystemHandler.Singleton.State != MenuSystemEvent.MenuStates.JOYSTICK ) return;

		//highlight no button
		if(button == OuyaSDK.KeyEnum.BUTTON_DPAD_LEFT && buttonState == OuyaSDK.InputAction.KeyDown) {
			// The cursor stops at 0. ClearHovers un-highlights every button first, so only the
			// newly selected button shows hover.
			if (m_CursorIndex > 0) {
				ClearHovers();
	            m_CursorIndex--;
	            Buttons[m_CursorIndex].SendMessage("OnHover", true);
			} 
		}
		//highlight yes button
		else if(button == OuyaSDK.KeyEnum.BUTTON_DPAD_RIGHT && buttonState == OuyaSDK.InputAction.KeyDown) {
			if (m_CursorIndex + 1 < Buttons.Count) {
				ClearHovers();
				m_CursorIndex++;
	            Buttons[m_CursorIndex].SendMessage("OnHover", true);
			}
		}
		//override the joystick and go back to the main menu
		if(button == OuyaSDK.KeyEnum.BUTTON_A && buttonState == OuyaSDK.InputAction.KeyDown) {
			// A skips the cursor entirely: it always overrides, with the same persistence as
			// picking any button other than index 1.
			MenuSystemHandler.OverrideJoystick = true;
			if(m_Remember) {
				PlayerPrefs.SetInt("OverrideJoystick", 1);
				PlayerPrefs.SetInt("RememberJoystickSettings", 1);
			}
			MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.MAIN);
		}
		
		//Select the highlighted button
		if(button == OuyaSDK.KeyEnum.BUTTON_O && buttonState == OuyaSDK.InputAction.KeyDown) {			
			// O reuses the click path, which decides from m_CursorIndex rather than from the
			// GameObject passed in.
			OnButtonClick(Buttons[m_CursorIndex]);
		}
		
		//check remember my selection
		if(button == OuyaSDK.KeyEnum.BUTTON_Y && buttonState == OuyaSDK.InputAction.KeyDown) {
			// DontRequireReceiver avoids a Unity error if nothing on the checkbox handles OnClick.
			RememberCheckBox.SendMessage("OnClick", true, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	private void OnButtonMouseOver(GameObject go, bool isHover) { 
		//if the mouse is over the button, the cursor index follows it
		if(isHover == true) {
			// Buttons are matched by name, so names must be unique; with duplicates the last match
			// wins.
			int cursor = 0;
			foreach(GameObject gui in Buttons) {
				if(go.name == gui.name) {
					m_CursorIndex = cursor;
				}
				cursor++;
			}
		}
	}
	
	/// <summary>
	/// go is ignored. For mouse clicks the preceding hover has already moved m_CursorIndex onto the
	/// clicked button.
	/// </summary>
	private void OnButtonClick(GameObject go) {
		
		if(m_CursorIndex == 1) {
			MenuSystemHandler.OverrideJoystick = false;
			if(m_Remember) {
				PlayerPrefs.SetInt("OverrideJoystick", 0);
				PlayerPrefs.SetInt("RememberJoystickSettings", 1);
			}
		}
		else {
			MenuSystemHandler.OverrideJoystick = true;
			if(m_Remember) {
				PlayerPrefs.SetInt("OverrideJoystick", 1);
				PlayerPrefs.SetInt("RememberJoystickSettings", 1);
			}
		}
		
		MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.MAIN);
	}
	
	public void OnActivate(GameObject go, bool isChecked) {
		// Reads the checkbox component's own state instead of the isChecked argument.
		if(go.GetComponent<UICheckbox>().isChecked == true) {
			m_Remember = true;
		}
		else {
			//should delete reference to this in player prefs.
			m_Remember = false;
			// Unticking removes only the RememberJoystickSettings key; any saved OverrideJoystick
			// value stays.
			PlayerPrefs.DeleteKey("RememberJoystickSettings");
		}
	}
	
	private void ClearHovers() {
		foreach(GameObject gui in Buttons) {
			gui.SendMessage("OnHover", false);
		}
	}

	private void OnDestroy() {
		//handle removing all event handlers
		OuyaInputManager.OuyaButtonEvent.removeButtonEventListener(HandleButtonEvents);
		OuyaInputManager.initKeyStates();
	}
}
