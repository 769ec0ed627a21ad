/*
 * When the player's main blob collides with this object, splits off whatever size the blob has
 * above the player's minimum, toward grateTarget, and then launches the blob upward by MaxSpeed.
 * In the editor it draws a green line to the target and the split direction as a 60-unit red line.
 */
using UnityEngine;

public class SeparateMatter : MonoBehaviour {

    public Transform grateTarget;

    void OnCollisionEnter(Collision other)
    {
        if(other.transform.name.Equals("MainBlob"))
        {
            PlayerEntity player = GameLogic.Singleton.playerEntity;
            // Zero or less means nothing can split off, but the upward launch below still happens.
            float sizeAvail = player.MainBlob.GetSize() - player.GetMinSize();
            if(sizeAvail > 0)
            {
                Vector3 grate = (this.grateTarget.position - this.transform.position).normalized;
                player.MitosisInDirection(sizeAvail, this.transform.position, grate);
            }
            other.rigidbody.AddForce(0, player.MaxSpeed, 0, ForceMode.VelocityChange);
            GameLogic.Singleton.CapVelocity(other.rigidbody);
        }
    }

    void OnDrawGizmos()
    {
        if(grateTarget)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(this.transform.position, this.grateTarget.position);

            Vector3 grate = (this.grateTarget.position - this.transform.position).normalized;
            
            Gizmos.color = Color.red;
            Gizmos.DrawLine(this.transform.position, this.transform.position + (grate * 60f));

            Gizmos.color = Color.white;
        }
    }

}
