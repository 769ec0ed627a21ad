using UnityEngine;

public class ForceScale : MonoBehaviour {
	public float x;
	public float y;
	
	/// <summary>
	/// The scale is rewritten when x or y differs from its target; z is always reset to 1.
	/// </summary>
	void Update() {
		if(transform.localScale.x != x || transform.localScale.y != y) {
			transform.localScale = new Vector3(x,y,1);
		}
	}
}
