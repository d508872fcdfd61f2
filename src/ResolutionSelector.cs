/*
 * A Selector over the screen's supported resolutions above the minimum size; on close it stores
 * the chosen width and height in the options and refreshes graphics.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResolutionSelector : Selector
{
    public List<Resolution> values;

    public Resolution Value
    {
        get
        {
            return values[currentKeyIndex];
        }
    }

    protected override void Init()
    {
        values = Utils.CopyList(Screen.resolutions);
        values.RemoveAll(x => x.width < GameOptions.minResolutionWidth || x.height < GameOptions.minResolutionHeight);

        keys.Clear();
        for (int i = 0; i < values.Count; i++)
        {
            Resolution res = values[i];
            // Keys read like "1920x1080 60Hz", one entry per resolution and refresh rate.
            string key = string.Format("{0}x{1} {2}Hz", res.width, res.height, res.refreshRate);
            keys.Add(key);
        }

        // Starting value.
        int width = GameSettings.options.resolutionWidth;
        int height = GameSettings.options.resolutionHeight;
        // Matching ignores refresh rate, so the first listed rate of the saved size is chosen;
        // with no match the index keeps its current value.
        int index = values.FindIndex(x => x.width == width && x.height == height);
        if (index >= 0)
        {
            currentKeyIndex = index;
        }
    }

    protected override void OnFinished()
    {
        // Runs after both Submit and Cancel, so a cancel re-applies the restored resolution.
        Resolution value = values[currentKeyIndex];
        GameSettings.options.resolutionWidth = value.width;
        GameSettings.options.resolutionHeight = value.height;
        GameSettings.RefreshGraphicsSettings();
    }
}
