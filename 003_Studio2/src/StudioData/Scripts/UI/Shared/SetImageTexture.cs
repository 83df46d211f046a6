/*
 * Wraps a texture in a sprite covering all of it, with its pivot at the bottom-left, and shows it
 * on the Image; a null texture is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SetImageTexture : MonoBehaviour
{
    private Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
    }

    public void SetTexture(Texture2D texture)
    {
        if (texture != null)
        {
            image.sprite = Sprite.Create(texture,new Rect(0,0,texture.width,texture.height),new Vector2(0f,0f));
        }
    }
}
