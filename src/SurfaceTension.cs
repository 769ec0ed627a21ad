/*
 * Stores a surface layer kind and an Amount, with no behaviour of its own.
 */
using UnityEngine;

public class SurfaceTension : MonoBehaviour
{
    public enum SurfaceLayer{SpeedUp,SlowDown,Slippery,NonStick}
    public SurfaceLayer Layer = SurfaceLayer.Slippery;

    public float Amount = 1f;
}
