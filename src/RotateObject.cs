/*
 * Spins Target about its up axis at speed degrees per second, stepping every 0.02 s through
 * InvokeRepeating rather than in Update.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {

    public Transform Target;
    public float speed;

	// Use this for initialization
	void Start ()
    {
        InvokeRepeating("Rotate", 0.02f, 0.02f);
	}

    void Rotate()
    {
        if(Target)
        {
            Target.Rotate(Vector3.up * 0.02f * speed);
        }
    }

    void Update ()
    {
    }
}
