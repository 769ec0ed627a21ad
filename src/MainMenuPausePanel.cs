/*
 * In-game pause menu with the same layout and input handling as the main menu but its own items:
 * resume, restart, levels, awards, options and exit. Awake wires mouse click and hover, and
 * OnEnable runs the base setup and then highlights the first item each time the panel appears.
 * Controller input acts only for player 1 while the menu state equals MenuState. Resuming, by the
 * resume item or by A or Y, resets Time.timeScale to 1, sets the game to Play and hides the menus.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainMenuPausePanel : BasePanel
{	
	public List<GameObject> MenuItems;
	
	/// <summary>
	/// Index of the highlighted item; reset to 0 whenever the panel is enabled.
	/// </summary>
	private int m_menuIndex = 0;
	
	private void Awake() {
		foreach (GameObject gui in MenuItems) {
			UIEventListener.Get(gui).onClick += OnButtonClick;
			UIEventListener.Get(gui).onHover += OnButtonMouseOver;
		}
	}
	
	//constructs and activates the pause menu
	public override void OnEnable() {
		// The base setup runs before the first item is highlighted.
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
			// The index stops at the last item, and only the newly selected item stays
			// highlighted.
			if (m_menuIndex + 1 < MenuItems.Count) {
				ClearHovers();
				m_menuIndex++;
	            MenuItems[m_menuIndex].SendMessage("OnHover", true);
			}
		}
		
		//select
		if(button == OuyaSDK.KeyEnum.BUTTON_O && buttonState == OuyaSDK.InputAction.KeyDown) {
			
			// Passes the item name so the controller uses the same dispatch as a mouse click.
			OnButtonClick(MenuItems[m_menuIndex].name);

		}
		
		//Toggle
		if( button == OuyaSDK.KeyEnum.BUTTON_A || button == OuyaSDK.KeyEnum.BUTTON_Y ) {
			if(buttonState == OuyaSDK.InputAction.KeyDown ) {

				if(null != GameLogic.Singleton) {
					Debug.Log("GameState:" + GameLogic.Singleton.GameState);
					// Unlike the main menu, PopupMenu also counts as a state A or Y can resume
					// from.
					if(GameLogic.Singleton.GameState == GameLogic.GameStates.Pause
						|| GameLogic.Singleton.GameState == GameLogic.GameStates.FinishLine
						||  GameLogic.Singleton.GameState == GameLogic.GameStates.PopupMenu) {
							// Whatever time scale the paused state left, play resumes at normal
							// speed.
							if(Time.timeScale != 1.0f) {
								Time.timeScale = 1.0f;
							}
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
				// Items are matched by name; with duplicate names the last match wins.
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
		// Upper-casing lets the names match regardless of case; unknown names do nothing.
		switch(name.ToUpper()) {
			case "1RESUME" :
			// Resume does nothing when no GameLogic exists.
			if(null != GameLogic.Singleton) {
				if(Time.timeScale != 1.0f) {
					Time.timeScale = 1.0f;
				}
				GameLogic.Singleton.GameState = GameLogic.GameStates.Play;
				MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.NONE);
			}
			break;
			case "2RESTART" :
				// Reloads the current scene and hides the menus.
				LoadEvent.loadEvent(Application.loadedLevel, LoadEvent.LoadStates.START);
				MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.NONE);
			break;
			case "3LEVELS" :
			 	MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.LEVELSELECT);
			break;
			case "4AWARDS" :
			 	MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.AWARDS);
			break;
			case "5OPTIONS" :
			 	MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.OPTIONS);
			break;
			case "6EXIT" :
				// Application.Quit has no effect in the editor, so a log line stands in there.
				if(!Application.isEditor){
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
