/*
 * Data-only component holding a gravity layer, positive or negative, and an amount that defaults
 * to 1.
 */
using UnityEngine;

public class Gravity : MonoBehaviour {

    public enum GravityLayer
    {
        Positive,
        Negative
    };

    public GravityLayer Layer = GravityLayer.Positive;
    public float Amount = 1.0f;
}
