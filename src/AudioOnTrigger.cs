/*
 * Plays the assigned clip through the player's core audio source when MainBlob enters, optionally
 * only once. A checkpoint respawn re-arms a play-once trigger, unless its root name contains
 * CHECKPOINT.
 */
using UnityEngine;

public class AudioOnTrigger : MonoBehaviour {

	public AudioSource AudioSrc;
	public bool PlayOnce = false;
	private bool m_hasplayed = false;
	void Start() {
		LevelEvent.addEventListener(new LevelEvent.LevelEventHandler(HandleLevelEvent));
	}
	void OnDestroy()
	{
		LevelEvent.removeEventListener(new LevelEvent.LevelEventHandler(HandleLevelEvent));
	}
	void HandleLevelEvent(string LevelName, int LevelNumber, LevelEvent.LevelState State)
    {
        if( State == LevelEvent.LevelState.CHECKPOINT_RESPAWN )
        {
            if (null != this && !transform.root.name.ToUpper().Contains("CHECKPOINT"))
            {
                m_hasplayed = false;
            }
        }
    }
	void OnTriggerEnter(Collider other) {
		
		if (other.name == "MainBlob" && m_hasplayed == false)
		{
			AudioClip audioClip = AudioSrc.clip;
	        // The shared source takes this trigger's volume before the one-shot, so the clip plays
	        // at this trigger's level.
	        GameLogic.Singleton.playerEntity.CoreAudioSource.volume = AudioSrc.volume;
	        GameLogic.Singleton.playerEntity.CoreAudioSource.PlayOneShot(audioClip);
	        if(PlayOnce)
	        {
	        	m_hasplayed = true;
	        }
		}
	}
}
