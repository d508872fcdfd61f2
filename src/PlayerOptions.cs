/*
 * Per-player options saved to a file chosen by player number. The main contents are the current
 * loadout name for each game mode and the loadouts themselves, stored as JSON strings keyed by
 * name. CurrentLoadoutName reads and writes the entry for the current mode, or for
 * GameMode.Default when per-mode progress is off. GetCurrentLoadout and GetAeroPrefab resolve that
 * name against loadouts. GetCurrentLoadout falls back to a default loadout built from game
 * settings.
 */
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

public class PlayerOptions : SerializedData.BaseData
{
    [fsIgnore] [TinyJSON.Skip]
    public string CurrentLoadoutName
    {
        get
        {
            GameMode mode = GameSettings.gameMode;
            if (!GameSettings.Instance.features.uniqueProgressPerGameMode)
            {
                mode = GameMode.Default;
            }
            // Returns null when no choice has been made for this mode yet. GetCurrentLoadout
            // treats that as a cue to pick a starting aircraft.
            if (currentLoadoutNames.ContainsKey(mode))
            {
                return currentLoadoutNames[mode];
            }
            return null;
        }

        set
        {
            GameMode mode = GameSettings.gameMode;
            if (!GameSettings.Instance.features.uniqueProgressPerGameMode)
            {
                mode = GameMode.Default;
            }
            currentLoadoutNames[mode] = value;
        }
    }

    private const string defaultFilename = "PlayerOptions.sav";

    public readonly int version = 133;
    public EFlightCameraMode preferredCameraMode;
    public Dictionary<GameMode, string> currentLoadoutNames = new Dictionary<GameMode, string>();
    public Dictionary<string, string> loadouts = new Dictionary<string, string>();

    public PlayerOptions()
    {
    }

    public string GetDefaultFilename()
    {
        return GetFilenameForPlayer(1);
    }

    public static string GetFilenameForPlayer(int playerNumber)
    {
        // Player 2 gives PlayerOptions_2.sav.
        return string.Format("PlayerOptions_{0}.sav", playerNumber);
    }

    public bool Save(int playerNumber = 1)
    {
        return SaveToFile(GetFilenameForPlayer(playerNumber));
    }

    public static T Load<T>(int playerNumber = 1)
    {
        return LoadFromFile<T>(GetFilenameForPlayer(playerNumber));
    }

    public void DestroySave(int playerNumber = 1)
    {
        Delete(GetFilenameForPlayer(playerNumber));
    }

    public static void LazyLoad(System.Action<PlayerOptions> onLoaded, int playerNumber = 1)
    {
        // The callback runs at once with the loaded result; nothing is deferred.
        onLoaded(Load<PlayerOptions>(playerNumber));
    }

    public static void ResetAllPlayers()
    {
        // Slot i-1 in PlayerSettingsDatas maps to save file i.
        for (int i = 1; i <= GameSettings.maxPlayers; i++)
        {
            GameSettings.Instance.PlayerSettingsDatas[i-1] = new PlayerOptions();
            GameSettings.Instance.PlayerSettingsDatas[i-1].Save(i);
        }
    }

    public GameObject GetAeroPrefab()
    {
        if (!string.IsNullOrEmpty(CurrentLoadoutName) && loadouts.ContainsKey(CurrentLoadoutName))
        {
            // This only resolves when the name has a stored loadout. The prefab path is built from
            // the name alone, not from the stored JSON.
            return GameResources.Load("Aeroplane/" + CurrentLoadoutName, ".prefab") as GameObject;
        }
        else return null;
    }

    public GameObject GetSkinPrefab()
    {
        Loadout loadout = GetCurrentLoadout();
        // The skin lives at slot index 5, so a loadout with fewer than six slots has no skin.
        if (loadout != null && loadout.slotPrefabs.Count >= 6)
        {
            return loadout.slotPrefabs[5];
        }
        return null;
    }

    public Loadout GetCurrentLoadout()
    {
        if (!string.IsNullOrEmpty(CurrentLoadoutName) && loadouts.ContainsKey(CurrentLoadoutName))
        {
            // A fresh Loadout is deserialized on every call, so edits to the returned object are
            // lost unless they are written back into loadouts.
            return Loadout.FromJson(loadouts[CurrentLoadoutName]);
        }
        else
        {
            if (string.IsNullOrEmpty(CurrentLoadoutName))
            {
                // Side effect: the first starting aircraft becomes the saved choice for the
                // current mode. The fallback loadout is not added to loadouts, so later calls
                // build it again.
                CurrentLoadoutName = GameSettings.Instance.startingAeros[0].name;
            }

            Loadout newLoadout = new Loadout(GameSettings.Instance.defaultLoadout);
            newLoadout.aeroPrefab = Loadout.GetAeroPrefab(CurrentLoadoutName);

            return newLoadout;
        }
    }
}
