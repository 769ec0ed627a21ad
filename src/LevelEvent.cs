/// <summary>
/// Static broadcast hub for level events. Every handler added with addEventListener receives each
/// levelEvent call with name, number and state. When no handler is registered, raising an event
/// does nothing.
/// </summary>
public class LevelEvent
{
	public delegate void LevelEventHandler(string LevelName, int LevelNumber, LevelState State);
	
	private static event LevelEventHandler LevelEvents;
	
	public enum LevelState
	{
		START,
		CHECKPOINT_RESPAWN,
		CHECKPOINT_PASS,
		DEATH,
		SHOOT,
		COLLECTABLE,
		COMPLETE,
		END
	}
	
	public static void levelEvent(string LevelName, int LevelNumber, LevelState State)
	{
		if(null != LevelEvents)
			LevelEvents(LevelName, LevelNumber, State);
	}
	
	public static void addEventListener(LevelEventHandler handler)
	{
		LevelEvents += handler;
	}
	
	public static void removeEventListener(LevelEventHandler handler)
	{
		LevelEvents -= handler;
	}
}
