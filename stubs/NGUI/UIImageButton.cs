// Stand-in for NGUI's UIImageButton (not NGUI): shows its normal, hover or pressed sprite on its target.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;

    void OnHover(bool isOver) { Show(isOver ? hoverSprite : normalSprite); }
    void OnPress(bool pressed) { Show(pressed ? pressedSprite : hoverSprite); }

    void Show(string sprite)
    {
        if (target != null) target.spriteName = sprite;
    }
}
