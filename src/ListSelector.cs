/*
 * Lets the player step through a fixed list of strings with Left and Right while listening, and
 * shows the current one through a GUI template. OnGUISubmit starts listening and takes input away
 * from the menu controller. Submit keeps the choice and Cancel restores the last kept index; both
 * end in Close, which gives input back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class ListSelector : MonoBehaviour
{
    public bool listening;
    public MenuController controller;
    public Transform arrows;
    public GUITemplate template;

    public List<string> values;

    int currentValueIndex;
    int lastIndex = 0;

    public string Value
    {
        get
        {
            return values[currentValueIndex];
        }
    }

    void Start()
    {
        arrows.gameObject.SetActive(false);
        UpdateGUI();
    }

    void UpdateGUI()
    {
        string gui = values[currentValueIndex];
        template.OnUpdateGUI("Value", gui);
    }

    void Update()
    {
        if (listening)
        {
            var action = InputHelper.GetMenuAction();
            if (action == MenuAction.Right)
            {
                currentValueIndex++;
                // Clamping stops at the ends rather than wrapping: with 3 values, Right at index 2
                // gives 3, which is clamped back to 2.
                currentValueIndex = Mathf.Clamp(currentValueIndex, 0, values.Count - 1);
                UpdateGUI();
            }
            else if (action == MenuAction.Left)
            {
                currentValueIndex--;
                currentValueIndex = Mathf.Clamp(currentValueIndex, 0, values.Count - 1);
                UpdateGUI();
            }

            if (action == MenuAction.Submit)
            {
                lastIndex = currentValueIndex;
                Close();
            }
            if (action == MenuAction.Cancel)
            {
                // lastIndex holds the value from the last Submit, initially 0, so Cancel undoes
                // every step taken since then.
                currentValueIndex = lastIndex;
                UpdateGUI();
                Close();
            }
        }
    }

    public void OnGUISubmit()
    {
        listening = true;
        controller.enabled = false;
        arrows.gameObject.SetActive(true);
    }

    public void Close()
    {
        listening = false;
        controller.enabled = true;
        arrows.gameObject.SetActive(false);
        OnSetValue();
    }

    private void OnSetValue()
    {
        string value = values[currentValueIndex];
    }
}
