using UnityEngine;

/// <summary>
/// Runs the mission's steps: the TutorialMissionScripts below this object, one at a time in
/// hierarchy order, each begun when the one before it completes.
/// </summary>
public class MissionDirector : MonoBehaviour
{
    static MissionDirector singleton;

    public static MissionDirector Instance
    {
        get
        {
            return singleton;
        }
    }

    /// <summary>
    /// Set by the tutorial's last step; the next landing then ends the island.
    /// </summary>
    public bool missionComplete { get; set; }

    TutorialMissionScript[] tasks;
    int currentTask = -1;

    void Awake()
    {
        singleton = this;
    }

    public void OnBeginMission()
    {
        tasks = GetComponentsInChildren<TutorialMissionScript>(true);

        // The tutorial goes on from the step it was on, so a crash (which reloads the level)
        // does not send the player back to the first step.
        int first = 0;
        if (Director.Instance.tutorial)
        {
            first = GameSettings.Instance.PlayerPermanentData.tutorialCurrentTaskIndex;
        }
        BeginTask(first);
    }

    public void OnTaskCompleted()
    {
        BeginTask(currentTask + 1);
    }

    void BeginTask(int index)
    {
        currentTask = index;
        if (index >= tasks.Length)
        {
            return;
        }

        if (Director.Instance.tutorial)
        {
            // Saved with the permanent data whenever the game saves, e.g. on a crash or quit.
            GameSettings.Instance.PlayerPermanentData.tutorialCurrentTaskIndex = index;
        }
        tasks[index].BeginTask();
    }
}
