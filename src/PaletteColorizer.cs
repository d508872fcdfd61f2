/*
 * Applies colorIndex to this object's mesh through the palette on wake, and again whenever
 * colorIndex changes afterwards.
 */
using UnityEngine;

#pragma warning disable
public class PaletteColorizer : MonoBehaviour {
    public PaletteTexture palette;
    public int colorIndex;
    int lastColorIndex = 0;
    void Awake() {
        palette.SetUVsToColor(gameObject, colorIndex);
        lastColorIndex = colorIndex;
    }

    void Update() {
        if (colorIndex != lastColorIndex) {
            Awake();
        }
    }
}
