/*
 * Scrolls a texture on one of the renderer's materials by accumulating uvAnimationRate times frame
 * time, applying the offset only while the renderer is enabled.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour
{
    public int materialIndex;
    public Vector2 uvAnimationRate = new Vector2(1f, 0f);
    public string textureName = "_MainTex";

    Vector2 uvOffset = Vector2.zero;

    void LateUpdate()
    {
        uvOffset += (uvAnimationRate * Time.deltaTime);
        if (renderer.enabled)
        {
            renderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
        }
    }
}
