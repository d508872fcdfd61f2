/*
 * Shows modal message boxes built from a prompt prefab: plain notices, two-button confirmations,
 * and lock prompts that stay until a condition turns true. Static fields track only one prompt as
 * current, and the confirm callback is static too, so a new prompt replaces an older prompt's
 * callback. Each frame, LateUpdate polls input or the condition and calls Confirm, which runs the
 * callback and then Close. Close restores time if this prompt paused it, then destroys or hides
 * the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Prompt : MonoBehaviour
{
    public Transform singleButton;
    public Transform twoButton;
    public Transform pauseGameOverlay;
    public MenuController parentMenu;
    public bool dontDestroyOnClose;

    // The currently active prompt. Close old ones before opening new ones.
    static Prompt currentPrompt;

    /// <summary>
    /// Shared across all prompts; Print sets it, and it is cleared only when the current prompt
    /// closes.
    /// </summary>
    static Action currentOnConfirmed;
    bool holdToConfirm;
    /// <summary>
    /// True only when this prompt itself set the time scale to zero, so Close never unpauses a game
    /// that something else paused.
    /// </summary>
    bool pausedByMe;

    public static bool IsActive
    {
        get
        {
            return currentPrompt != null;
        }
    }

    public delegate bool UnlockCondition();
    UnlockCondition currentUnlockCondition;
    static List<LockPromptData> lockPromptQueue = new List<LockPromptData>();

    public static Prompt Print(string message, string title = "", Action onDismissed = null, bool pauseGame = false)
    {
        var prefab = GameSettings.Instance.promptCanvasPrefab;
        var obj = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        var script = obj.GetComponent<Prompt>();

        GUITemplate guiTemplate = obj.GetComponent<GUITemplate>();
        guiTemplate.OnUpdateGUI("Title", title);
        guiTemplate.OnUpdateGUI("Text", message);

        script.singleButton.gameObject.SetActive(true);

        // Titles containing "error" in any letter case are logged as errors; the message is logged
        // either way.
        if (title.ToLower().Contains("error"))
        {
            Debug.LogError("Prompt.Print: " + message);
        }
        else
        {
            Debug.Log("Prompt.Print: " + message);
        }

        script.OnGUIFocus();
        script.holdToConfirm = false;
        currentOnConfirmed = onDismissed;

        script.pauseGameOverlay.gameObject.SetActive(pauseGame);
        // If time is already stopped, this prompt leaves pausedByMe false and will not restart
        // time when it closes.
        if (pauseGame && Time.timeScale > 0)
        {
            Time.timeScale = 0;
            GameTime.isPaused = true;
            script.pausedByMe = true;
        }

        return script;
    }

    public static void Confirm(string message, string title = "", Action onConfirmed = null, bool holdToConfirm = false)
    {
        // Confirm builds on Print and then swaps the single button for the two-button row; Cancel
        // in LateUpdate only closes prompts with that row visible.
        var prompt = Prompt.Print(message, title, onConfirmed);
        prompt.singleButton.gameObject.SetActive(false);
        prompt.twoButton.gameObject.SetActive(true);
        prompt.holdToConfirm = holdToConfirm;
    }

    public static void Lock(string message, string title, UnlockCondition unlockCondition, Action onConfirmed = null)
    {
        // Uses GameTime to pause the game, so it freezes during mission countdowns, etc.

        LockPromptData data = new LockPromptData();
        data.message = message;
        data.title = title;
        data.condition = unlockCondition;
        data.onConfirmed = onConfirmed;

        if (currentPrompt != null)
        {
            Debug.LogError("Wanted to show a Lock() prompt, but another prompt is already present. Queuing prompt.");

            /* Ideally we would queue the prompt and show it after the current one clears,
			 * but this could result in long delays being forced on players if they stumble
			 * upon an unfinished objective while in the middle of an unrelated prompt. */
        }
        else
        {
            ShowLock(data);
        }
    }

    static void ShowLock(LockPromptData data)
    {
        // Lock prompts pause the game and hide both buttons, so input cannot dismiss them; they
        // are confirmed once the unlock condition polled in LateUpdate returns true.
        var prompt = Prompt.Print(data.message, data.title, data.onConfirmed, pauseGame: true);
        prompt.currentUnlockCondition = data.condition;
        prompt.singleButton.gameObject.SetActive(false);
        prompt.twoButton.gameObject.SetActive(false);
    }

    public static void Reset()
    {
        lockPromptQueue.Clear();

        // Closing here restores time if the current prompt paused it.
        if (currentPrompt != null)
        {
            currentPrompt.Close();
        }
    }

    void LateUpdate()
    {
        if (currentUnlockCondition != null)
        {
            // Checked every frame; LateUpdate still runs while the time scale is zero.
            var done = currentUnlockCondition();
            if (done)
            {
                Confirm();
            }
        }
        else
        {
            // Normal prompts don't have a condition. They need the player to either
            // submit or confirm.
            var menuAction = InputHelper.GetMenuAction();
            var submit = false;
            // Hold-to-confirm prompts ignore a normal Submit and accept only a long press.
            if (holdToConfirm)
                submit = menuAction == MenuAction.LongPressSubmit;
            else
                submit = menuAction == MenuAction.Submit;

            if (submit)
            {
                Confirm();
            }
            else if (menuAction == MenuAction.Cancel && twoButton.gameObject.activeSelf)
            {
                Close();
            }
        }
    }

    public void Confirm()
    {
        if (currentOnConfirmed != null)
            currentOnConfirmed();

        Close();
    }

    public void Close()
    {
        if (pausedByMe)
        {
            Time.timeScale = 1;
            GameTime.isPaused = false;
            pausedByMe = false;
        }

        // Cleared only while this is still the current prompt.
        if (currentPrompt == this)
        {
            currentPrompt = null;
            currentOnConfirmed = null;
        }
        currentUnlockCondition = null;

        if (dontDestroyOnClose)
        {
            gameObject.SetActive(false);
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    public void OnGUIFocus()
    {
        // Becoming current makes this prompt the one IsActive reports and the one Reset closes.
        currentPrompt = this;
        gameObject.SetActive(true);

        StartCoroutine(GUIFocusNextFrame());
    }

    IEnumerator GUIFocusNextFrame()
    {
        // Menus are sometimes focused on the frame before or after
        // the submit event. This makes the menu not receive the
        // first frame of input.
        enabled = false;
        // Disabling the component across two end-of-frame waits stops LateUpdate from reading the
        // input that opened the prompt.
        yield return Utils.waitForEndOfFrame;
        yield return Utils.waitForEndOfFrame;
        enabled = true;
    }

    public void OnGUILoseFocus()
    {
        // Losing focus returns focus to the parent menu before closing, without running the
        // confirm callback.
        if (parentMenu != null)
        {
            parentMenu.OnGUIFocus();
        }
        Close();
    }

    public static void SwitchSafetyPrompt()
    {
        var prefab = GameSettings.Instance.switchSafetyPromptPrefab;
        var obj = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        var script = obj.GetComponent<Prompt>();

        Time.timeScale = 0.0f;
        script.OnGUIFocus();
    }
}

/// <summary>
/// Holds the arguments of a Lock call so ShowLock can display them.
/// </summary>
public class LockPromptData
{
    public string message;
    public string title;
    public Prompt.UnlockCondition condition;
    public Action onConfirmed;
}
