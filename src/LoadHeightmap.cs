/*
 * Fills the attached terrain's heightmap at start with random noise, each sample between 0 and
 * 0.01 of full height, replacing the existing heights.
 */
using UnityEngine;

public class LoadHeightmap : MonoBehaviour {

    public LoadHeightmap() { }

    void Start() {
        TerrainData td = GetComponent<Terrain>().terrainData;
        float[,] heights = new float[td.heightmapWidth, td.heightmapHeight];
        for (int x = 0; x < td.heightmapWidth; x++) {
            for (int y = 0; y < td.heightmapHeight; y++) {
                heights[x, y] = Random.value * 0.01f;
            }
        }
        td.SetHeights(0, 0, heights);
    }

}
