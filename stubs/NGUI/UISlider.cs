// Stand-in for NGUI's UISlider (not NGUI): sliderValue in 0..1, dragged across its width; a new value is sent
// to eventReceiver's functionName before the slider holds it, so the receiver sees the old one in sliderValue.
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public Transform thumb;
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";
    public Vector2 fullSize = new Vector2(200f, 20f);

    float mValue = 1f;
    bool mTelling, mSetWhileTelling;

    public float sliderValue
    {
        get { return mValue; }
        set
        {
            float v = value < 0f ? 0f : value > 1f ? 1f : value;
            // A receiver that sets the value while being told holds it there.
            if (mTelling) { mValue = v; mSetWhileTelling = true; return; }
            if (v == mValue) return;
            mTelling = true;
            mSetWhileTelling = false;
            try
            {
                if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                    eventReceiver.SendMessage(functionName, v, SendMessageOptions.DontRequireReceiver);
            }
            finally { mTelling = false; }
            if (!mSetWhileTelling) mValue = v;
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (fullSize.x > 0f) sliderValue += delta.x / fullSize.x;
    }
}
