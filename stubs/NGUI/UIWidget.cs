// Stand-in for NGUI's UIWidget (not NGUI): base of the drawn widgets; nothing is drawn, values are kept.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Material material;
}
