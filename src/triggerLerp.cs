/*
 * When an object named MainBlob enters, enables the triggerCameraSwitchLerp on the object named
 * Main Camera, which starts its transition.
 */
using UnityEngine;

public class triggerLerp : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.name == "MainBlob")
        {
            GameObject camera = GameObject.Find("Main Camera");
            triggerCameraSwitchLerp cameraScript = camera.GetComponent<triggerCameraSwitchLerp>();
            cameraScript.enabled = true;
        }
    }
}
