// Stand-in for NGUI's UIGrid (not NGUI): lays out children in NGUI; nothing is laid out here.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
}
