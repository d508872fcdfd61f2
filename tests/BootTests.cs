using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

public class BootTests
{
    // Boots on an empty save folder, chooses a language and saves the options,
    // then boots again on what the first run left.
    [Fact]
    public void SecondBootReadsWhatTheFirstSaved()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(FirstBoot, folder);
        Isolated.Run(SecondBoot, folder);
    }

    static void Launch(string folder)
    {
        Play.Booted(folder, null);
        Play.NoExceptions();
    }

    static void FirstBoot(string folder)
    {
        Launch(folder);
        Assert.Equal("language_select", Host.ActiveScene);
        Assert.IsType<SteamPlatformInterface>(GameSettings.Platform);
        Assert.NotNull(GameSettings.profile);
        Assert.NotNull(GameSettings.Instance.PlayerPermanentData);
        foreach (int player in new[] { 1, 2 })
        {
            Assert.NotNull(GameSettings.GetProgress(player));
            Assert.NotNull(GameSettings.GetSettings(player));
        }
        Assert.True(Rewired.ReInput.isReady);
        Assert.False(Localization.IsLanguageLoaded);
        Assert.True(GameSettings.Instance.mixer.GetFloat("MusicVolume", out _));
        Assert.True(Directory.Exists(Path.Combine(Play.Persistent(folder), "Mod")));

        Assert.True(GameSettings.options.SetLanguage("fr"));
        GameSettings.options.Save();
        Assert.True(Play.Until(() => File.Exists(Play.Save(folder, "GameOptions.sav"))));
    }

    static void SecondBoot(string folder)
    {
        Launch(folder);
        Assert.Equal("fr", GameSettings.options.language);
        Assert.True(Localization.IsLanguageLoaded);
        Assert.Equal("Français", Localization.Get("language_name"));
        Assert.Equal("Day 3", string.Format(Localization.Get("day_x"), 3));
    }
}
