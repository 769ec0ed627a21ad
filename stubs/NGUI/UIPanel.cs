// Stand-in for NGUI's UIPanel (not NGUI): the widgets' container; the scripts only switch its object.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
}
