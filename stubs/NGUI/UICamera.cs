// Stand-in for NGUI's UICamera (not NGUI): the host's pointer, sending NGUI's event messages as Unity messages.
using System.Collections.Generic;
using UnityEngine;

public static class UICamera
{
    // Held by reference: Unity's == makes destroyed objects equal to one another.
    static readonly HashSet<GameObject> s_pressed = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

    static void Send(GameObject go, string message, object value)
    {
        go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
    }

    public static void Click(GameObject go)
    {
        Send(go, "OnHover", true);
        Send(go, "OnPress", true);
        Send(go, "OnSelect", true);
        s_pressed.Remove(go);
        Send(go, "OnPress", false);
        Send(go, "OnClick", null);
    }

    public static void Hover(GameObject go, bool over) { Send(go, "OnHover", over); }

    public static void Drag(GameObject go, Vector2 delta)
    {
        if (s_pressed.Add(go)) Send(go, "OnPress", true);
        Send(go, "OnDrag", delta);
    }

    public static void Release(GameObject go)
    {
        s_pressed.Remove(go);
        Send(go, "OnPress", false);
    }
}
