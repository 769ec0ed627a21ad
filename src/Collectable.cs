/*
 * When enabled, hides itself if its linked checkpoint has been reached and PlayerPrefs holds the
 * collectable key for the current scene. Objects whose name contains TRIGGER are never hidden.
 */
using UnityEngine;

public class Collectable : MonoBehaviour {

    public GameObject Checkpoint;
	
	// Use this for initialization
	void Start () {
	
	}
    void OnEnable()
    {
        if (null != Checkpoint && false == name.ToUpper().Contains("TRIGGER"))
        {
            AnimateOnTarget checkPoint = Checkpoint.GetComponentInChildren<AnimateOnTarget>();
            if (null != checkPoint && checkPoint.IsCheckPointReached())
            {
                // One key per scene name, so it covers every collectable in that scene.
                string prefKey = string.Format("Collectable_{0}", Application.loadedLevelName);
                if (PlayerPrefs.HasKey(prefKey))
                {
                    gameObject.gameObject.SetActiveRecursively(false);
                }
            }
        }
    }
}
