/*
 * Maps a palette index to a UV spot in a grid of colorsPerRow cells per row and passes it to
 * Utils.SetUVs for an object's mesh; the last instance to wake becomes Instance.
 */
using UnityEngine;

#pragma warning disable
public class PaletteTexture : MonoBehaviour {

    static PaletteTexture singleton;

    public int colorsPerRow = 4;

    public Material baseMaterial;

    public Texture2D palette;

    void Awake() {
        singleton = this;
    }

    public static PaletteTexture Instance {
        get {
            return singleton;
        }
    }

    public void SetUVsToColor(GameObject obj, int colorIndex) {
        var meshFilter = obj.GetComponent<MeshFilter>();

        if (meshFilter != null) {
            var mesh = meshFilter.mesh;

            Utils.SetUVs(mesh, GetColorOffset(colorIndex));
        }
    }

    public Vector2 GetColorOffset(int colorIndex) {
        Vector2 uv = new Vector2();
        // Integer division already floors the row. With 4 per row, index 6 gives row 1, x = 2 ×
        // 0.25 = 0.5 and y = 1 − 0.25 = 0.75, which the nudge below turns into (0.51, 0.74).
        float row = Mathf.Floor(colorIndex / colorsPerRow);

        float uvOffset = 1f / colorsPerRow;

        uv.x = (colorIndex - row * colorsPerRow) * uvOffset;
        uv.y = 1 - row / colorsPerRow;

        uv += new Vector2(0.01f, -0.01f);

        return uv;
    }
}
