/*
 * Panel that passes each controller button event unchanged to BasePanel's handling.
 */
using UnityEngine;

public class StoreDisabledPanel : BasePanel {

    public override void HandleButtonEvents(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState)
    {
        base.HandleButtonEvents(player, button, buttonState);
    }
}
