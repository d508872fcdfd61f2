using UnityEngine;
using UnityEngine.UI;

public class FooGUI : MonoBehaviour
{
    public FooGUI()
    {
    }

    /// <summary>
    /// Call this function to get the necessary font size to occupy a multiple of
    /// the aircraft's own cell. It will return a proper value for the UIStretch on
    /// the aircraft's dynamic text, which will make it scale per aircraft.
    /// </summary>
    /// <param name="fontSize">Font size.</param>
    /// <param name="targetSizeInWorldUnits">Target size in world units.</param>
    public static float GetCharacterSize(float fontSize, float targetSizeInWorldUnits)
    {
        // Example: fontSize 20 and a target of 2 world units give 2 * 10 / 20 = 1.
        return targetSizeInWorldUnits * 10.0f / fontSize;
    }

    public static float GetOrthoSize()
    {
        float height = 8f * 2.25f;
        float orthoWidth = Screen.width;
        float orthoHeight2 = Screen.height;
        // Screen width cancels out, so this equals Screen.height / (2 * 18); a 1080-pixel-high
        // screen gives 30.
        float orthoSize = orthoWidth / (orthoWidth / orthoHeight2 * 2.0f * height);
        return orthoSize;
    }
    
    public static float GetFontPixelRatio(Camera cam, float characterSize)
    {
        // World units per screen pixel. Example: orthographicSize 5 and pixelHeight 1000 give 10 /
        // 1000 = 0.01.
        float fontPixelRatio = (cam.orthographicSize * 2.0f) / cam.pixelHeight;
        return fontPixelRatio;
    }
}
