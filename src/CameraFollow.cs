/*
 * Each frame places this object at the player's position plus a fixed offset: e.g. Ahead 2, Height
 * 5 and Distance 10 put it 2 along x, 5 above and 10 back along z.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {
	public Transform Player;
	
	public float Height = 0.0f;
	public float Distance = 0.0f;
	public float Ahead = 0.0f;
	public float Yaw = 0.0f;
	
	Vector3 offset = Vector3.zero;

	void Awake(){
	}
	
	void Update () {
		
		offset.x = Ahead;
		offset.y = Height;
		offset.z = -Distance;
			
		transform.position = Player.position + offset;

	}
}
