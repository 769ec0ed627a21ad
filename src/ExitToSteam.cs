/*
 * Opens a fixed community web page through Unity's Application.OpenURL when called.
 */
using UnityEngine;

public class ExitToSteam : MonoBehaviour {

	public void OpenURL(){
		Application.OpenURL("http://steamcommunity.com/sharedfiles/filedetails/?id=130964833");
	}
}
