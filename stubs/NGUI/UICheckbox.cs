// Stand-in for NGUI's UICheckbox (not NGUI): a click toggles isChecked and reports it as OnSelect to its object.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
    public bool isChecked;

    void OnClick()
    {
        isChecked = !isChecked;
        gameObject.SendMessage("OnSelect", isChecked, SendMessageOptions.DontRequireReceiver);
    }
}
