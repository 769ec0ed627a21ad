/*
 * Store panel that routes both a buy-button click and the controller O button to the same
 * OnButtonClick handler, after passing each button event to BasePanel's handling.
 */
using UnityEngine;

public class StorePanel : BasePanel {

    public GameObject BuyButton;


    void Awake()
    {
        UIEventListener.Get(BuyButton).onClick = OnButtonClick;
    }
    
    public override void HandleButtonEvents(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState)
    {
        base.HandleButtonEvents(player, button, buttonState);

        if (button == OuyaSDK.KeyEnum.BUTTON_O && buttonState == OuyaSDK.InputAction.KeyDown)
        {
            OnButtonClick(BuyButton.gameObject);
        }
    }
        		
	
	private void OnButtonClick(GameObject go)
	{
	}

}
