/*
 * Static publish/subscribe hub for menu screen changes: menuEvent passes the requested MenuStates
 * value to every handler added through addEventListener and not yet removed.
 */
using UnityEngine;

public class MenuSystemEvent
{
    public delegate void MenuEventHandler(MenuStates MainMenuState);

    public enum MenuStates
    {
        NONE = 0,
        MAIN = 1, 
        LEVELSELECT = 2, 
        OPTIONS = 3,
        AWARDS = 4,
        STORE = 5,
        COMPLETE = 6,
        JOYSTICK = 7,
        PAUSE = 8,
        ENDGAME = 9, 
        BETA = 10
    }

    private static event MenuEventHandler MenuEvents;
    public static void menuEvent(MenuStates MainMenuState) 
    {
        // A null event means there are no listeners; the call then returns without doing anything.
        if (MenuEvents != null)
        {
            MenuEvents(MainMenuState);
        }
    }
    public static void addEventListener(MenuEventHandler handler)
    {
        MenuEvents += handler;
    }
    public static void removeEventListener(MenuEventHandler handler)
    {
        MenuEvents -= handler;
    }
}
