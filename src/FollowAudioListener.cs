/*
 * Keeps a persistent music player beside the scene's AudioListener and changes tracks by chapter.
 * A level START event at level 5 or above sets a fade-out deadline; FixedUpdate advances the fade,
 * and when it expires the next clip of the current chapter starts and fades in. Fade deadlines are
 * wall-clock DateTimes, MinValue meaning inactive. Volume events rescale music between 0 and
 * MaxVolume.
 */
using UnityEngine;
using System.Collections.Generic;

// serializable lists doesnt show in the inspector
[System.Serializable]
public class ChapterAudio
{
	/// <summary>
	/// Matched against the chapter computed from the level number as (level / 10) + 1.
	/// </summary>
	public int			chapter;
	public AudioClip	clip;	
}

public class FollowAudioListener : MonoBehaviour {
	
    public	AudioSource 	MusicAudioSource;
	[SerializeField]
    public	List<ChapterAudio>	PlayList;
	public Vector3				DistanceMarker;
	private float 	m_prevVolume;
	private AudioListener m_listener;
	private int	m_currentLevel;
	private int m_currentChapter;
	public float MaxVolume = 0.05f;
	public int TimeFadeOut = 1000;
	public int TimeFadeIn  = 1000;
	
	/// <summary>
	/// While a fade-out deadline is set, the fade-in branch is not reached.
	/// </summary>
	private System.DateTime m_timerFadeOut = System.DateTime.MinValue;
	private System.DateTime m_timerFadeIn  = System.DateTime.MinValue;
	private void UpdateAudioFade()
	{
		if(m_timerFadeOut != System.DateTime.MinValue)
		{
			if(m_timerFadeOut < System.DateTime.Now)
			{
				m_timerFadeOut = System.DateTime.MinValue;
				MusicAudioSource.Stop();
				MusicAudioSource.clip = GetNextTrack();
				MusicAudioSource.Play();
				m_timerFadeIn = System.DateTime.Now + System.TimeSpan.FromMilliseconds(TimeFadeIn);
			}
			else
			{
				float timerMilliseconds = (float)(m_timerFadeOut - System.DateTime.Now).TotalMilliseconds;
				// Rises from 0 to 1 as time runs out; e.g. TimeFadeOut 1000 with 250 ms left gives
				// 0.75, so volume is 25% of MaxVolume.
				float vol = Mathf.InverseLerp(TimeFadeOut,0.0f,timerMilliseconds);
				MusicAudioSource.volume = Mathf.Lerp(MaxVolume,0.0f,vol);
			}
		}
		else if(m_timerFadeIn != System.DateTime.MinValue)
		{
			if(m_timerFadeIn < System.DateTime.Now)
			{
				m_timerFadeIn  = System.DateTime.MinValue;
				
			}
			else
			{
				float timerMilliseconds = (float)(m_timerFadeIn - System.DateTime.Now).TotalMilliseconds;
				// Same scheme rising: 250 ms left of a 1000 ms fade-in gives 75% of MaxVolume.
				float vol = Mathf.InverseLerp(TimeFadeIn,0.0f,timerMilliseconds);
				MusicAudioSource.volume = Mathf.Lerp(0.0f,MaxVolume,vol);
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		
		AudioEvent.addEventListener(new AudioEvent.AudioEventHandler(HandleAudioEvent));
		DontDestroyOnLoad(transform.gameObject);
		
		// There may be no listener yet; FixedUpdate keeps searching until one is found.
		m_listener = (AudioListener)FindObjectOfType(typeof(AudioListener));
		if(null != m_listener)
		{
        	transform.position = m_listener.gameObject.transform.position;
		}
		LevelEvent.addEventListener(new LevelEvent.LevelEventHandler(HandleStartLevel));
		}
	
	void FixedUpdate () {
		
        if (null == m_listener)
        {
        	m_listener = (AudioListener)FindObjectOfType(typeof(AudioListener));
        }

        if (null != m_listener)
        {
        	float dist = Vector3.Distance(transform.position, m_listener.gameObject.transform.position);
        	// Any nonzero distance snaps it to the listener plus DistanceMarker, so with a nonzero
        	// marker it is repositioned every step.
        	if (dist != 0)
        	{
            	transform.position = m_listener.gameObject.transform.position + DistanceMarker;
        	}
   		}
		UpdateAudioFade();
	}
	
	public List<ChapterAudio> GetPlaylistByChapter(int chapter)
	{
		return(PlayList.FindAll(delegate(ChapterAudio ca) { return ca.chapter == chapter; } ));
	}
	public int GetPlaylistIndexByClip(AudioClip clip)
	{
		ChapterAudio match = PlayList.Find(delegate(ChapterAudio ca) { return ca.clip == clip; } );
		// Index within the whole PlayList, not within a chapter list; -1 when no entry holds the
		// clip.
		return(PlayList.IndexOf(match));
	}	
    public int GetPlayListCount(int chapter)
    {
		List<ChapterAudio> chapterList = GetPlaylistByChapter(chapter);
        return(chapterList.Count);
    }
    public void SetAudioSource(AudioSource src)
    {     
        MusicAudioSource = src;       
    }
    /// <summary>
    /// Eases volume a step towards zero, or towards MaxVolume once it is exactly zero.
    /// </summary>
    void fadeAudio()
    {
    	if(MusicAudioSource.volume != 0)
		{
			MusicAudioSource.volume = Mathf.Lerp(MusicAudioSource.volume, 0.0f, Time.fixedDeltaTime);
		}
		else
		{
			MusicAudioSource.volume = Mathf.Lerp(MusicAudioSource.volume, MaxVolume, Time.fixedDeltaTime);			
		}
    }	
    private void HandleAudioEvent(float volume, AudioEvent.EventType eventType )
    {
        switch(eventType)
        {
            case AudioEvent.EventType.MASTER:
            	// MASTER and MUSIC both rescale music the same way; a running fade overwrites this
            	// on its next step.
            	MusicAudioSource.volume = Mathf.Lerp(0.0f,MaxVolume,volume);
                break;
            case AudioEvent.EventType.MUSIC:
            	MusicAudioSource.volume = Mathf.Lerp(0.0f,MaxVolume,volume);
                break;
            default:
                break;
        }
    }
    private void CheckMusicTrack()
    {
    }
  	private void HandleStartLevel(string LevelName, int LevelNumber, LevelEvent.LevelState State)
    {
        if( State == LevelEvent.LevelState.START )
        {
			m_currentLevel = LevelNumber;
			// e.g. level 5 gives chapter 1, level 19 chapter 2, level 20 chapter 3.
			m_currentChapter = (m_currentLevel/10)+1;
			if(m_currentLevel < 5)
			{
				// don't change track just yet until you get to 5
				return;
			}
			
			// This deadline is what later calls GetNextTrack when it expires in UpdateAudioFade.
			m_timerFadeOut = System.DateTime.Now + System.TimeSpan.FromMilliseconds(TimeFadeOut);
        }
    }
    private AudioClip GetNextTrack()
    {
    	Debug.Log(m_currentChapter);
    	List<ChapterAudio> playlist = GetPlaylistByChapter(m_currentChapter);
    	// An unknown or null clip gives index -1, so playback wraps to the first chapter track; an
    	// empty chapter list keeps the current clip.
    	if (playlist.Count == 0) return MusicAudioSource.clip;
    	// The next entry after the current clip wraps around; e.g. with 3 tracks and the third
    	// playing, (2 + 1) % 3 gives 0, the first track.
    	int index = (playlist.FindIndex(delegate(ChapterAudio ca) { return ca.clip == MusicAudioSource.clip; } ) + 1 ) % GetPlayListCount(m_currentChapter);
  		return(playlist[index].clip);
    }
    private void OnDestroy()
    {
        AudioEvent.removeEventListener(new AudioEvent.AudioEventHandler(HandleAudioEvent));
        LevelEvent.removeEventListener(new LevelEvent.LevelEventHandler(HandleStartLevel));
    }
}
