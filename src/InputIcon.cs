/*
 * At Awake, sets this object's Image sprite or MeshRenderer texture. It uses the keyboard icon
 * when no controller is connected. If a key is set, the sprite for that key in the settings' input
 * sprite table replaces it.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputIcon : MonoBehaviour
{
    public string key;
    public Sprite keyboardIcon;

    void Awake()
    {
        bool keyboardMode = InputHelper.ControllerCount < 1;
        if (keyboardMode && keyboardIcon != null)
        {
            SetSprite(keyboardIcon);
        }

        if (!string.IsNullOrEmpty(key))
        {
            InputSpriteTable spriteTable = GameSettings.Instance.InputSpriteTable;
            Sprite sprite = null;
            if (spriteTable != null)
            {
                sprite = spriteTable.GetSprite(key);
            }
            // A failed lookup still assigns null, which clears the icon.
            SetSprite(sprite);
        }
    }

    void SetSprite(Sprite s)
    {
        Image image = GetComponent<Image>();
        if (image != null)
        {
            image.sprite = s;
        }
        MeshRenderer m = GetComponent<MeshRenderer>();
        if (m != null)
        {
            m.material.mainTexture = s != null ? s.texture : null;
        }
    }
}
