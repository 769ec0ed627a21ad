/*
 * Level-select screen fed from a packed JSON file. Awake wires the mouse handlers and decodes
 * LevelFile into m_levels. The LevelElements buttons are a fixed set of slots that PopulateLevels
 * refills from m_levels, ten entries per tab group, each with a lock state resolved from
 * PlayerPrefs. RB and LB or a chapter click change the tab group, D-pad moves m_levelCursorIndex,
 * and O or a click on an unlocked slot starts that level's scene. Mouse hover fills the detail
 * area with that level's saved stats.
 */
using System.Collections.Generic;
using System;
using System.Text;
using LitJson;
using UnityEngine;

/// <summary>
/// One level entry as stored in the level file. Default, Hover and Pressed are sprite names copied
/// onto a button, and Locked is used only when PlayerPrefs has no lock key for the level.
/// </summary>
[Serializable]
public class LevelElementSerializable {
	public int Id;
	public string Name;
	public string Default ,Hover, Pressed, NGUILabelText;
	public int Level;
	public bool Locked = true;
}

[Serializable]
public class Levels {
    public LevelElementSerializable[] LevelElements;
}

[Serializable]
public class LevelItem {
	public int Id;
	public UIImageButton Button;
 	public int Level;
	public string Name;
	public bool Locked;
} 

public class LevelSelectPanel : BasePanel {
	public TextAsset LevelFile;
		
	public List<LevelItem> LevelElements;
	public List<GameObject> Chapters;
	public UILabel LevelHeader;
	public UITexture LevelImage;
	public UILabel BestScore;
	public UILabel BestTime;
	public UILabel Collectable;
	public UILabel Deaths;
	public UILabel TotalDeaths;
	public List<Texture> LevelTextures;
	
	private Levels m_levels;
	private int m_levelCursorIndex = 0;
	/// <summary>
	/// m_tabGroup is 1-based; m_totalTabs is set from the file's entry count in LoadLevelData.
	/// </summary>
	private int m_tabGroup = 1;
	private int m_totalTabs = 1;
	
	private void Awake() {
		foreach(LevelItem level in LevelElements) {
			UIEventListener.Get(level.Button.gameObject).onClick += OnButtonClick;
			UIEventListener.Get(level.Button.gameObject).onHover += OnButtonMouseOver;
		}

		foreach(GameObject gui in Chapters) {
			UIEventListener.Get(gui).onClick += OnChapterClick;
		}
		
		
		// Done in Awake, which Unity runs before OnEnable and Start, so m_levels exists before
		// PopulateLevels first runs.
		LoadLevelData();
	}
	
	// Use this for initialization
	void Start () {
		//populate the levels.
		PopulateLevels();
	}
	
	public override void OnEnable() {
		base.OnEnable();
		//populate the levels.
		PopulateLevels();
	}
	
	public override void HandleButtonEvents(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState) {
		
		base.HandleButtonEvents(player, button, buttonState);
		
		if(button == OuyaSDK.KeyEnum.BUTTON_RB && buttonState == OuyaSDK.InputAction.KeyDown) {
			// RB pages forward up to m_totalTabs. PopulateLevels already un-hovers every slot, so
			// only the first slot ends up highlighted.
			if(m_tabGroup < m_totalTabs){
				m_tabGroup++;
				PopulateLevels();
				m_levelCursorIndex = 0;
				LevelElements[m_levelCursorIndex].Button.SendMessage("OnHover",true);
			}
		}
		else if(button == OuyaSDK.KeyEnum.BUTTON_LB && buttonState == OuyaSDK.InputAction.KeyDown) {
			if(m_tabGroup > 1){
				m_tabGroup--;
				PopulateLevels();
				m_levelCursorIndex = 0;
				LevelElements[m_levelCursorIndex].Button.SendMessage("OnHover",true);
			}
		}
		
		if(button == OuyaSDK.KeyEnum.BUTTON_DPAD_LEFT && buttonState == OuyaSDK.InputAction.KeyDown) {
			if (m_levelCursorIndex > 0) {
				ClearHovers();
	            m_levelCursorIndex--;
	            LevelElements[m_levelCursorIndex].Button.SendMessage("OnHover", true);
			} 
		}
		else if(button == OuyaSDK.KeyEnum.BUTTON_DPAD_RIGHT && buttonState == OuyaSDK.InputAction.KeyDown) {
			// The cursor stops at the last slot.
			if (m_levelCursorIndex + 1 < LevelElements.Count) {
				ClearHovers();
				m_levelCursorIndex++;
	            LevelElements[m_levelCursorIndex].Button.SendMessage("OnHover", true);
			}
		}
		
		if(button == OuyaSDK.KeyEnum.BUTTON_O && buttonState == OuyaSDK.InputAction.KeyDown) {
			// O behaves like clicking the highlighted slot, so locked levels are ignored there
			// too.
			OnButtonClick(LevelElements[m_levelCursorIndex].Button.gameObject);
		}
	}
	
	private void OnChapterClick(GameObject go) {
		// The count starts at 1 to match the 1-based m_tabGroup, so the first chapter object
		// selects page 1.
		int cursor = 1;
		foreach(GameObject Chap in Chapters) {
			if(Chap.name == go.name) {
				m_tabGroup = cursor;
				PopulateLevels();
				m_levelCursorIndex = 0;
				LevelElements[m_levelCursorIndex].Button.SendMessage("OnHover",true);
			}
			cursor++;
		}
	}
	
