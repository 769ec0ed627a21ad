// Stand-in for NGUI's UIScrollBar (not NGUI): keeps scrollValue within 0..1.
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
    float mValue;

    public float scrollValue
    {
        get { return mValue; }
        set { mValue = value < 0f ? 0f : value > 1f ? 1f : value; }
    }
}
