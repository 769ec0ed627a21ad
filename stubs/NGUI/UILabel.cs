// Stand-in for NGUI's UILabel (not NGUI): keeps its text.
public class UILabel : UIWidget
{
    public string text = "";
}
