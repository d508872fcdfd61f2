/*
 * Declares inspector references and private state for a tech menu, with no methods.
 */
using UnityEngine;

public class TechMenu : MonoBehaviour {
    public Transform techLevelDisplay;
    public Chooser techChooser;
    public AudioClip dingSound;
    public AudioClip tickSound;
    int levelsGained;
    bool chooseTechsNow;
}
