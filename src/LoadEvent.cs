/*
 * Static publish/subscribe hub for level loading: handlers added through addEventListener receive
 * each level number and load stage passed to loadEvent.
 */
using UnityEngine;

public class LoadEvent
{
    public delegate void LoadEventHandler(int Level, LoadStates State);

    public enum LoadStates
    {
		NONE = 0,
		START = 1,
        COMPLETE = 2
    }
    private static event LoadEventHandler LoadEvents;
    public static void loadEvent( int Level , LoadStates State ) 
    {
        // When no handler is registered, raising the event does nothing.
        if (LoadEvents != null)
        {
            LoadEvents(Level, State);
        }
    }
    public static void addEventListener(LoadEventHandler handler)
    {
        LoadEvents += handler;
    }
    public static void removeEventListener(LoadEventHandler handler)
    {
        LoadEvents -= handler;
    }
}
