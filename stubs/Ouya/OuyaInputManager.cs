// Stand-in for the OUYA SDK's OuyaInputManager (not the SDK): button events to listeners, key states, and the
// axis values the host (the controller) sets.
using System;
using System.Collections.Generic;
using static OuyaSDK;

public static class OuyaInputManager
{
    public delegate void ButtonEventHandler(OuyaPlayer player, KeyEnum button, InputAction buttonState);

    static readonly HashSet<(OuyaPlayer, KeyEnum)> s_down = new HashSet<(OuyaPlayer, KeyEnum)>();
    static readonly Dictionary<(OuyaPlayer, string), float> s_axes = new Dictionary<(OuyaPlayer, string), float>();

    public static class OuyaButtonEvent
    {
        internal static readonly List<ButtonEventHandler> s_listeners = new List<ButtonEventHandler>();

        public static void addButtonEventListener(ButtonEventHandler h) { if (!s_listeners.Contains(h)) s_listeners.Add(h); }
        public static void removeButtonEventListener(ButtonEventHandler h) { s_listeners.Remove(h); }

        // A press sets its button down; a release is delivered only for a button that is down. The event goes
        // to the listeners registered when it was sent, less any removed while it is being delivered.
        public static void buttonPressEvent(OuyaPlayer player, KeyEnum button, InputAction buttonState)
        {
            if (buttonState == InputAction.KeyDown) s_down.Add((player, button));
            else if (!s_down.Remove((player, button))) return;
            foreach (ButtonEventHandler h in s_listeners.ToArray())
                if (s_listeners.Contains(h)) h(player, button, buttonState);
        }
    }

    public static void initKeyStates() { s_down.Clear(); }

    // Names without the BUTTON_ prefix: "LB", "RB", "O", "DPAD_UP"...
    public static bool GetButtonDown(string name, OuyaPlayer player)
    {
        KeyEnum key;
        return Enum.TryParse("BUTTON_" + name, out key) && s_down.Contains((player, key));
    }

    public static float GetAxis(string name, OuyaPlayer player)
    {
        float v;
        return s_axes.TryGetValue((player, name), out v) ? v : 0f;
    }

    // Host: the controller's axes ("LX", "LY", "RX", "RY", "LT", "RT", "DPU"...).
    public static void SetAxis(string axis, OuyaPlayer player, float value) { s_axes[(player, axis)] = value; }

    internal static void Reset()
    {
        OuyaButtonEvent.s_listeners.Clear();
        s_down.Clear();
        s_axes.Clear();
    }
}
