using UnityEngine;

/// <summary>
/// The platform's handle on the players of an island scene, one per scene on the Director object.
/// It must not sit beside a PlayerControls, whose OnPauseGame message it would also receive
/// itself. Pausing is handed on to every player's PlayerControls, which shows its pause screen and
/// stops time.
/// </summary>
public class SkyRoguePlayer : MonoBehaviour
{
    void Update()
    {
        // Any player's pause action pauses the island, or resumes it when paused; hackCanPause is
        // cleared while a menu that must not be paused over is open.
        if (GameSettings.Instance.hackCanPause && InputHelper.GetButtonDownAnyPlayer("Pause"))
        {
            OnPauseGame(!GameTime.isPaused);
        }
    }

    public void OnPauseGame(bool paused)
    {
        foreach (PlayerControls controls in FindObjectsOfType<PlayerControls>())
        {
            controls.SendMessage("OnPauseGame", paused);
        }
    }
}
