/*
 * Static publish/subscribe hub for volume changes: handlers register here, and audioEvent forwards
 * a volume and its channel (master, music or effects) to each registered handler.
 */
using UnityEngine;

	public class AudioEvent
	{
	    public delegate void AudioEventHandler(float volume,EventType eventType);
		
	    public enum EventType
		{
			MASTER = 0,
			MUSIC = 1,
			SFX = 2	
		}
	    private static event AudioEventHandler AudioEvents;
	    public static void audioEvent( float volume , EventType eventType ) 
	    {
	    
	        // When no handler is registered, the call does nothing.
	        if (AudioEvents != null)
	        {
	            AudioEvents(volume, eventType);
	        }
	    }
	    public static void addEventListener(AudioEventHandler handler)
	    {
	        AudioEvents += handler;
	    }
	    public static void removeEventListener(AudioEventHandler handler)
	    {
	        AudioEvents -= handler;
	    }
	}
