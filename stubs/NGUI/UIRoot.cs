// Stand-in for NGUI's UIRoot (not NGUI): keeps the UI's height settings.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public bool automatic = true;
    public int manualHeight = 720;
}
