/*
 * Options menu with video, audio and input tabs, driven both by mouse events through
 * UIEventListener and by the first player's controller through HandleButtonEvents. Switching tabs
 * goes through hideAll and then a show method, which together reset the highlight indices that the
 * D-pad handlers move. The video tab fills a resolution popup from the screen's modes and, on
 * Apply, saves the quality and full-screen choices to PlayerPrefs and sets the resolution. The
 * audio sliders keep cached volumes, with SFX and music capped at master, and ApplyVolumeSettings
 * writes those caches to PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class OptionsPanel : BasePanel
{
    public List<GameObject> TabButtons;
    public GameObject VideoLabelPanel;
    public GameObject VideoControlsPanel;
    public GameObject AudioLabelPanel;
    public GameObject AudioContolsPanel;
    public GameObject InputPanel;
    public GameObject Controller;
    public GameObject Desktop;
    public GameObject Touch;
    
    
    private enum PanelStates
    {
        VIDEO,
        AUDIO,
        INPUT
    }

    private PanelStates m_panelState;
    public List<GameObject> VideoTabInputElements;
    public List<GameObject> AudioTabInputElements;
    /// <summary>
    /// Parallel to the popup's items: entry i describes item i, which the D-pad code relies on when
    /// it moves the popup highlight.
    /// </summary>
    private List<CustomResolutionElement> m_resolutions = new List<CustomResolutionElement>();

    /// <summary>
    /// m_panelIndex mirrors the visible tab for LB/RB stepping; m_InputItemIndex also serves as the
    /// highlighted row of the open resolution popup.
    /// </summary>
    private int m_panelIndex = 0;
    private int m_videoItemIndex = 0;
    private int m_audioItemIndex = 0;
    private int m_InputItemIndex = 0;
    private int m_popuplistIndex = 0;

    private UIPopupList m_popup;

    void Awake()
    {
        // TabButtons must hold at least three buttons, in the order video, audio, input.
        UIEventListener.Get(TabButtons[0]).onClick = showVideo;
        UIEventListener.Get(TabButtons[1]).onClick = showAudio;
        UIEventListener.Get(TabButtons[2]).onClick = showInput;

        foreach (GameObject go in VideoTabInputElements)
        {
            UIEventListener.Get(go).onClick = OnClickVideoTabElement;
            UIEventListener.Get(go).onHover = OnHoverVideoTabElement;

            // Names are matched case-insensitively by substring; if several contain POPUP, the
            // last one becomes m_popup.
            if (go.name.ToUpper().Contains("POPUP"))
            {
                m_popup = go.GetComponent<UIPopupList>();
                UIEventListener.Get(go).onSelect = OnPopupSelectionChange;
            }

            if (go.name.ToUpper().Contains("FULLSCREEN"))
            {
				// The full-screen checkbox is only cleared here, when the screen is not full
				// screen; otherwise it keeps its existing state.
				if (!SYRINIAScreen.FullScreen)
				{
            		go.GetComponent<UICheckbox>().isChecked = false;
				}
            }
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Every enable reopens the video tab with its first element highlighted.
        showVideo(TabButtons[0]);
        Resolution[] resolutions = Screen.resolutions;
        if (m_resolutions != null)
        {
            m_resolutions.Clear();
        }

		// In the editor the popup keeps its preset items and each gets a 0 by 0 entry, so only the
		// names are usable there.
		if(Application.isEditor)
		{
			int i = 0;
			foreach(string go in m_popup.items)
			{
				CustomResolutionElement element = new CustomResolutionElement(m_popup.items[i],0,0);
				m_resolutions.Add(element);
				i+=1;
			}
		}
		else
		{
			m_popup.items.Clear();
	        foreach (Resolution resolution in resolutions)
	        {
	            // A 1280 by 720 mode is listed as "1280 x 720"; the same string is both the popup
	            // item and the entry's name, which is how Apply finds the entry again.
	            string name = string.Format("{0} x {1}", resolution.width, resolution.height);
	            CustomResolutionElement element = new CustomResolutionElement(name, resolution.width, resolution.height);
	            m_popup.items.Add(name);
	            m_resolutions.Add(element);
	        }
	        // If the current screen size matches no listed resolution, the label keeps its text.
	        CustomResolutionElement current = m_resolutions.Find(r => r.width == Screen.width && r.height == Screen.height);
	        if (null != current)
	            m_popup.GetComponentInChildren<UILabel>().text = current.name;			
		}
    }

    public override void HandleButtonEvents(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState)
    {      
        // Only the first player's input is handled, and only while the menu system's state equals
        // this panel's MenuState.
        if(player != OuyaSDK.OuyaPlayer.player1 || MenuSystemHandler.Singleton.State != MenuState){ return;}
        
        if (button == OuyaSDK.KeyEnum.BUTTON_A && buttonState == OuyaSDK.InputAction.KeyDown)
        {
            // With the popup closed, A leaves the panel through OnClose; with it open, A instead
            // clicks the second-to-last video element.
            if(!m_popup.isOpen){
                OnClose();
            }
            else{
                VideoTabInputElements[VideoTabInputElements.Count - 2].SendMessage("OnClick", true);
            }
        }
        
        if (button == OuyaSDK.KeyEnum.BUTTON_RB || button == OuyaSDK.KeyEnum.BUTTON_LB)
        {
            if (buttonState == OuyaSDK.InputAction.KeyDown)
            {
                Debug.Log(m_panelIndex);
                // RB and LB keep the tab index between 0 and TabButtons.Count - 1, so LB on the
                // first tab and RB on the last simply reshow the same tab.
                if (m_panelIndex + 1 < TabButtons.Count && button == OuyaSDK.KeyEnum.BUTTON_RB)
                {
                    m_panelIndex++;
                }
                if(m_panelIndex >0 && button == OuyaSDK.KeyEnum.BUTTON_LB){
                    m_panelIndex--;
                }
                // The show methods also set m_panelIndex themselves, which keeps it in step when
                // tabs are clicked with the mouse.
                switch (m_panelIndex)
                {
                    case 0:
                        showVideo(TabButtons[0]);
                        break;
                    case 1:
                        showAudio(TabButtons[1]);
                        break;
                    case 2:
                        showInput(TabButtons[2]);
                        break;
                }
            }
        }
        // routes the input to the handler of the active tab
        switch (m_panelState)
        {

            case PanelStates.VIDEO:
                HandleVideoTabInput(player, button, buttonState);
                break;
            case PanelStates.AUDIO:
                HandleAudioTabInput(player, button, buttonState);
                break;
            case PanelStates.INPUT:
                HandleInputTabInput(player, button, buttonState);
                break;
        }
    }

    #region Video Input Handling

    private void HandleVideoTabInput(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState)
    {
        if (button == OuyaSDK.KeyEnum.BUTTON_DPAD_DOWN && buttonState == OuyaSDK.InputAction.KeyDown)
        {
            // While the popup is open, the D-pad moves through resolutions instead of video
            // elements; the popup's child widgets are taken to be in the same order as
            // m_resolutions.
            if (m_popup.isOpen)
            {
                if (m_InputItemIndex + 1 < m_resolutions.Count)
                {
                    m_InputItemIndex++;
                    m_popup.selection = m_resolutions[m_InputItemIndex].name;
                    UIWidget[] childList = m_popup.getChildren();
                    childList[m_InputItemIndex].SendMessage("OnHover", true);
                }
            }
            else if (m_videoItemIndex + 1 < VideoTabInputElements.Count)
            {
                // Every video element is un-hovered first so that only the new one stays
                // highlighted.
                HoverOffAllVideo();
                m_videoItemIndex++;
                VideoTabInputElements[m_videoItemIndex].SendMessage("OnHover", true);
            }
        }
        else if (button == OuyaSDK.KeyEnum.BUTTON_DPAD_UP && buttonState == OuyaSDK.InputAction.KeyDown)
        {
            if (m_popup.isOpen)
            {
                if (m_InputItemIndex > 0)
                {
                    m_InputItemIndex--;
                    m_popup.selection = m_popup.items[m_InputItemIndex];

                    UIWidget[] childList = m_popup.getChildren();
                    childList[m_InputItemIndex].SendMessage("OnHover", true);
                }
            }
            else if (m_videoItemIndex > 0)
            {
                HoverOffAllVideo();
                m_videoItemIndex--;
                VideoTabInputElements[m_videoItemIndex].SendMessage("OnHover", true);
            }
        }

        if (button == OuyaSDK.KeyEnum.BUTTON_O && buttonState == OuyaSDK.InputAction.KeyDown)
        {
            Debug.Log(m_popup.isOpen);
            if (m_popup.isOpen)
            {
                // Pressing O while the popup is open copies the highlighted resolution into the
                // popup's label before the current element receives its click.
                m_popup.GetComponentInChildren<UILabel>().text = m_popup.selection;

            }
            VideoTabInputElements[m_videoItemIndex].SendMessage("OnClick", true);
        }
    }

    #endregion

    #region Audio Input Handling

    private void HandleAudioTabInput(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState)
    {
        // Up and down move the highlight between slider thumbs and stop at either end of the list.
        if (button == OuyaSDK.KeyEnum.BUTTON_DPAD_UP && buttonState == OuyaSDK.InputAction.KeyDown && m_audioItemIndex > 0)
        {
            ClearAudioHovers();
            m_audioItemIndex--;
            AudioTabInputElements[m_audioItemIndex].GetComponent<UISlider>().thumb.SendMessage("OnHover", true);
        }
        if (button == OuyaSDK.KeyEnum.BUTTON_DPAD_DOWN && buttonState == OuyaSDK.InputAction.KeyDown && m_audioItemIndex + 1 < AudioTabInputElements.Count)
        {
            ClearAudioHovers();
            m_audioItemIndex++;
            AudioTabInputElements[m_audioItemIndex].GetComponent<UISlider>().thumb.SendMessage("OnHover", true);
        }

        if (button == OuyaSDK.KeyEnum.BUTTON_DPAD_LEFT && buttonState == OuyaSDK.InputAction.KeyDown)
        {
            // Element indices map to sliders as 0 master, 1 SFX and 2 music, so
            // AudioTabInputElements must be in that order.
            switch (m_audioItemIndex)
            {
                case 0:
                    // Each press steps down by 0.1 while the current value is above 0.
                    if (MasterSlider.sliderValue > 0f)
                        MasterSlider.sliderValue -= 0.1f;
                    break;
                case 1:
                    if (SFXSlider.sliderValue > 0f)
                        SFXSlider.sliderValue -= 0.1f;
                    break;
                case 2:
                    if (MusicSlider.sliderValue > 0f)
                        MusicSlider.sliderValue -= 0.1f;
                    break;
            }
        }
        if (button == OuyaSDK.KeyEnum.BUTTON_DPAD_RIGHT && buttonState == OuyaSDK.InputAction.KeyDown)
        {
            switch (m_audioItemIndex)
            {
                case 0:

                    // Raising is checked against the cached volumes kept by the slider change
                    // handlers below, not against the slider values.
                    if (m_masterSlider < 1f)
                        MasterSlider.sliderValue += 0.1f;
                    break;
                case 1:
                    if (m_sfxSlider < 1f)
                        SFXSlider.sliderValue += 0.1f;
                    break;
                case 2:
                    if (m_musicSlider < 1f)
                        MusicSlider.sliderValue += 0.1f;
                    break;
            }
        }
    }

    private void ClearAudioHovers()
    {
        // Clears the hover highlight from every slider thumb; each element must carry a UISlider.
        foreach (GameObject go in AudioTabInputElements)
        {
            UISlider slider = go.GetComponent<UISlider>();
            slider.thumb.SendMessage("OnHover", false);
        }
    }

    #endregion

    #region Keyboard Input Handling

    private void HandleInputTabInput(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState)
    {

    }

    #endregion

    /// <summary>
    /// Keeps the D-pad position in step with mouse hover by finding the hovered element by name;
    /// with duplicate names the last match wins, and un-hovering changes nothing.
    /// </summary>
    private void OnHoverVideoTabElement(GameObject go, bool isHover)
    {
        if (isHover)
        {
            int index = 0;
            foreach (GameObject element in VideoTabInputElements)
            {
                if (element.name == go.name)
                {
                    m_videoItemIndex = index;
                }
                index++;
            }
        }
    }
    /// <summary>
    /// Handles clicks on the elements of the video tab.
    /// </summary>
    /// <param name="go">a ui element.</param>
    private void OnClickVideoTabElement(GameObject go)
    {
        if (go.name.ToUpper().Contains("POPUP") && m_popup.isOpen)
        {//Hover over the first element regardless since it is the highlighted one when popup is expanded
            m_InputItemIndex = 0;
            m_popup.getChildren()[0].SendMessage("OnHover", true);
        }

        if (go.name.ToUpper().Contains("APPLY"))
        {
            int index = 0;
            foreach (GameObject element in VideoTabInputElements)
            {
                // Only the first four video elements count as quality checkboxes; a checked one at
                // index i is saved as i and selects quality level i + 2, so index 1 gives level 3.
                if (index < 4 && null != element.GetComponent<UICheckbox>() && element.GetComponent<UICheckbox>().isChecked)
                {
                    PlayerPrefs.SetInt("QualitySettings", index);
                    QualitySettings.SetQualityLevel(index + 2, true);

                }

                if (element.name.ToUpper().Contains("FULLSCREEN"))
                {
                    if (null != element.GetComponent<UICheckbox>() && element.GetComponent<UICheckbox>().isChecked)
                    {
                        PlayerPrefs.SetInt("Fullscreen", 1);
                    }
                    else
                    {
                        //if unchecked, delete the key instead of saving 0
                        PlayerPrefs.DeleteKey("Fullscreen");
                    }
                    // Prefs are written to disk after each full-screen update.
                    PlayerPrefs.Save();
                }
                if (element.name.ToUpper().Contains("POPUP"))
                {
                    // The chosen resolution is looked up by the popup's selection text and applied
                    // with the current full-screen flag; the UI root's manual height is then set
                    // to the new height.
                    CustomResolutionElement resolution = m_resolutions.Find(r => r.name == m_popup.selection);
                    SYRINIAScreen.SetResolution(resolution.width, resolution.height, SYRINIAScreen.HasFullScreen);
                    transform.root.GetComponentInChildren<UIRoot>().manualHeight = resolution.height;
                    transform.root.GetComponentInChildren<UIRoot>().automatic = true;
                    transform.root.GetComponentInChildren<UIRoot>().automatic = false;
                }
                index++;
            }

        }
    }

    private void OnPopupSelectionChange(GameObject go, bool isSelected)
    {
        // Mirrors the popup's current selection in the label under the selected object.
        go.GetComponentInChildren<UILabel>().text = m_popup.selection;
    }

    #region Tab Buttons

    /// <summary>
    /// Each show method calls hideAll first, which deactivates every panel and zeroes the item
    /// indices, and then sets m_panelIndex to its own tab.
    /// </summary>
    private void showVideo(GameObject go)
    {
        hideAll();
        VideoLabelPanel.gameObject.SetActiveRecursively(true);
        VideoControlsPanel.gameObject.SetActiveRecursively(true);
        m_panelState = PanelStates.VIDEO;
        m_panelIndex = 0;
        m_videoItemIndex = 0;
        m_InputItemIndex = 0;
        go.SendMessage("OnHover", true);
        // The first video element is highlighted to match m_videoItemIndex being 0.
        VideoTabInputElements[0].SendMessage("OnHover", true);
    }

    private void showAudio(GameObject go)
    {
        hideAll();
        AudioLabelPanel.gameObject.SetActiveRecursively(true);
        AudioContolsPanel.gameObject.SetActiveRecursively(true);
        m_panelState = PanelStates.AUDIO;
        m_panelIndex = 1;
        m_audioItemIndex = 0;
        go.SendMessage("OnHover", true);
        // On the audio tab the highlight goes on the slider thumb, not on the element itself.
        AudioTabInputElements[0].GetComponent<UISlider>().thumb.SendMessage("OnHover", true);
    }
    private void showInput(GameObject go)
    {
        hideAll();
        go.SendMessage("OnHover", true);
        InputPanel.gameObject.SetActiveRecursively(true);
        Desktop.gameObject.SetActiveRecursively(true);
        Controller.gameObject.SetActiveRecursively(false);
        Touch.gameObject.SetActiveRecursively(false);
        m_panelState = PanelStates.INPUT;
        m_panelIndex = 2;
        m_InputItemIndex = 0;
        // Exactly one of Touch, Controller and Desktop ends up active: Android or iOS shows Touch,
        // Ouya shows Controller, and anything else shows Desktop.
        if (MenuSystemHandler.Singleton.GetDeviceType() == "Android" || MenuSystemHandler.Singleton.GetDeviceType() == "iOS") 
        {
            Touch.gameObject.SetActiveRecursively(true);
            Controller.gameObject.SetActiveRecursively(false);
            Desktop.gameObject.SetActiveRecursively(false);
        }
        else if (MenuSystemHandler.Singleton.GetDeviceType() == "Ouya")
        {
            Touch.gameObject.SetActiveRecursively(false);
            Controller.gameObject.SetActiveRecursively(true);
            Desktop.gameObject.SetActiveRecursively(false);
        }
        else
        {
            Touch.gameObject.SetActiveRecursively(false);
            Controller.gameObject.SetActiveRecursively(false);
            Desktop.gameObject.SetActiveRecursively(true);
        }

    }

    #endregion

    private void hideAll()
    {
        foreach (GameObject go in TabButtons)
        {
            go.SendMessage("OnHover", false);
        }
        VideoLabelPanel.gameObject.SetActiveRecursively(false);
        VideoControlsPanel.gameObject.SetActiveRecursively(false);
        AudioLabelPanel.gameObject.SetActiveRecursively(false);
        AudioContolsPanel.gameObject.SetActiveRecursively(false);
        InputPanel.gameObject.SetActiveRecursively(false);
        // Zeroing the indices here keeps them in step with the first-element highlight set by each
        // show method.
        m_videoItemIndex = 0;
        m_audioItemIndex = 0;
        m_InputItemIndex = 0;
    }

    private void HoverOffAllVideo()
    {
        foreach (GameObject go in VideoTabInputElements)
        {
            go.SendMessage("OnHover", false);
        }
    }

    #region Controls Specific Options

    public UISlider MasterSlider;
    public UISlider MusicSlider;
    public UISlider SFXSlider;
    /// <summary>
    /// Cached volumes that start at 1; they cap the music and SFX values and are what
    /// ApplyVolumeSettings saves.
    /// </summary>
    private float m_sfxSlider = 1f;
    private float m_musicSlider = 1f;
    private float m_masterSlider = 1f;

    /// <summary>
    /// The SFX volume is capped at the master volume. It is cached, and the audio event is raised
    /// only when the value differs from the cached one or the slider must be pulled to the cap.
    /// </summary>
    public void OnSFXSliderChange(float value)
    {
        value = Mathf.Min(value,m_masterSlider);
        if (value != m_sfxSlider || value != SFXSlider.sliderValue)
        {
            m_sfxSlider = value;
            SFXSlider.sliderValue = value;
            AudioEvent.audioEvent(value, AudioEvent.EventType.SFX);
        }
    }
    public void OnMusicSliderChange(float value)
    {
        // Music follows the same cap as SFX: with master at 0.5, dragging music to 0.8 stores 0.5,
        // pulls the slider back to 0.5 and raises a MUSIC event.
        value = Mathf.Min(value, m_masterSlider);
        if (value != m_musicSlider || value != MusicSlider.sliderValue)
        {
            m_musicSlider = value;
            MusicSlider.sliderValue = value;
            AudioEvent.audioEvent(value, AudioEvent.EventType.MUSIC);
        }
    }
    public void OnMasterSliderChange(float value)
    {
        // Master is never capped. Lowering it drags any louder music or SFX down to it: going from
        // 1 to 0.3 with SFX at 0.7 sets SFX to 0.3. Raising master leaves both unchanged.
        m_masterSlider = value;
        AudioEvent.audioEvent(value, AudioEvent.EventType.MASTER);
        if (m_musicSlider > m_masterSlider)
        {
            OnMusicSliderChange(m_masterSlider);
        }
        if (m_sfxSlider > m_masterSlider)
        {
            OnSFXSliderChange(m_masterSlider);
        }
    }
    public void ApplyVolumeSettings()
    {
        // Only stores the cached values under three keys; unlike Apply on the video tab, it makes
        // no PlayerPrefs.Save call.
        PlayerPrefs.SetFloat("Audio_SFX", m_sfxSlider);
        PlayerPrefs.SetFloat("Audio_Music", m_musicSlider);
        PlayerPrefs.SetFloat("Audio_Master", m_masterSlider);
    }


    #endregion
}
