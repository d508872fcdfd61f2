using System.Collections;
using UnityEngine;

public class GameSettingsLoader : MonoBehaviour
{
    public GameSettings gameSettingsFile;

    public bool dontLoadMods; //for dedicated server which doesn't need the mods

    private void Awake()
    {
        // Only the first loader initializes. Later copies remove just this component and leave
        // their GameObject in place.
        if (GameSettings.isInitialized)
        {   //dedicated servers won't save the settings file per new game session, no resets in this game
            Destroy(this);
            return;
        }

        // Wake the settings asset by hand when it has no Instance yet; every later step reads
        // GameSettings.Instance.
        if (GameSettings.Instance == null)
            gameSettingsFile.Awake();

        // The platform must be set before asking it whether init waits for a button press.
        GameSettings.InitPlatform();

        if (!GameSettings.Platform.InitGameSettingsOnFirstButtonPress())
        {   //Init() first time happens in PlayerProfileMenu
            GameSettings.Init(null);
        }
        else
        {
            Debug.Log("^_^ not initializing game yet because on this platform we need to wait for the first button press");
        }

        // Init runs before Event; both do nothing while Stats.isEnabled is false.
        Stats.Init(gameObject);
        
        Stats.Event("game_test", "title", "start");

        // Mods load here only in the editor, and only once per session.
        if (Application.isEditor && !GameSettings.Instance.ModsLoaded)
            StartCoroutine(LoadMods());   //putting this in PlayerProfileMenu was risky and we need the mod assets to be loaded for the game to make sense
    }

    IEnumerator LoadMods()
    {
        // This waits at most one frame; TryLoadMods still runs if TeamSettings is null after it.
        if (TeamSettings.Instance == null)
        {
            yield return Utils.waitForEndOfFrame; //give the player special setting a chance to assign itself
        }

        if (!dontLoadMods && GameSettings.options.mods)
            GameSettings.Instance.TryLoadMods();
    }
}
