/*
 * Main menu with a vertical list of items. Awake adds mouse click and hover listeners, and Start
 * and OnEnable reset the selection to the first item. HandleButtonEvents acts only for player 1
 * while the menu state equals this panel's MenuState. It moves m_menuIndex with D-pad up and down,
 * selects with O, and uses A or Y to resume a paused or finished game. Mouse and controller
 * selections both end in OnButtonClick(string), which dispatches on the item's GameObject name.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenuPanel : BasePanel {	
	
	public List<GameObject> MenuItems;
	
	private int m_menuIndex = 0;
	
	private void Awake() {
		foreach (GameObject gui in MenuItems) {
			UIEventListener.Get(gui).onClick += OnButtonClick;
			UIEventListener.Get(gui).onHover += OnButtonMouseOver;
		}
	}
	
	// Use this for initialization
	void Start () {
		
		m_menuIndex = 0;
		// Highlights the first item so controller users see a selection from the start.
		MenuItems[0].SendMessage("OnHover",true);
		
	}
	
	public override void OnEnable() {
		base.OnEnable();
		m_menuIndex = 0;
		MenuItems[0].SendMessage("OnHover",true);
	}
	
	public override void HandleButtonEvents(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState) {
		
		//we only deal with player 1 events
		if(player != OuyaSDK.OuyaPlayer.player1 || MenuSystemHandler.Singleton.State != MenuState ) return;
		
		//up
		if(button == OuyaSDK.KeyEnum.BUTTON_DPAD_UP && buttonState == OuyaSDK.InputAction.KeyDown) {
			if (m_menuIndex > 0) {
				ClearHovers();
	            m_menuIndex--;
	            MenuItems[m_menuIndex].SendMessage("OnHover", true);
			} 
		}
		//down
		else if(button == OuyaSDK.KeyEnum.BUTTON_DPAD_DOWN && buttonState == OuyaSDK.InputAction.KeyDown) {
			// The index stops at the last item; ClearHovers leaves only the new item highlighted.
			if (m_menuIndex + 1 < MenuItems.Count) {
				ClearHovers();
				m_menuIndex++;
	            MenuItems[m_menuIndex].SendMessage("OnHover", true);
			}
		}
		
		//select
		if(button == OuyaSDK.KeyEnum.BUTTON_O && buttonState == OuyaSDK.InputAction.KeyDown) {
			
			// Passes the item name, so controller selection takes the same path as a mouse click.
			OnButtonClick(MenuItems[m_menuIndex].name);

		}
		
		//Toggle
		if((button == OuyaSDK.KeyEnum.BUTTON_A || button == OuyaSDK.KeyEnum.BUTTON_Y) ) {
			if( buttonState == OuyaSDK.InputAction.KeyDown) {

				if(null != GameLogic.Singleton) {
					if(GameLogic.Singleton.GameState == GameLogic.GameStates.Pause
						|| GameLogic.Singleton.GameState == GameLogic.GameStates.FinishLine) {
						GameLogic.Singleton.GameState = GameLogic.GameStates.Play;
						MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.NONE);
					}
				}
				
			}
		}
		
	}
	
	public void OnButtonMouseOver(GameObject button, bool isHover) { 
		//if the mouse is over the button, the cursor index follows it
		if(isHover == true) {
			int cursor = 0;
			foreach(GameObject gui in MenuItems) {
				// Items are matched by name, so names must be unique.
				if(button.name == gui.name) {
					m_menuIndex = cursor;
				}
				cursor++;
			}
		}
	}
	
	public void OnButtonClick(GameObject go) { 
		OnButtonClick(go.name);
	}
	
	public void OnButtonClick(string name) {

		// Upper-casing makes the match ignore the case of the GameObject names; names outside
		// these six cases do nothing.
		switch(name.ToUpper()) {
			case "1PLAY" : 
			// CurrentLevel stores a scene index, written by LevelCompletePanel. With no saved
			// value, play starts at scene 2, which is level 1 under the scene = level + 1 layout.
			if(PlayerPrefs.HasKey("CurrentLevel")) {
				LoadEvent.loadEvent(PlayerPrefs.GetInt("CurrentLevel"), LoadEvent.LoadStates.START);
			} else {
				LoadEvent.loadEvent(2, LoadEvent.LoadStates.START);
			}
			break;
			case "2LEVELS" :
			 	MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.LEVELSELECT);
			break;
			case "3OPTIONS" :
			 	MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.OPTIONS);
			break;
			case "4AWARDS" :
			 	MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.AWARDS);
			break;
			case "5STORE" :
			 	MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.STORE);
			break;
			case "6EXIT" :
				// Application.Quit has no effect in the editor, so a log line stands in there.
				if(!Application.isEditor) { 
					Application.Quit(); 
				} else {
					Debug.Log("Quitting Application");
				}
			break;
		}
	}
	
	private void ClearHovers() {
		foreach(GameObject gui in MenuItems) {
			gui.SendMessage("OnHover", false);
		}
	}
}
