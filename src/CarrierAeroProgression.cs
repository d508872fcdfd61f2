/*
 * Hides every child of this carrier, then shows again each child whose name matches an unlocked
 * aero in the permanent progress; names with no matching child are skipped.
 */
using UnityEngine;

public class CarrierAeroProgression : MonoBehaviour {

    void Start () {
        // hide all aeros on the carrier
        foreach (Transform currentAero in transform) {
            currentAero.gameObject.SetActive(false);
        }

        // enable unlocked aeros
        PlayerPermanentProgress progress = GameSettings.Instance.PlayerPermanentData;
        for (int i = 0; i < progress.unlockedAeroNames.Count; i++) {
            string aeroName = progress.unlockedAeroNames[i];
            EnableAero(aeroName);
        }
    }

    private void EnableAero(string name) {
        Transform aero = transform.Find(name);
        if (aero != null) {
            aero.gameObject.SetActive(true);
        }
    }
}
