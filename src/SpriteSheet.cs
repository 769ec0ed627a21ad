using UnityEngine;

public class SpriteSheet : MonoBehaviour {
	
	/// <summary>
	/// The number of columns and rows of tiles in the sheet; both must be greater than zero.
	/// </summary>
	public int _uvTieX = 1;
	public int _uvTieY = 1;
	
	// Total number of frames per second
	public int _fps = 10;
	
	private Vector2 _size;
	
	private Renderer _myRenderer;
	
	private int _lastIndex = -1;
		
	// Use this for initialization
	void Start () {
		        
		// Size of every tile
		_size = new Vector2(1.0f / _uvTieX, 1.0f / _uvTieY);
		
		// Get Renderer component
		_myRenderer = renderer;

		if (_myRenderer == null) {
			enabled = false; 
			return;
		}	
	}
	
	void Update () {

		// Calculate index
		int index = (int)(Time.timeSinceLevelLoad * _fps) % (_uvTieX * _uvTieY);
	
		// If we are showing a new index, calculate new uv offsets
		if (index != _lastIndex) {
						
			// split into horizontal and vertical index
               int uIndex = index % _uvTieX;
               // Frames run row by row from the top left, so frame 4 of a 4x2 sheet is column 0,
               // row 1.
               int vIndex = index / _uvTieX;
 
               // build offset
               // v coordinate is the bottom of the image in opengl so we need to invert.
               Vector2 offset = new Vector2(uIndex * _size.x, 1.0f - _size.y - vIndex * _size.y);
			
			// Using renderer.material gives this object its own material instance, so other
			// objects sharing the material are unaffected.
			_myRenderer.material.SetTextureOffset ("_MainTex", offset);
			_myRenderer.material.SetTextureScale  ("_MainTex", _size);
		}
		
		// Remenber index

		_lastIndex = index;
	}
}
