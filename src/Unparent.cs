/*
 * A trigger volume that detaches the main blob, or any object whose direct parent is named
 * MainBlob, from its platform parent while it is inside. On exit the blob is reparented to its
 * remembered PlatformUnit or to the player entity's parent, depending on UnParentToPlatform.
 */
using UnityEngine;

public class Unparent : MonoBehaviour
{
    public bool UnParentToPlatform;
    private void OnTriggerEnter(Collider other)
    {
        // Entry runs the stay logic so the detach happens on the first frame of contact.
        OnTriggerStay(other);
    }
    private void OnTriggerStay(Collider other)
    {
        if(other.name == "MainBlob" || (other.transform.parent != null && other.transform.parent.name == "MainBlob"))
        {
            GameLogic.Singleton.playerEntity.MainBlob.transform.parent = GameLogic.Singleton.playerEntity.transform.parent;
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if(other.name == "MainBlob" || (other.transform.parent != null && other.transform.parent.name == "MainBlob"))
        {
            if(UnParentToPlatform){
                GameLogic.Singleton.playerEntity.MainBlob.transform.parent = GameLogic.Singleton.playerEntity.MainBlob.PlatformUnit;
            }
            else{
                GameLogic.Singleton.playerEntity.MainBlob.transform.parent = GameLogic.Singleton.playerEntity.transform.parent;
            }
        }
    }
}
