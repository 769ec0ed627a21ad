// Stand-in for NGUI's UISlider (not NGUI): sliderValue in 0..1, dragged across its width; the slider holds a new
// value, then sends it to eventReceiver's functionName.
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public Transform thumb;
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";
    public Vector2 fullSize = new Vector2(200f, 20f);

    float mValue = 1f;

    public float sliderValue
    {
        get { return mValue; }
        set
        {
            float v = value < 0f ? 0f : value > 1f ? 1f : value;
            if (v == mValue) return;
            mValue = v;
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                eventReceiver.SendMessage(functionName, v, SendMessageOptions.DontRequireReceiver);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (fullSize.x > 0f) sliderValue += delta.x / fullSize.x;
    }
}
