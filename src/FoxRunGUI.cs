/*
 * Updates a health bar, a sub-level progress bar and a run timer each frame. It reads the
 * airfoil's Destroyable, its z position and the time elapsed since Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class FoxRunGUI : MonoBehaviour {
    public FoxRunAirfoil airfoil;
    public FoxRunLevelGenerator levelGenerator;
    public Slider healthBar;
    public Slider progressBar;
    public Text time;

    private Destroyable destroyable;
    private float runBeginTime;

    private void Start()
    {
        destroyable = airfoil.GetComponent<Destroyable>();
        runBeginTime = Time.time;
    }

    void Update()
    {
        UpdateGUI();
    }

    void UpdateGUI()
    {
        if (destroyable != null) {
            healthBar.value = (float)destroyable.currentHitPoints / (float)destroyable.hitPoints;
        } else {
            healthBar.value = 0f;
        }

        float travelDistance = airfoil.transform.position.z - levelGenerator.subLevelBeginDistance;
        float totalDistance = levelGenerator.levelEndDistance - levelGenerator.subLevelBeginDistance;
        // Fraction of the current sub-level covered along z; for example, a begin of 0, an end of
        // 10000 and z of 2500 give 0.25.
        float progress = travelDistance / totalDistance;
        progressBar.value = progress;

        float elapsed = Time.time - runBeginTime;
        float seconds = Mathf.Floor(elapsed % 60);
        float minutes = Mathf.Floor(elapsed / 60);
        // Seconds are shown without padding, so 125.7 seconds elapsed shows as 2:5.
        time.text = string.Format("{0}:{1}", minutes, seconds);
    }
}
