using System;
using System.Collections.Generic;

/// <summary>
/// Runs queued steps one after another. Each step gets a callback to call when it is done, which
/// starts the next step (at once, if the step calls it before returning).
/// </summary>
public class ActionQueue
{
    private List<Action<Action>> steps = new List<Action<Action>>();
    private Action onAllDone;

    public void Add(Action<Action> step)
    {
        steps.Add(step);
    }

    public void Start(Action onAllDone)
    {
        this.onAllDone = onAllDone;
        RunNext();
    }

    private void RunNext()
    {
        if (steps.Count == 0)
        {
            if (onAllDone != null)
            {
                onAllDone();
            }
            return;
        }

        Action<Action> step = steps[0];
        steps.RemoveAt(0);
        step(RunNext);
    }
}
