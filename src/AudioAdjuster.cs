/*
 * Scales one AudioSource by the saved or broadcast SFX setting, and applies MASTER events to the
 * global AudioListener volume.
 */
using UnityEngine;

public class AudioAdjuster : MonoBehaviour {
	private AudioSource m_source;
	public float MaxVolume = 0.1f;
	// Use this for initialization
	void Start () {
		
		m_source = GetComponent<AudioSource>();
		// The Inspector value is replaced by the source's starting volume, which becomes the
		// ceiling; e.g. a starting volume of 0.4 and a setting of 0.5 give 0.2.
		MaxVolume = m_source.volume;
		AudioEvent.addEventListener(new AudioEvent.AudioEventHandler(HandleAudioEvent));
		
		if(PlayerPrefs.HasKey("Audio_SFX"))
		{
			m_source.volume = Mathf.Lerp(0.0f,MaxVolume,PlayerPrefs.GetFloat("Audio_SFX"));
		}
	}

	
	private void HandleAudioEvent(float volume, AudioEvent.EventType eventType )
	{
		switch(eventType)
		{
			case AudioEvent.EventType.MASTER:
				AudioListener.volume = volume;
				break;
			case AudioEvent.EventType.SFX:
				// SFX scales this source; volume is a 0..1 fraction of MaxVolume.
				m_source.volume = Mathf.Lerp(0.0f,MaxVolume,volume);
				break;
			// MUSIC events leave this source unchanged.
			case AudioEvent.EventType.MUSIC:
			default:
				break;
		}
	}
	
	private void OnDestroy()
	{
		AudioEvent.removeEventListener(new AudioEvent.AudioEventHandler(HandleAudioEvent));
	}
}
