using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awards achievements: each is kept in PlayerAchievements.sav and reported to the platform. The
/// static hooks work without an instance (OnTechChosen runs during boot); an instance on the
/// Director object watches the players of one island, and one in the campaign scene answers
/// CanAchieveSkyRogue. Outside the modes that make progress (free flight, custom missions, the
/// tutorial) only the named SetAchievement calls award anything.
/// </summary>
public class AchievementTracker : MonoBehaviour
{
    // Air kills by one player within one island that make an ace.
    public const int aceKills = 5;

    private static PlayerAchievements achievements;

    private Dictionary<Fighter, int> airKills = new Dictionary<Fighter, int>();
    private bool playerDamaged;

    public static void SetAchievement(string name)
    {
        if (achievements == null)
        {
            achievements = PlayerAchievements.Load<PlayerAchievements>() ?? new PlayerAchievements();
        }

        // Reported every time so the platform catches up with achievements saved before; the file
        // is written only when one is new.
        GameSettings.Platform.SetAchievement(name);
        if (!achievements.achievements.ContainsKey(name))
        {
            achievements.achievements[name] = true;
            achievements.Save();
        }
    }

    /// <summary>
    /// A run reaching a new region: named by the region's scene (island_2_arid, island_3_snow,
    /// island_4_endboss), the scene the campaign menu launches next.
    /// </summary>
    public static void OnCampaignMenu()
    {
        if (!GameSettings.CanMakeProgress)
        {
            return;
        }

        string sceneName = GameSettings.GetLevelForIslandNum(GameSettings.GetProgress(1).GetIslandNum());
        if (sceneName != GameSettings.BLUE_ISLAND_SCENE)
        {
            SetAchievement(sceneName);
        }
    }

    // Every tech researched.
    public static void OnTechChosen()
    {
        PlayerPermanentProgress progress = GameSettings.Instance.PlayerPermanentData;
        List<Tech> allTechs = Tech.GetAllTechs();
        if (allTechs.Count > 0 && allTechs.TrueForAll(t => progress.GetTechs().Contains(t)))
        {
            SetAchievement("all_techs");
        }
    }

    /// <summary>
    /// The end boss is down: game_beaten in any mode, and campaign_one_life too when the run qualifies.
    /// </summary>
    public static void OnGameBeaten()
    {
        SetAchievement("game_beaten");
        if (FindObjectOfType<AchievementTracker>().CanAchieveSkyRogue())
        {
            SetAchievement("campaign_one_life");
        }
    }

    /// <summary>
    /// The whole campaign on one life, from the first island: only the plain campaign
    /// counts (no co-op respawns, no endless mode), and warping past islands rules the run out.
    /// </summary>
    public bool CanAchieveSkyRogue()
    {
        return GameSettings.gameMode == GameMode.Default && !GameSettings.GetProgress(1).hasWarped;
    }

    public void AddPlayer(GameObject player)
    {
        player.GetComponent<Destroyable>().OnDamagedEvent += OnPlayerDamaged;
    }

    // Island won with no player ever hit.
    public void OnDebriefingBegin()
    {
        if (GameSettings.CanMakeProgress && !playerDamaged)
        {
            SetAchievement("flawless");
        }
    }

    public void OnPlayerKill(Fighter playerKiller, DamageEvent deathEvent)
    {
        if (!GameSettings.CanMakeProgress || !deathEvent.victimDestroyable.isAirTarget)
        {
            return;
        }

        int kills;
        airKills.TryGetValue(playerKiller, out kills);
        airKills[playerKiller] = ++kills;
        if (kills == aceKills)
        {
            SetAchievement("ace");
        }
    }

    private void OnPlayerDamaged(DamageEvent damage)
    {
        if (damage.damage > 0)
        {
            playerDamaged = true;
        }
    }
}
