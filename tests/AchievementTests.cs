/*
 * Checks the achievements the game awards and writes to PlayerAchievements.sav, by driving
 * GameSettings and AchievementTracker directly and polling the save folder for that file. The tech
 * test runs two boots on one folder through Isolated.Run: the first researches every tech and
 * saves, and the second must find the award during start-up. The rules test works within a single
 * boot, changing progress and game mode between calls to the tracker.
 */
using System.Collections.Generic;
using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    // Boots as Play.Booted does, with the research techs the build's resources hold.
    static void BootWithTechs(string folder, params string[] techs)
    {
        // The settings are built fresh for each boot, so every boot of a test must register the
        // same techs for the saved tech list to match the bundle.
        var settings = Boot.CreateSettings();
        var assets = new Dictionary<string, Object>();
        foreach (var name in techs)
        {
            var tech = ScriptableObject.CreateInstance<Tech>();
            tech.name = name;
            assets["techs/" + name] = tech;
        }
        // Each tech is keyed "techs/<name>", and the bundle is filled before Launch so the boot
        // already finds these techs.
        settings.resourceBundle.Init(assets);
        Boot.Launch(Path.Combine(folder, "Data"), Play.Persistent(folder), settings);
        // Waits until the settings are initialized and the game has left the first boot scene,
        // with 600 as the limit handed to Play.Until.
        Assert.True(Play.Until(() => GameSettings.isInitialized && Host.ActiveScene != Boot.Scenes[0], 600));
        Play.NoExceptions();
    }

    /// <summary>
    /// Returns "" when the file does not exist, so the Contains and DoesNotContain checks work
    /// before the first save.
    /// </summary>
    static string Saved(string folder) { return Play.Read(folder, "PlayerAchievements.sav") ?? ""; }

    // With every tech researched, the next start awards all_techs through the platform and keeps
    // it in PlayerAchievements.sav.
    [Fact]
    public void AllTechsResearchedIsAwardedAtStart()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(Research, folder);
        Isolated.Run(Restart, folder);
    }

    static void Research(string folder)
    {
        BootWithTechs(folder, "radar", "armor");
        // No achievement has been awarded yet, so the first boot must not write the file.
        Assert.False(File.Exists(Play.Save(folder, "PlayerAchievements.sav")));
        var progress = GameSettings.Instance.PlayerPermanentData;
        // Every tech in the bundle is added (radar and armor), which is the condition for
        // all_techs on the next start.
        foreach (var tech in Tech.GetAllTechs())
            progress.AddTech(tech);
        progress.Save();
        // The save is checked by polling for the file rather than right after Save returns.
        Assert.True(Play.Until(() => File.Exists(Play.Save(folder, "PlayerPermanentProgress.sav"))));
    }

    static void Restart(string folder)
    {
        BootWithTechs(folder, "radar", "armor");
        // Two techs after the restart show that the permanent progress was read back before the
        // achievement check.
        Assert.Equal(2, GameSettings.Instance.PlayerPermanentData.GetTechs().Count);
        Assert.True(Play.Until(() => File.Exists(Play.Save(folder, "PlayerAchievements.sav"))));
        Assert.Contains("\"all_techs\":true", Saved(folder));
    }

    // Reaching a new region in a progress mode names the region's scene (not the first one, not
    // in free flight); the ace needs five air kills, and ground kills do not count.
    [Fact]
    public void RegionsAndAceFollowTheirRules() { Isolated.Run(Rules, Isolated.NewFolder()); }

    static void Rules(string folder)
    {
        Play.Booted(folder);
        var progress = GameSettings.GetProgress(1);
        // With islandNum 3 this call writes no file, as the check after the free-flight call
        // shows.
        progress.islandNum = 3;
        AchievementTracker.OnCampaignMenu();
        progress.islandNum = 6;
        GameSettings.gameMode = GameMode.Freeflight;
        // Island 6 in free flight must not award the region either.
        AchievementTracker.OnCampaignMenu();
        // Five frames give any pending save time to appear before the absence of the file is
        // checked.
        Host.Frames(5);
        Assert.False(File.Exists(Play.Save(folder, "PlayerAchievements.sav")));
        GameSettings.gameMode = GameMode.Default;
        AchievementTracker.OnCampaignMenu();
        // The same island 6 in the default mode awards the region, so island_2_arid comes from
        // islandNum 6 together with a progress mode.
        Assert.True(Play.Until(() => File.Exists(Play.Save(folder, "PlayerAchievements.sav"))));
        Assert.Contains("\"island_2_arid\":true", Saved(folder));

        // The tracker and the fighter are created on their own objects; OnPlayerKill is called
        // directly, with no combat running.
        var tracker = Play.Object("Director", go => go.AddComponent<AchievementTracker>()).GetComponent<AchievementTracker>();
        var ace = Play.Object("Player", go => go.AddComponent<Fighter>()).GetComponent<Fighter>();
        // Two victims: one marked as an air target, one left as a ground target.
        var air = new DamageEvent { victimDestroyable = new GameObject().AddComponent<Destroyable>() };
        var ground = new DamageEvent { victimDestroyable = new GameObject().AddComponent<Destroyable>() };
        air.victimDestroyable.isAirTarget = true;
        // Four rounds give four air kills and four ground kills; eight kills, but only four count
        // towards the ace.
        for (int i = 0; i < 4; i++)
        {
            tracker.OnPlayerKill(ace, air);
            tracker.OnPlayerKill(ace, ground);
        }
        // Frames pass so that any save caused by the eight kills has time to land before ace is
        // checked as absent.
        Host.Frames(5);
        Assert.DoesNotContain("\"ace\"", Saved(folder));
        // The fifth air kill reaches the threshold of five and ace is written.
        tracker.OnPlayerKill(ace, air);
        Assert.True(Play.Until(() => Saved(folder).Contains("\"ace\":true")));
    }
}
