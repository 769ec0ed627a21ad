/// <summary>
/// Plain data holder pairing a name with a width and a height, all three filled by its constructor.
/// </summary>
public class CustomResolutionElement{

		
	public string name; 
	public int width;
	public int height;
	
	public CustomResolutionElement(string n, int w, int h ){
		name = n;
		width = w;
		height = h;
	}
}
