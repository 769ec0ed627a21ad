// Stand-in for NGUI's UICamera (not NGUI): the host's pointer, sending NGUI's event messages as Unity messages.
using System.Collections.Generic;
using UnityEngine;

public static class UICamera
{
    static readonly List<GameObject> s_pressed = new List<GameObject>();

    static void Send(GameObject go, string message, object value)
    {
        go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
    }

    static bool Unpress(GameObject go) { return s_pressed.RemoveAll(g => ReferenceEquals(g, go)) > 0; }

    public static void Click(GameObject go)
    {
        Send(go, "OnHover", true);
        Send(go, "OnPress", true);
        Send(go, "OnSelect", true);
        Unpress(go);
        Send(go, "OnPress", false);
        Send(go, "OnClick", null);
    }

    public static void Hover(GameObject go, bool over) { Send(go, "OnHover", over); }

    public static void Drag(GameObject go, Vector2 delta)
    {
        if (!s_pressed.Exists(g => ReferenceEquals(g, go)))
        {
            s_pressed.Add(go);
            Send(go, "OnPress", true);
        }
        Send(go, "OnDrag", delta);
    }

    public static void Release(GameObject go)
    {
        Unpress(go);
        Send(go, "OnPress", false);
    }
}
