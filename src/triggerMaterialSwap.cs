/*
 * When an object named MainBlob enters, gives objectTransform's renderer NewMaterial; each later
 * entry repeats the assignment.
 */
using UnityEngine;

public class triggerMaterialSwap : MonoBehaviour
{
    public Transform objectTransform;
    public Material NewMaterial;
    
    void OnTriggerEnter(Collider other)
    {
        if (other.name == "MainBlob")
        {
            materialSwap();
        }
    }

    void materialSwap ()
    {
        objectTransform.renderer.material = NewMaterial;
    }
}
