// Stand-in for PlayMaker's PlayMakerFSM (not PlayMaker): the state graph lived in the scene; this keeps the
// last event sent to it.
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    public string LastEvent;

    public void SendEvent(string eventName) { LastEvent = eventName; }
}
