/*
 * Draws the object's BoxCollider in the editor as a wire cube and a filled cube in one colour,
 * chosen from the enum, with Opacity as its alpha. Both cubes are centred on the transform's
 * position and sized by the collider's size as given.
 */
using UnityEngine;

public class ShowCollider : MonoBehaviour {
	[SerializeField] public GizmoColors color = GizmoColors.GREEN;
	public float Opacity = 0.08f;
	
	public enum GizmoColors{
		RED = 0,YELLOW = 1,GREEN = 2,BLUE = 3
	}
	
	//Draw collider dimensions!
	void OnDrawGizmos()
    {
        BoxCollider object_bounds = (BoxCollider)transform.collider;

        // Green is the starting colour and the default for any unlisted enum value.
        Color new_color = Color.green;

        switch (color)
        {
            case GizmoColors.RED:
                new_color = Color.red;
                break;
            case GizmoColors.YELLOW:
                new_color = Color.yellow;
                break;
            case GizmoColors.BLUE:
                new_color = Color.blue;
                break;
            case GizmoColors.GREEN:
            default:
                new_color = Color.green;
                break;
        }

        new_color.a = Opacity;

        Gizmos.color = new_color;
        Gizmos.DrawWireCube(transform.position, new Vector3(object_bounds.size.x, object_bounds.size.y, object_bounds.size.z));
        Gizmos.DrawCube(transform.position, new Vector3(object_bounds.size.x, object_bounds.size.y, object_bounds.size.z));
    }
}
