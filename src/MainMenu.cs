/*
 * Awards data types and the awards panel. On awake the panel decrypts its JSON asset into award
 * elements. On each enable it fills one row per award GameObject with icon, title and text, then
 * shows or hides each row's black overlay from saved unlock flags. Player one's D-pad up and down
 * step the scroll bar.
 */
using System;
using System.Collections.Generic;
using static OuyaSDK;
using UnityEngine;

[Serializable]
public class AwardElementSerializable
{
	public int Id = 0;
	public string Header;
	public string Text;
	public string Icon;
}

[Serializable]
public class AwardsJSON
{
	public AwardElementSerializable[] AwardElements;
}

public class AwardsPanel : BasePanel
{
    public TextAsset AwardsFile;
    public UIGrid Grid;
    public List<GameObject> Awards;
    public UIScrollBar ScrollBar;
	
	private AwardsJSON m_awards;
	
	public List<AwardItem> AwardsList = new List<AwardItem>();

	private void Awake()
	{
		LoadAwardData();
	}

	public override void OnEnable()
	{
		base.OnEnable();
        PopulateAwards();
		UpdateAwards();
	}

	public override void HandleButtonEvents(OuyaPlayer player, KeyEnum button, InputAction buttonState) 
	{
		base.HandleButtonEvents(player, button, buttonState);

        // Each press steps the scroll value by a tenth, and only when the value is not already at
        // that end.
        if(button == KeyEnum.BUTTON_DPAD_UP && buttonState == InputAction.KeyDown)
        {
			if(ScrollBar.scrollValue > 0f)
				ScrollBar.scrollValue-=0.1f;
        }
		else if(button == KeyEnum.BUTTON_DPAD_DOWN && buttonState == InputAction.KeyDown)
        {
			if(ScrollBar.scrollValue < 1f)
            	ScrollBar.scrollValue+=0.1f;
        }
    }
	
	/// <summary>
	/// Unlock flags are read by list position: the third row checks the "Awards_2_Key" int, and any
	/// value above 0 hides its overlay.
	/// </summary>
	public void UpdateAwards()
	{
		int i = 0;
		foreach(AwardItem item in AwardsList)
		{
			string key = string.Format("Awards_{0}_Key",i);
			if(PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key) > 0)
			{
				item.Disabled.gameObject.SetActiveRecursively(false);
			}
			else
			{
				item.Disabled.gameObject.SetActiveRecursively(true);
			}
			i++;
		}
	}

	private void PopulateAwards()
    {
        AwardsList.Clear();
        int i = 0;
        foreach (GameObject award in Awards)
        {
            AwardItem item = new AwardItem();
           	item.id = i;
            
            // Children are matched by upper-cased name substrings, and a later match replaces an
            // earlier one. A label whose name holds both "DESC" and "TITLE" becomes the
            // description.
            foreach (UISprite sprite in award.GetComponentsInChildren<UISprite>())
            {
                if (sprite.name.ToUpper().Contains("GRAVIICON"))
                {
					item.icon = sprite;
                }

                if (sprite.name.ToUpper().Contains("BLACKBOX"))
                {
                    item.Disabled = sprite;
                }

            }

            foreach (UILabel label in award.GetComponentsInChildren<UILabel>())
            {
                if (label.name.ToUpper().Contains("DESC"))
                {
                    item.Desc = label;
                }
                else if (label.name.ToUpper().Contains("TITLE"))
                {
                    item.Title = label;
                }
            }
			// Award objects and JSON elements are paired by index, so the data needs at least as
			// many elements as Awards has entries.
			item.icon.spriteName = m_awards.AwardElements[i].Icon;
			item.Title.text = m_awards.AwardElements[i].Header;
			item.Desc.text = m_awards.AwardElements[i].Text;
			
            AwardsList.Add(item);
            i++;
        }
    }
	
	private void LoadAwardData()
    {
		// The asset bytes are decrypted and read as ASCII text before LitJson maps them into
		// AwardsJSON.
		byte[] textureBytes = CompressionManager.Decrypt(AwardsFile.bytes);
		string awards = System.Text.Encoding.ASCII.GetString(textureBytes);
		
		m_awards = LitJson.JsonMapper.ToObject<AwardsJSON>(awards);
    }
}

public class AwardItem
{
	public int id;
    public UILabel Title;
    public UILabel Desc;
    public UISprite icon;
    public UISprite Disabled;
}
