using UnityEngine;

public class HackMenuPlayer : MonoBehaviour {
	/** this script is used to store the player number on the menu preview.
	 */
	public int playerNumber = 0;

	/// <summary>
	/// Looks on the root first, then anywhere under it; returns 0 when no HackMenuPlayer exists.
	/// </summary>
	public static int GetPlayerNumber(Transform me) {
		HackMenuPlayer hack = me.root.GetComponent<HackMenuPlayer>();
		if (hack != null) {
			return hack.playerNumber;
		}

		hack = me.root.GetComponentInChildren<HackMenuPlayer>();
		if (hack != null) {
			return hack.playerNumber;
		}

		return 0;
	}
}
