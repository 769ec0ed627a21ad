/*
 * Shows award popups one at a time. Award definitions are loaded from an encrypted JSON text
 * asset; ids arriving through AwardEvent are queued once each unless PlayerPrefs already holds
 * their key. LateUpdate starts the next award whenever m_isProcessing is clear; the popup animates
 * in, HideAward waits, animates it out, removes the award from the queue and clears the flag. The
 * object persists across scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AwardHandler : MonoBehaviour {
		
	public TextAsset AwardTextFile;
	
	public GameObject 	AwardGameObject;
    public UILabel		AwardHeader;
    public UILabel		AwardText;
    public UISprite		AwardImage;
    public Animation	Anim;
    public AnimationClip AnimateIn;
    public AnimationClip AnimateOut;
    public float WaitBeforeHide = 3.5f;
    [System.Serializable]
	public class Award
	{
		public int 		Id;
		public string	Header;
		public string	Text;
		public string	Icon;
	}
	
    [System.Serializable]
	public class Awards
	{
		public Award[] AwardElements;
	}
    /// <summary>
    /// Filled by LoadAwardData in Start; FindAwardById depends on it.
    /// </summary>
    private Awards m_awards;
    /// <summary>
    /// True from when an award is shown until HideAward finishes, which blocks the next award.
    /// </summary>
    private bool m_isProcessing = false;
    private Award m_shown;
    /// <summary>
    /// Pending awards; the last entry is shown first and stays in the list until HideAward removes
    /// it.
    /// </summary>
    private List<Award> m_AwardQueue = new List<Award>();
    
	void Start () {
		
		DontDestroyOnLoad(this.gameObject);
		LoadAwardData();
        AwardGameObject.SetActiveRecursively(false);
		AwardEvent.addEventListener(new AwardEvent.AwardEventHandler(HandleAwardEvent));
		
	}
	void LateUpdate()
	{
		if(m_AwardQueue.Count > 0)
		{
			ProcessNextAward();
		}
		else if(AwardGameObject.active == true)
		{
			// With the queue empty, the popup is hidden once the out animation has stopped.
			if(Anim.isPlaying == false)
			{
				AwardGameObject.SetActiveRecursively(false);
			}
		}
	}
	
	void ProcessNextAward()
	{
        if (m_isProcessing == false)
        {
            m_isProcessing = true;
            AwardGameObject.SetActiveRecursively(true);
            // Takes the newest queued award; e.g. a queue holding ids 3 then 7 shows 7 first.
            int id = (m_shown = m_AwardQueue[m_AwardQueue.Count - 1]).Id;
            Award currentAward = FindAwardById(id);
            string key = string.Format("Awards_{0}_Key", id.ToString());

            if (null != currentAward)
            {
                AwardHeader.text = currentAward.Header;
                AwardText.text = currentAward.Text;
                AwardImage.spriteName = currentAward.Icon;
                AwardImage.MakePixelPerfect();
            }
			
            // Saved as earned when shown, so HandleAwardEvent ignores this id from then on.
            PlayerPrefs.SetInt(key, 1);
            Anim.clip = AnimateIn;
            Anim.Play();
            StartCoroutine("HideAward");
			PlayerPrefs.Save();
        }
	}
	
	
	void HandleAwardEvent(int id)
    {
        string key = string.Format("Awards_{0}_Key", id.ToString());
        // only allow you to get this one award, you should only get it once. 
        if (!PlayerPrefs.HasKey(key))
        {

            Award currentAward = FindAwardById(id);
            // Only ids present in the loaded data are queued, each at most once while pending.
            if (null != currentAward && !m_AwardQueue.Contains(currentAward)) m_AwardQueue.Add(currentAward);
        }
    }
    void OnDestroy()
    {
        AwardEvent.removeEventListener(new AwardEvent.AwardEventHandler(HandleAwardEvent));
    }
    IEnumerator HideAward()
    {
        yield return new WaitForSeconds(WaitBeforeHide);

        int id = m_shown.Id;
        Award currentAward = FindAwardById(id);
        string key = string.Format("Awards_{0}_Key", id.ToString());
        if (null != currentAward)
        {
            AwardHeader.text = currentAward.Header;
            AwardText.text = currentAward.Text;
            AwardImage.spriteName = currentAward.Icon;
            AwardImage.MakePixelPerfect();

        }

        Anim.clip = AnimateOut;
        Anim.Play();
        // Removing the shown award before clearing the flag lets LateUpdate start the next one on
        // the following frame.
        m_AwardQueue.Remove(m_shown);
        m_isProcessing = false;
        
    }
    void LoadAwardData()
    {
		// The asset bytes are decrypted, then read as ASCII text before JSON mapping onto Awards.
		byte[] decrypt = CompressionManager.Decrypt(AwardTextFile.bytes);
		string data = System.Text.ASCIIEncoding.ASCII.GetString(decrypt);
		m_awards = LitJson.JsonMapper.ToObject<Awards>(data);
    }
    Award FindAwardById(int id)
    {
        for (int i = 0; i < m_awards.AwardElements.Length; i++)
        {
			if(m_awards.AwardElements[i].Id == id)
			{
				return(m_awards.AwardElements[i]);
			}
        }
        // Null for unknown ids; callers then leave the labels unchanged.
        return null;
    }
}
