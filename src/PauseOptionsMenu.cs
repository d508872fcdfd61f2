/*
 * A reduced options menu used while paused: it refreshes only five widgets and saves the options
 * whenever it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using Rewired;

public class PauseOptionsMenu : OptionsMenu
{
    public override void UpdateWidgets()
    {
        invertYButton.isOn = GameSettings.options.invertY;
        flightAssistButton.isOn = GameSettings.options.flightAssist;
        musicVolumeSlider.value = (float)GameSettings.options.musicVolume;
        sfxVolumeSlider.value = (float)GameSettings.options.sfxVolume;
        sixAxisButton.isOn = GameSettings.options.sixAxis;
    }

    void Awake()
    {
        UpdateWidgets();
    }

    void Start()
    {
    }

    /// <summary>
    /// Saves each time the component or its object is disabled, so changes made here are written
    /// out without a separate save step.
    /// </summary>
    void OnDisable()
    {
        GameSettings.options.Save();
    }
}
