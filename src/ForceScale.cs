using UnityEngine;

public class ForceScale : MonoBehaviour {
	public float x;
	public float y;
	
	/// <summary>
	/// The scale is rewritten only when both x and y differ from their targets; z is always reset
	/// to 1.
	/// </summary>
	void Update() {
		if(transform.localScale.x != x) {
			if(transform.localScale.y != y) {
				transform.localScale = new Vector3(x,y,1);
			}
		}
	}
}