	private void OnButtonMouseOver(GameObject go, bool isHover) { 
		//if the mouse is over the button, the cursor index follows it
		if(isHover == true) {
			int cursor = 0;
			foreach(LevelItem gui in LevelElements) {
				if(gui.Button.name == go.name) {
					m_levelCursorIndex = cursor;
					// Only mouse hover refreshes the detail area; D-pad moves change the highlight
					// without updating it.
					PopulateLevelDetails(gui);
				}
				cursor++;
			}
		}
	}
	
	private void PopulateLevelDetails(LevelItem li) {
			LevelHeader.text = string.Format("Level {0}", li.Level);
			// Keys are built from the level Name. GetInt returns 0 for a missing key, so unplayed
			// levels show 0 score and 0 deaths.
			string KeyScore = String.Format("GraviScores_{0}", li.Name);
			string KeyDeath = String.Format("{0}DeathCount", li.Name);
			string KeyLifeDeath = String.Format("{0}LifetimeDeathCount", li.Name);
			string KeyTime = String.Format("GraviTimes_{0}", li.Name);
			
			// The preview texture is the one whose name equals the button's normal sprite name;
			// Find yields null when none matches.
			LevelImage.mainTexture = LevelTextures.Find(delegate(Texture lt){ return lt.name == li.Button.normalSprite; });
			
			BestScore.text = PlayerPrefs.GetInt(KeyScore).ToString();
			if(PlayerPrefs.HasKey(KeyTime)) {
				// The stored time is in seconds and uses the same h:mm:ss format as the
				// level-complete panel.
				TimeSpan span = TimeSpan.FromSeconds(PlayerPrefs.GetInt(KeyTime));
				BestTime.text = String.Format("{0:h\\:mm\\:ss}", span);
			} else {
				BestTime.text = "00:00:00";
			}
			Deaths.text = PlayerPrefs.GetInt(KeyDeath).ToString();
			TotalDeaths.text = PlayerPrefs.GetInt(KeyLifeDeath).ToString();	
			
			string Collectablekey = String.Format("Collectable_{0}", li.Name);
			// Only whether the key exists matters, not its value.
			if(PlayerPrefs.HasKey(Collectablekey)){
				Collectable.text = "Found";
			} else {
				Collectable.text = "Not Found";
			}
	}
	
	private void OnButtonClick(GameObject go) { 
		foreach(LevelItem li in LevelElements) {
			if(li.Button.name == go.name )
			{
				if( !li.Locked )
				{
					// Level number plus one is the scene index, so level 1 loads scene 2.
					LoadEvent.loadEvent(li.Level + 1, LoadEvent.LoadStates.START); 
				}
				
			}
		}
	}
	
	private void ClearHovers() {
		foreach(LevelItem gui in LevelElements) {
			gui.Button.SendMessage("OnHover", false);
		}
	}
	
	private void LoadLevelData() {
		byte[] data = CompressionManager.Decrypt(LevelFile.bytes);
		string str = System.Text.Encoding.ASCII.GetString (data);
		m_levels = JsonMapper.ToObject<Levels>(str);
		// Integer division: 40 entries give 4 tabs, and a remainder under 10 adds no tab.
		m_totalTabs =  (int)m_levels.LevelElements.Length / 10;
	}
	
	private void PopulateLevels() {
		// Out-of-range pages leave the slots as they were.
		if(m_tabGroup <= m_totalTabs)
		{
			int downer =0;
			// Page p starts at entry 10*(p-1), so page 3 reads entries 20 onward. Each slot takes
			// the next entry, so there must be at most ten slots: more would read the next page's
			// entries, or past the array end.
			downer =10 * (m_tabGroup-1);
			
	    	foreach(LevelItem le in LevelElements) {

	   		LevelElementSerializable lel = m_levels.LevelElements[downer];
				
				le.Id = lel.Id;
				le.Level = lel.Level;
				
				//fix the Locked bool if necessary
				string LockKey = string.Format("Level_{0}_locked", lel.Level); 
				// A saved value above 0 (LevelCompletePanel writes 1) unlocks the level. A saved
				// value of 0 or less locks it. With no key, the file's Locked value applies.
				if( PlayerPrefs.HasKey(LockKey) && PlayerPrefs.GetInt(LockKey) > 0) {
					le.Locked = false;
				} 
				else if( PlayerPrefs.HasKey(LockKey) ) {
					le.Locked = true;
				} 
				else {
					le.Locked = lel.Locked;
				}
				
				
				//streamlined.
				Transform trans = TransformUtil.GetNameInChildren(le.Button.transform, "LockIcon");
				if(null != trans) {
					if(le.Locked) {
						 trans.gameObject.active = true;
					} else {
						trans.gameObject.active = false;
					}
				} else {
					Debug.Log(string.Format("BlackOut Not found for level {0} ", le.Button.name));
				}
				
				le.Button.GetComponentInChildren<UILabel>().text = le.Level.ToString();
				le.Name = lel.Name;
				le.Button.normalSprite = lel.Default;
				le.Button.hoverSprite = lel.Hover;
				le.Button.pressedSprite = lel.Pressed;
	
				// The displayed sprite is set as well as the three state sprites. The OnHover
				// false that follows leaves each slot unhighlighted.
				le.Button.target.spriteName = lel.Default;
				
				le.Button.SendMessage("OnHover",false);
				
				downer++;
 			}		
		}
	}
}
