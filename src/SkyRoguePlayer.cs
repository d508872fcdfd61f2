using UnityEngine;

/// <summary>
/// The platform's handle on the players of an island scene, one per scene on the Director object.
/// It must not sit beside a PlayerControls, whose OnPauseGame message it would also receive
/// itself. Pausing is handed on to every player's PlayerControls, which shows its pause screen and
/// stops time.
/// </summary>
public class SkyRoguePlayer : MonoBehaviour
{
    public void OnPauseGame(bool paused)
    {
        foreach (PlayerControls controls in FindObjectsOfType<PlayerControls>())
        {
            controls.SendMessage("OnPauseGame", paused);
        }
    }
}
