/*
 * Moves and rotates its object from startMarker to endMarker at speed units per second, timed from
 * the moment the component starts. triggerLerp enables it when the main blob enters a trigger.
 */
using UnityEngine;

public class triggerCameraSwitchLerp : MonoBehaviour
{
    public Transform startMarker;
    public Transform endMarker;
    private float startTime;
    private float journeyLength;
    public Transform target;

    public float speed = 1.0F;
    public float smooth = 5f;

    void Start()
    {
        startTime = Time.time;
        journeyLength = Vector3.Distance(startMarker.position, endMarker.position);
    }
    
    void Update()
    {
        // fracJourney reaches 1 after journeyLength / speed seconds, for example 10 s for a length
        // of 10 at speed 1; Lerp clamps it, so the object then rests on endMarker. Each frame also
        // detaches startMarker and parents target under endMarker.
        float distCovered = (Time.time - startTime) * speed;
        float fracJourney = distCovered / journeyLength;
        
        transform.position = Vector3.Lerp(startMarker.position, endMarker.position, fracJourney);
        transform.rotation = Quaternion.Lerp(startMarker.rotation, endMarker.rotation, fracJourney);

        startMarker.transform.parent = null;
        target.transform.parent = endMarker;
    }

}
