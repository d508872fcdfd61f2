using StandIn;
using UnityEngine;
using Xunit;

public class BootTests
{
    // An empty save folder boots to the language menu with no language loaded; once a language
    // is saved, the next boot loads it, so the language menu passes on to the next scene.
    [Fact]
    public void BootAsksForALanguageOnlyUntilOneIsSaved()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(FirstBoot, folder);
        Isolated.Run(SecondBoot, folder);
    }

    static void FirstBoot(string folder)
    {
        Play.Booted(folder, null);
        Assert.Equal("language_select", Host.ActiveScene);
        Assert.False(Localization.IsLanguageLoaded);
        Assert.True(GameSettings.options.SetLanguage("fr"));
        GameSettings.options.Save();
        Assert.True(Play.Until(() => Play.Read(folder, "GameOptions.sav") != null));
        Play.NoExceptions();
    }

    static void SecondBoot(string folder)
    {
        Play.Booted(folder, null);
        Assert.Equal("fr", Localization.currentLanguage);
        Play.NoExceptions();
    }
}
