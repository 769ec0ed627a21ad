/*
 * Keeps this object alive across scene loads and, on wake, destroys any existing "OuyaGameObject"
 * and instantiates a fresh one from the prefab under that name.
 */
using UnityEngine;

public class Ouya : MonoBehaviour {

	public GameObject OuyaGameObjectPrefab;
	// Use this for initialization
	void Awake ()
	{
		DontDestroyOnLoad( transform.gameObject );
		
		GameObject ogo = GameObject.Find("OuyaGameObject");
		if( null == ogo )
		{
			ogo = Instantiate( OuyaGameObjectPrefab ) as GameObject;
			ogo.name = "OuyaGameObject";
		}
		else
		{
			Destroy(ogo.gameObject);
			ogo = Instantiate( OuyaGameObjectPrefab ) as GameObject;
			ogo.name = "OuyaGameObject";
		}
	}
}
