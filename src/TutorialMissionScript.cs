using UnityEngine;

/// <summary>
/// One step of the tutorial. The MissionDirector begins the steps one at a time; a step stays
/// disabled until then, so its Update never runs before OnTaskBegin.
/// </summary>
public class TutorialMissionScript : MonoBehaviour
{
    protected Rewired.Player rewiredPlayer;

    void Awake()
    {
        enabled = false;
    }

    public void BeginTask()
    {
        // The step's object may be kept inactive in the scene (with its dialog) until it begins.
        gameObject.SetActive(true);
        enabled = true;
        OnTaskBegin();
    }

    protected virtual void OnTaskBegin()
    {
        // The tutorial is single player, so the steps read the first player's input.
        rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
    }

    /// <summary>
    /// Called on every frame the step's condition holds; only the first call ends the step.
    /// </summary>
    protected void OnTaskCompleted()
    {
        if (!enabled)
        {
            return;
        }
        enabled = false;
        MissionDirector.Instance.OnTaskCompleted();
    }
}
