// Stand-in for NGUI's UISprite (not NGUI): keeps its sprite name.
public class UISprite : UIWidget
{
    public string spriteName;

    // Sizes the sprite to its atlas pixels in NGUI; there is no atlas here, so the size stays.
    public void MakePixelPerfect() { }
}
