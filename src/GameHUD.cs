/*
 * Connects HUD controls to the running game and shows the level number. On start it points named
 * child joysticks and buttons at GameLogic.Singleton and subscribes to level events. A START event
 * then sets the label, for example "Level: 3" for level 3.
 */
using UnityEngine;

public class GameHUD : MonoBehaviour
{
	public UILabel LevelLabel;
	
    private void Start()
    {
		LevelEvent.addEventListener(HandleLevelEvent);
        ManualMapping("AimThumbStick");
        ManualMapping("MoveThumbStick");
        ManualMapping("Retract");
        ManualMapping("ShotToggle");
    }
    private void ManualMapping(string search)
    {
        var transform = TransformUtil.GetNameInChildren(base.transform, search);
        if (transform)
        {
            // The joystick wins: the button message target is set only when the child has no
            // UIJoystick.
            if (transform.GetComponent<UIJoystick>())
            {
                transform.GetComponent<UIJoystick>().GameLogicReciever = GameLogic.Singleton;
            }
            else
            {
                if (transform.GetComponent<UIButtonMessage>())
                {
                    transform.GetComponent<UIButtonMessage>().target = GameLogic.Singleton.gameObject;
                }
            }

        }
    }
	
	private void HandleLevelEvent(string LevelName, int LevelNumber, LevelEvent.LevelState State)
	{
		if(LevelEvent.LevelState.START == State)
		{
			if(LevelLabel)
			{
				LevelLabel.text = string.Format("Level: {0}", LevelNumber);
			}
		}
	}

    private void OpenMenu()
    {
        MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.PAUSE);
    }

	/// <summary>
	/// LevelEvent is static, so the handler must be removed or the event keeps a reference to this
	/// destroyed HUD.
	/// </summary>
	private void OnDestroy()
	{
		LevelEvent.removeEventListener(HandleLevelEvent);
	}
}
