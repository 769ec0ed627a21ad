/*
 * End-of-level summary panel. OnEnable registers the controller listener, chooses which input
 * legend to show, and, when a GameLogic singleton exists, fills the labels, awards one to four
 * stars from the score, and writes PlayerPrefs keys that unlock the next level. Mouse clicks on
 * the option buttons are turned into synthetic player-1 presses of U, Y and O, so both input paths
 * end in HandleButtonEvents. That handler only acts while the menu state is COMPLETE. OnDisable
 * unregisters the listener, so it is live only while the panel is enabled.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class LevelCompletePanel : MonoBehaviour {
	
	public List<GameObject> OptionButtons;
	public UILabel LifeTimeDeathsAmount;
	public UILabel BestScoreAmount;
	public UILabel TimeAmount;
	public UILabel DeathsAmount;
	public UILabel Collectible;
	public List<GameObject> StarsOff;
	public List<GameObject> StarsOn;
	public GameObject LegendJoystick;
	public GameObject LegendOther;
	
	private GameLogic m_gameLogic;
	private int m_bestScore;
	private int m_score;
	private int m_bestTime;
	private int m_Time;
	private int m_deaths;
	private int m_ltDeaths;
	
	private void Awake() {
		foreach (GameObject gui in OptionButtons) {
			UIEventListener.Get(gui).onClick += OnButtonClick;
		}
	}
	
	private void OnButtonClick(GameObject go) { 
		//RETRY, LEVELS, NEXT
		int cursor = 0;
		// Buttons are matched by name, and their list position picks the key: 0 is U (restart), 1
		// is Y (levels), 2 is O (next). Any position beyond 2 does nothing.
		foreach(GameObject gui in OptionButtons) {
			if(go.name == gui.name) {
				if(cursor == 0) {
					OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1 , OuyaSDK.KeyEnum.BUTTON_U, OuyaSDK.InputAction.KeyDown);
				}
				if(cursor == 1) {
					OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1 , OuyaSDK.KeyEnum.BUTTON_Y, OuyaSDK.InputAction.KeyDown);
				}
				if(cursor == 2) {
					OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaSDK.OuyaPlayer.player1 , OuyaSDK.KeyEnum.BUTTON_O, OuyaSDK.InputAction.KeyDown);
				}
			}
			cursor++;
		}
	}
	
	private void OnEnable() {
		
		//add Events listeners
		OuyaInputManager.OuyaButtonEvent.addButtonEventListener(this.HandleButtonEvents);
       
       	// With at least one device and override off, the joystick legend shows. With no devices,
       	// or with override on, the other legend shows.
       	if(MenuSystemHandler.Singleton.GetDevices().Count > 0 && MenuSystemHandler.OverrideJoystick)
       	{
       		LegendOther.gameObject.SetActiveRecursively(true);
			LegendJoystick.gameObject.SetActiveRecursively(false);        
       	}
       	else if(MenuSystemHandler.Singleton.GetDevices().Count > 0 && !MenuSystemHandler.OverrideJoystick)
       	{
          	LegendOther.gameObject.SetActiveRecursively(false);
			LegendJoystick.gameObject.SetActiveRecursively(true);
       	}
       	else
       	{
          	LegendOther.gameObject.SetActiveRecursively(true);
			LegendJoystick.gameObject.SetActiveRecursively(false);
       	}

		
		// Without a GameLogic singleton nothing is filled in and no progress is saved, so the
		// labels keep whatever they showed before.
		if(null != GameLogic.Singleton) {
			m_gameLogic = GameLogic.Singleton;
			//populate UI
			m_score = m_gameLogic.GetScore();
			m_deaths =  m_gameLogic.GetDeathCount();
			m_ltDeaths = m_gameLogic.GetLifetimeDeaths();
			m_bestTime = (int)m_gameLogic.Times;
			m_Time =  m_gameLogic.GetElapsed();
	
			//populate stuff from gamelogic
			LifeTimeDeathsAmount.text = m_ltDeaths.ToString();
			// The best-score label receives this run's score from GetScore.
			BestScoreAmount.text = m_score.ToString();
			
			// m_Time is in seconds and is shown as h:mm:ss, so 3725 becomes "1:02:05". Whole days
			// are not part of this format.
			TimeSpan span = TimeSpan.FromSeconds(m_Time);
			TimeAmount.text = String.Format("{0:h\\:mm\\:ss}", span);
	
			//calculate stars
			//grey stars are sprites under Star1Background, Star2Background, Star3Background, Star4Background
			int Level = Application.loadedLevel-1;
			
			// Each group has three thresholds, and a score below the lowest still earns one star.
			// For example, level 5 with 8000 passes 7900 and gets 3 stars.
			if((Level >= 1 && Level <= 6) ||
				Level == 8 || Level == 12 ||
				Level == 17 || Level == 19 ||
				Level == 21 || Level == 34) {
					if(m_score >= 8900) {
						SetStars(4);
					} else if(m_score >= 7900) {
						SetStars(3);
					} else if(m_score >= 6900) {
						SetStars(2);
					} else {
						SetStars(1);
					}
			} 
			
			else if((Level >= 7 && Level <= 11) ||
					(Level >= 13 && Level <= 16) ||
					(Level >= 22 && Level <= 29) ||
					(Level >= 31 && Level <= 33) ||
					(Level >= 36 && Level <= 39)) {
						// Same scheme with every threshold 150 lower. For example, level 10 with
						// 6800 passes 6750 and gets 2 stars.
						if(m_score >= 8750) {
							SetStars(4);
						} else if(m_score >= 7750) {
							SetStars(3);
						} else if(m_score >= 6750) {
							SetStars(2);
						} else {
							SetStars(1);
						}
			} else if(Level == 18 || Level == 20 || Level == 30 || Level == 35){
				// Thresholds here are 400 below the first group.
				if(m_score >= 8500) {
					SetStars(4);
				} else if(m_score >= 7500) {
					SetStars(3);
				} else if(m_score >= 6500) {
					SetStars(2);
				} else {
					SetStars(1);
				}
			} 
			else {
					// Every level not listed above, including level 0 and anything above 39, uses
					// a lower scale in steps of 500.
					if(m_score >= 6500) {
						SetStars(4);
					} else if(m_score >= 6000) {
						SetStars(3);
					} else if(m_score >= 5500) {
						SetStars(2);
					} else {
						SetStars(1);
					}
			}

			//Deaths
			DeathsAmount.text = m_deaths.ToString();		
			
			//collectible
			if(m_gameLogic.CollectableFound) {
				Collectible.text = "Found";
			} else {
				Collectible.text = "Not Found";
			}
			
			//unlock next level
			string LockKey = string.Format("Level_{0}_locked", Application.loadedLevel);
			PlayerPrefs.SetInt(LockKey, 1);
			// CurrentLevel holds a scene index and is only moved forward, never back. It is never
			// created here, only updated when it already exists.
			if(PlayerPrefs.HasKey("CurrentLevel") && PlayerPrefs.GetInt("CurrentLevel") <= Application.loadedLevel) {
				PlayerPrefs.SetInt("CurrentLevel", Application.loadedLevel+1);
			}	
		}
	}
	
	private void HandleButtonEvents(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState) {
		
		//we only deal with player 1 events
		if(player != OuyaSDK.OuyaPlayer.player1 || MenuSystemHandler.Singleton.State != MenuSystemEvent.MenuStates.COMPLETE) return;
		
		
		if(button == OuyaSDK.KeyEnum.BUTTON_O && buttonState == OuyaSDK.InputAction.KeyDown) {
			// The menus are hidden before the next scene (current index plus one) is loaded.
			MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.NONE);
			LoadEvent.loadEvent(Application.loadedLevel+1, LoadEvent.LoadStates.START);
		}
		//Restart
		if(button == OuyaSDK.KeyEnum.BUTTON_U && buttonState == OuyaSDK.InputAction.KeyDown) {
			// Restart reloads the current scene and leaves the menu state unchanged.
			LoadEvent.loadEvent(Application.loadedLevel,LoadEvent.LoadStates.START);
		}
		//Levels
		if(button == OuyaSDK.KeyEnum.BUTTON_Y && buttonState == OuyaSDK.InputAction.KeyDown) {
			MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.LEVELSELECT);
		} 
	}
	
	private void OnDisable() {
		//handle removing all event handlers
		OuyaInputManager.OuyaButtonEvent.removeButtonEventListener(HandleButtonEvents);
		OuyaInputManager.initKeyStates();
	}
	
	/// <summary>
	/// The first loop hides every star in both lists (StarsOn must be at least as long as
	/// StarsOff). The second loop shows the first rating "on" stars and the "off" star in each
	/// remaining slot, so rating 3 of four slots shows on, on, on, off.
	/// </summary>
	private void SetStars(int rating) {
		int cursor = 0;
		foreach(GameObject star in StarsOff) {
			StarsOn[cursor].SetActiveRecursively(false);
			star.SetActiveRecursively(false);
			cursor++;
		}
		cursor = 0;
		foreach(GameObject star in StarsOn) {
			if(cursor + 1 <= rating) {
				star.SetActiveRecursively(true);
			} else {
				StarsOff[cursor].SetActiveRecursively(true);
			}
			cursor++;
		}
	}
	
}
