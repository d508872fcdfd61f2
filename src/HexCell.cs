/*
 * Hex map cell that stores coordinates, color and elevation, and links to its neighbors by
 * direction.
 */
using UnityEngine;

public class HexCell : MonoBehaviour {
	public HexCoordinates coordinates;
	public Color color;
	public int colorIndex;

    int elevation;

	[SerializeField] HexCell[] neighbors;

    public int Elevation {
        get {
            return elevation;
        }
        set {
            elevation = value;
            Vector3 position = transform.localPosition;
            position.y = value * 1f;
            // Elevation 3 puts the cell at y 3, while 0 or any negative value drops it to y -10.
            position.y = ElevationToY(position.y);
            transform.localPosition = position;
        }
    }

    public static float ElevationToY(float elevation) {
        if(elevation <= 0f) {
            elevation = -10;
        }
        return elevation;
    }

    public HexCell GetNeighbor (HexDirection direction) {
		return neighbors[(int)direction];
	}

	public void SetNeighbor (HexDirection direction, HexCell cell) {
		neighbors[(int)direction] = cell;
		// Links both ways, giving the other cell this one in the opposite slot. cell must not be
		// null, and the array must cover every direction index.
		cell.neighbors[(int)direction.Opposite()] = this;
	}
}
