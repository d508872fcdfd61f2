using UnityEngine;
using UnityEngine.UI;

// The loading scene: loads the mods, then goes on to the scene GameLevel is waiting for, or to the
// title when nothing is waiting.
public class ModLoadingScreen : MonoBehaviour
{
    public Text statusText;
    public Slider progressBar;
    public Transform spinner;

    void Start()
    {
        StartCoroutine(GameSettings.Instance.TryLoadModsAsync(statusText, progressBar, spinner, OnModsLoaded));
    }

    void OnModsLoaded()
    {
        if (!GameLevel.Instance.LoadModsCompleted())
        {
            GameLevel.LoadLevel(GameLevel.Title);
        }
    }
}
