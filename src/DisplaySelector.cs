/*
 * A Selector over the available displays. Init copies the display list and gives each display the
 * key of its 1-based position. It then starts on the main display. OnFinished activates the
 * display at the current index.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisplaySelector : Selector
{
    public List<Display> values;

    public Display Value {
        get { return values[currentKeyIndex]; }
    }

    public DisplaySelector() : base() {}

    #region implemented abstract members of Selector
    protected override void Init()
    {
        values = Utils.CopyList<Display>(Display.displays);

        keys.Clear();
        for (int i=0; i<values.Count; i++) {
            Display display = values[i];
            string key = (i + 1).ToString();
            keys.Add(key);
        }

        int currentWidth = GameSettings.options.resolutionWidth;
        int currentHeight = GameSettings.options.resolutionHeight;

        // If the main display is not in the copied list, currentKeyIndex keeps whatever value it
        // already had.
        int startIndex = values.FindIndex((x) => {return x == Display.main; });
        if (startIndex >= 0)
            currentKeyIndex = startIndex;
    }

    protected override void OnFinished()
    {
        var display = values[currentKeyIndex];
        display.Activate();
    }
    #endregion
}
