// Stand-in for the OUYA SDK's OuyaGameObject (not the SDK): the connected devices, the purchasable ids and a
// dead-zone helper.
using System.Collections.Generic;
using UnityEngine;

public class OuyaGameObject : MonoBehaviour
{
    public class Device
    {
        public int id;
        public string name;
        public OuyaSDK.OuyaPlayer player;
        public int playerNum;
    }

    public static OuyaGameObject Singleton;
    public static List<Device> devices = new List<Device>();

    public List<string> Purchasables = new List<string>();
    public float DeadZone = 0.25f;

    // Lives across scene loads, as Ouya's Awake expects to find it again.
    void Awake() { Singleton = this; DontDestroyOnLoad(gameObject); }

    // Reads 0 inside the dead zone; beyond it the magnitude is rescaled to 0..1, keeping the sign.
    public float InterpolateDeadZone(float value)
    {
        float a = value < 0f ? -value : value;
        if (a < DeadZone || DeadZone >= 1f) return 0f;
        float r = (a - DeadZone) / (1f - DeadZone);
        if (r > 1f) r = 1f;
        return value < 0f ? -r : r;
    }
}
