/*
 * Game-over panel. A click on its button, or player one pressing O in this panel's state, hides
 * all menus, destroys the panel's whole root hierarchy and starts loading level 1.
 */
using static OuyaSDK;
using UnityEngine;

public class GameOverPanel : BasePanel
{

    public GameObject Button;

    private void Awake()
    {
        UIEventListener.Get(Button).onClick = new UIEventListener.VoidDelegate(OnButtonClick);
    }

    /// <summary>
    /// Replaces the base OnEnable without calling it, so the legend-hiding checks are skipped.
    /// </summary>
    public override void OnEnable()
    {
        OuyaInputManager.OuyaButtonEvent.addButtonEventListener(HandleButtonEvents);
    }

    public override void HandleButtonEvents(OuyaPlayer player, KeyEnum button, InputAction buttonState)
    {
        if (player != OuyaPlayer.player1 || MenuSystemHandler.Singleton.State != MenuState)
            return;

        if (button == KeyEnum.BUTTON_O && buttonState == InputAction.KeyDown)
        {
            OnButtonClick(Button.gameObject);
        }
    }

    private void OnButtonClick(GameObject go)
    {
        MenuSystemEvent.menuEvent(MenuSystemEvent.MenuStates.NONE);
        Destroy(gameObject.transform.root.gameObject);
        LoadEvent.loadEvent(1, LoadEvent.LoadStates.START);
    }
}
