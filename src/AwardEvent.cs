/*
 * Static broadcast point for award ids: handlers register and unregister, awardEvent calls them
 * all at once, and awardEventWait does so after a delay when run as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AwardEvent : MonoBehaviour {

    public delegate void AwardEventHandler(int id);
    /// <summary>
    /// Static, so handlers stay subscribed across instances and scene loads until removed.
    /// </summary>
    private static event AwardEventHandler AwardEvents;
    public static void awardEvent(int id)
    {
        if (AwardEvents != null)
        {
            AwardEvents(id);
        }

    }
    /// <summary>
    /// Must be run with StartCoroutine; listeners are checked after the wait, so handlers added in
    /// the meantime are called too.
    /// </summary>
    public static IEnumerator awardEventWait(int id, float seconds)
    {

        yield return new WaitForSeconds(seconds);
        if (AwardEvents != null)
        {
            AwardEvents(id);
        }
    }
    public static void addEventListener(AwardEventHandler handler)
    {
        AwardEvents += handler;
    }
    public static void removeEventListener(AwardEventHandler handler)
    {
        AwardEvents -= handler;

    }
}
