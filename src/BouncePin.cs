/*
 * When MainBlob enters, recombines the player with the PlayerMatter on this trigger's parent.
 */
using UnityEngine;

public class BouncePin : MonoBehaviour {

   	void OnTriggerEnter(Collider other) {
		
		if (other.name == "MainBlob")
		{
			GameLogic.Singleton.playerEntity.Recombine(transform.parent.GetComponent<PlayerMatter>());
		}
	}
}
