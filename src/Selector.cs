/*
 * A base widget for picking one string key with Left and Right while listening, showing either the
 * key or a matching display string. Start lets a subclass fill the keys in Init, then records the
 * starting index so Cancel can return to it. Submit keeps the choice and Cancel restores it; both
 * call Close, which re-enables the menu controller and runs the subclass's OnFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Selector : MonoBehaviour
{
    public bool listening;
    public MenuController controller;
    public Transform arrows;
    public GUITemplate template;

    public List<string> keys;
    public List<string> displayKeys;    // optional, displays a different string than the value when present

    protected int currentKeyIndex;
    protected int lastIndex = 0;

    public string Key
    {
        get
        {
            return keys[currentKeyIndex];
        }
        set       // sets the selector to a specified value
        {
            // Takes the first equal key; the displayed text and lastIndex are not refreshed here.
            int index = keys.FindIndex(x => x == value);
            if (index >= 0)
            {
                currentKeyIndex = index;
            }
            else
            {
                Debug.LogError("Tried to set selector " + gameObject.name + " with value that doesn't exist: " + value);
            }
        }
    }


    void Start()
    {
        Init();
        lastIndex = currentKeyIndex;
        arrows.gameObject.SetActive(false);
        UpdateGUI();
    }

    protected virtual void Init()
    {
        // Setup GUIs in subclass.
    }

    protected virtual void UpdateGUI()
    {
        string gui;
        // Display strings are used only when the two lists have the same length, pairing
        // displayKeys[i] with keys[i].
        if (displayKeys != null && displayKeys.Count == keys.Count)
        {
            gui = displayKeys[currentKeyIndex];
        }
        else
        {
            gui = keys[currentKeyIndex];
        }
        template.OnUpdateGUI("Value", gui);
    }

    void Update()
    {
        if (listening)
        {
            var action = InputHelper.GetMenuAction();
            if (action == MenuAction.Right)
            {
                currentKeyIndex++;
                // No wrap-around: with 4 keys, Left at index 0 gives -1, which is clamped back to
                // 0.
                currentKeyIndex = Mathf.Clamp(currentKeyIndex, 0, keys.Count - 1);
                UpdateGUI();
            }
            else if (action == MenuAction.Left)
            {
                currentKeyIndex--;
                currentKeyIndex = Mathf.Clamp(currentKeyIndex, 0, keys.Count - 1);
                UpdateGUI();
            }

            if (action == MenuAction.Submit)
            {
                lastIndex = currentKeyIndex;
                Close();
            }
            if (action == MenuAction.Cancel)
            {
                currentKeyIndex = lastIndex;
                UpdateGUI();
                Close();
            }
        }
    }

    public void OnGUISubmit()
    {
        listening = true;
        // The menu controller stays disabled until Close re-enables it.
        controller.enabled = false;
        arrows.gameObject.SetActive(true);
    }

    public void Close()
    {
        listening = false;
        controller.enabled = true;
        arrows.gameObject.SetActive(false);
        // OnFinished runs on Cancel too, after the index has been restored.
        OnFinished();
    }

    protected virtual void OnFinished()
    {
    }
}
