/*
 * Runs the title screen: it shows version and gamepad text, picks a backdrop from the unlocked
 * islands, and spawns an invincible AI fighter and repeating enemy waves as an attract mode.
 * Update waits for a submit, click or Space press while no menu is open and starts platform
 * sign-in; on success it waits for GameSettings to initialize and then slides in the main menu.
 * From then on, currentMenu tracks which MenuController has focus as submenus, options, credits
 * and the control mapper open and close. BeginGame configures the chosen mode, fades to white, and
 * loads the matching level one second later by name through Invoke.
 */
using DG.Tweening;
using Rewired;
using Rewired.Integration.UnityUI;
using Rewired.UI.ControlMapper;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TitleMenu : MonoBehaviour, ITopLevelMenu
{
    public Transform titleLogo;

    public Transform titlePrompt;

    public FullScreenTransition whiteOut;

    public Transform menuRoot;

    public MenuController currentMenu;

    public MenuController optionMenu;

    public MenuController multiplayerMenu;

    public Transform credits;

    public TMP_Text versionText;

    public Text gamepadInfoText;

    public Transform pullTriggerText;

    public Transform pressAText;

    public GUITemplate profile;

    public Transform demoRoot;

    public RectTransform boothMenu;

    public Button coopButton;

    public Button endlessButton;

    public Button customMissionButton;

    public Rewired.UI.ControlMapper.ControlMapper controlMapper;

    public Rewired.UI.ControlMapper.ControlMapper consoleControlMapper;

    private Player rewiredPlayer;

    private bool debugMenu;

    private bool startingGame;

    private bool signInStarted;

    [Header("Attract Mode Setup")]
    public EnvironmentSetup environmentSetup;

    public EnvironmentSettings[] possibleEnvironments;

    public Transform attractModeSpawnPoint;

    public FlightCamera attractModeCamera;

    public AIFlyer attractModeAI;

    public Loadout attractModeLoadout;

    public Transform attractModeEnemySpawnerRoot;

    public float attractModeEnemySpawnRate = 30f;

    private float attractModeLastSpawn;

    private void Awake()
    {
        versionText.text = GameSettings.versionName;
        GameSettings.Instance.currentMenu = this;
        if (InputHelper.ControllerPresent)
        {
            gamepadInfoText.text = string.Empty;
            foreach (Controller controller in InputHelper.Controllers)
            {
                gamepadInfoText.text += string.Format("Gamepad: '{0}' --- {1}\n", controller.name, controller.hardwareName);
            }
        }
        else
        {
            gamepadInfoText.text = "No gamepad detected";
        }
        titleLogo.gameObject.SetActive(true);
        demoRoot.gameObject.SetActive(false);
        SetupEnvironment();
        // The spawner root is kept inactive as a template; SpawnAttractMode instantiates it and
        // activates only the clone, so this must run before the first SpawnAttractMode call.
        attractModeEnemySpawnerRoot.gameObject.SetActive(false);
        SetupAttractModePlayer();
        SpawnAttractMode();
        // Only non-fallback languages look up a Rewired language asset; if the load returns null,
        // both control mappers keep the language they already have.
        if (Localization.currentLanguage != Localization.fallbackLanguage)
        {
            LanguageDataBase languageDataBase = GameResources.Load<LanguageDataBase>("Localization/RewiredAddons/" + Localization.currentLanguage + "_RewiredLanguageData", ".prefab");
            if (languageDataBase != null)
            {
                controlMapper.language = languageDataBase;
                consoleControlMapper.language = languageDataBase;
            }
        }
    }

    private void Start()
    {
        // Update reads rewiredPlayer every frame, and Start runs before the first Update, so the
        // debug chords never see a null player.
        rewiredPlayer = ReInput.players.GetPlayer(0);
        GameSettings.Platform.SetupProfile(profile);
        InputHelper.SetupKeyboardInput(true);
        Jukebox.Instance.OnBeginMusic();
        // The coroutine disables this component, so Update ignores all input until the prompt has
        // finished scaling in.
        StartCoroutine(doTitleAnimation());
    }

    private void OnDestroy()
    {
        GameSettings.Instance.currentMenu = null;
    }

    /// <summary>
    /// Each later unlock check overwrites num, so the highest unlocked island wins; with arid and
    /// snow unlocked but not endboss, num is 2 and Range(0, 3) picks index 0, 1 or 2.
    /// possibleEnvironments must hold at least num + 1 entries.
    /// </summary>
    private void SetupEnvironment()
    {
        int num = 0;
        if (WarpMenu.IsWarpUnlocked("island_2_arid"))
        {
            num = 1;
        }
        if (WarpMenu.IsWarpUnlocked("island_3_snow"))
        {
            num = 2;
        }
        if (WarpMenu.IsWarpUnlocked("island_4_endboss"))
        {
            num = 3;
        }
        int num2 = UnityEngine.Random.Range(0, num + 1);
        EnvironmentSettings settings = possibleEnvironments[num2];
        environmentSetup.ApplyEnvironment(settings);
    }

    private void SetupAttractModePlayer()
    {
        GameObject prefab;
        Loadout loadout = attractModeLoadout;
        List<GameObject> list;
        if (GameSettings.isInitialized)
        {
            list = GameSettings.Instance.GetAvailableAeros();
        }
        else
        {
            Debug.Log("GameSettings not initialized yet, so title screen attract mode is using defaults");
            list = GameSettings.Instance.startingAeros;
        }
        // The aero list must hold at least one prefab, since the index is drawn from zero up to
        // Count exclusive.
        prefab = list[UnityEngine.Random.Range(0, list.Count)];
        EnemyDescription desc = new EnemyDescription
        {
            prefab = prefab,
            loadout = loadout
        };
        Fighter fighter = AirbaseSpawner.SpawnFighter(desc, attractModeSpawnPoint.position, attractModeSpawnPoint.rotation, 1);
        // God mode keeps the showcase fighter alive against the spawned enemies, and the camera
        // and AI are both bound to its transform.
        fighter.SetGodMode(true);
        Transform transform = fighter.transform;
        attractModeCamera.SetPuppet(transform);
        attractModeAI.SetPuppet(transform);
        attractModeAI.skipGracePeriod = true;
    }

    private void UpdateButtonInteractivity()
    {
        // Re-evaluated every frame from Update, so the button becomes usable as soon as any mod
        // mission is present.
        if (GameSettings.Instance.modMissions.Count < 1)
        {
            customMissionButton.interactable = false;
        }
        else
        {
            customMissionButton.interactable = true;
        }
    }

    private IEnumerator doTitleAnimation()
    {
        base.enabled = false;
        // From() plays the tween from zero scale up to the prompt's current scale with an
        // overshooting ease, lasting exactly as long as the wait below.
        titlePrompt.DOScale(Vector3.zero, 1f).From().SetEase(Ease.OutBack);
        yield return new WaitForSeconds(1f);
        base.enabled = true;
    }

    /// <summary>
    /// Callback passed to Platform.OnFirstButtonPress. Clearing signInStarted lets another press
    /// retry after a failure. On success the logo is hidden and the menu waits for GameSettings; on
    /// failure the shrink tween is forced to its end and the scale reset to one, so the prompt
    /// shows again. The profile display is refreshed in both cases.
    /// </summary>
    private void OnSignInComplete(bool success)
    {
        Debug.Log("^_^ Sign in complete, result: " + success);
        signInStarted = false;
        if (success)
        {
            titleLogo.gameObject.SetActive(false);
            StartCoroutine(ExecuteAfterGameSettingsReady(delegate
            {
                ProceedFromTitlePrompt();
            }));
        }
        else
        {
            titlePrompt.DOComplete(false);
            titlePrompt.localScale = Vector3.one;
        }
        GameSettings.Platform.SetupProfile(profile);
    }

    private IEnumerator ExecuteAfterGameSettingsReady(Action onComplete)
    {
        // WaitUntil re-checks the flag once per frame, so onComplete runs on the first frame
        // GameSettings reports initialized.
        yield return new WaitUntil(() => GameSettings.isInitialized);
        onComplete();
    }

    private void ProceedFromTitlePrompt()
    {
        EnableMainMenu(true);
        GUIAudio.Play(GUIAudioKey.StartGame);
    }

    private void BeginSignIn()
    {
        // Guards against issuing a second sign-in request while one is pending; the flag is only
        // cleared in OnSignInComplete.
        if (!signInStarted)
        {
            signInStarted = true;
            titlePrompt.DOScale(0f, 0.5f);
            GameSettings.Platform.OnFirstButtonPress(OnSignInComplete);
        }
    }

    private void Update()
    {
        UpdateButtonInteractivity();
        UpdateAttractMode();
        if (InputHelper.GetButtonDownAnyPlayer("UISubmit", false) || Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space))
        {
            // Once a menu has focus, these presses are left to the menu rather than restarting
            // sign-in.
            if (currentMenu == null)
            {
                BeginSignIn();
            }
        }
        if (InputHelper.GetMenuAction(0) == MenuAction.AltAction)
        {
            GameSettings.Platform.OpenAccountChooser();
        }
        // Holding ChangeCamera and pressing a weapon button starts GameLevel.StressTest; each
        // chord passes its own fixed list of scene build indices, two optional callbacks and a
        // delay.
        if (rewiredPlayer.GetButtonDown("Weapon1") && rewiredPlayer.GetButton("ChangeCamera"))
        {
            int[] sceneIndices = new int[]
            {
                3,
                9,
                4,
                5,
                6,
                7,
                8,
                10,
                12
            };
            GameLevel.Instance.StressTest(sceneIndices, null, null, 2f);
        }
        if (rewiredPlayer.GetButtonDown("Weapon2") && rewiredPlayer.GetButton("ChangeCamera"))
        {
            int[] sceneIndices2 = new int[]
            {
                3,
                9,
                5
            };
            GameLevel.Instance.StressTest(sceneIndices2, null, null, 2f);
        }
        if (rewiredPlayer.GetButtonDown("Weapon3") && rewiredPlayer.GetButton("ChangeCamera"))
        {
            Debug.Log("beginning stress test: loading level after saving game");
            int[] sceneIndices3 = new int[]
            {
                9,
                4,
                5,
                6,
                7,
                8,
                10,
                12
            };
            // This chord passes SaveGame as the first callback.
            GameLevel.Instance.StressTest(sceneIndices3, delegate
            {
                GameSettings.Instance.SaveGame();
            }, null, 2f);
        }
        if (rewiredPlayer.GetButtonDown("Weapon4") && rewiredPlayer.GetButton("ChangeCamera"))
        {
            Debug.Log("beginning stress test: launching next mission");
            int[] sceneIndices4 = new int[]
            {
                9
            };
            // This chord passes a second callback instead, which launches from a CampaignMenu if
            // one can be found, and uses a 10 second delay.
            GameLevel.Instance.StressTest(sceneIndices4, null, delegate
            {
                CampaignMenu campaignMenu = UnityEngine.Object.FindObjectOfType<CampaignMenu>();
                if (campaignMenu != null)
                {
                    campaignMenu.OnLaunch();
                }
            }, 10f);
        }
        // While Left Ctrl and Left Alt are held, each listed key loads its named scene directly.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt))
        {
            if (Input.GetKeyDown(KeyCode.M))
            {
                GameLevel.LoadLevel("gym_music");
            }
            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                GameLevel.LoadLevel("gym");
            }
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                GameLevel.LoadLevel("island_1_blue");
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                GameLevel.LoadLevel("island_2_arid");
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                GameLevel.LoadLevel("island_3_snow");
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                GameLevel.LoadLevel("island_4_endboss");
            }
            if (Input.GetKeyDown(KeyCode.Q))
            {
                GameLevel.LoadLevel("demo_buy_the_game");
            }
        }
    }

    public void BeginGame(string gameModeString)
    {
        // startingGame is set just before the delayed start and is not cleared anywhere in this
        // class, so every later call returns here.
        if (startingGame)
        {
            Debug.Log("Tried to begin game while still starting up... chill out dude");
            return;
        }
        bool flag = SetupGameMode(gameModeString);
        if (!flag)
        {
            Debug.LogError("Failed setting up game mode " + gameModeString);
            return;
        }
        // With progress shared across modes, switching between Single_Player and Endless past the
        // first island asks for confirmation. Confirming resets progress, records the new mode and
        // calls BeginGame again; on that second pass currentGameMode matches, so the prompt is
        // skipped.
        if (!GameSettings.Instance.features.uniqueProgressPerGameMode)
        {
            if (GameSettings.gameMode == GameMode.Single_Player || GameSettings.gameMode == GameMode.Endless)
            {
                PlayerProgress progress = GameSettings.GetProgress(1);
                if (GameSettings.gameMode != progress.currentGameMode && progress.GetIslandNum() > 1)
                {
                    Prompt.Confirm(Localization.Get("game_mode_change_confirm"), Localization.Get("warning"), delegate
                    {
                        GameSettings.ResetAllPlayerProgressInCurrentGameMode();
                        GameSettings.GetProgress(1).currentGameMode = GameSettings.gameMode;
                        BeginGame(gameModeString);
                    }, false);
                    return;
                }
            }
        }
        // DOComplete settles any running menu tween first, so the 3 unit slide to the right starts
        // from the menu's resting position.
        if (menuRoot.gameObject.activeSelf)
        {
            Vector3 p = menuRoot.position;
            p.x += 3f;
            menuRoot.DOComplete(false);
            menuRoot.DOMove(p, 1f, false);
        }
        startingGame = true;
        whiteOut.OnTransitionOut();
        // Invoke looks the method up by name, so renaming StartCurrentGameMode breaks this call
        // without a compile error.
        Invoke("StartCurrentGameMode", 1f);
    }

    /// <summary>
    /// Returns false without changing anything when the name does not parse, because Enum.Parse is
    /// case-sensitive here and throws on unknown names. Past the parse, GameSettings.gameMode is
    /// already set even if the splitscreen check then fails.
    /// </summary>
    public bool SetupGameMode(string gameModeString)
    {
        GameMode gameMode = GameSettings.gameMode;
        try
        {
            gameMode = (GameMode)Enum.Parse(typeof(GameMode), gameModeString);
        }
        catch
        {
            Debug.LogError("Can't set gamemode to '" + gameModeString + "', aborting.");
            return false;
        }
        if (gameMode == GameMode.Endless || gameMode == GameMode.Freeflight || gameMode == GameMode.Coop_Splitscreen || gameMode == GameMode.PvP_Splitscreen)
        {
            if (!VerifyNotDemo())
            {
                return false;
            }
        }
        GameSettings.gameMode = gameMode;
        Debug.Log("Game mode set to: " + GameSettings.gameMode);
        // Both splitscreen modes need enough controllers; otherwise the method stops before player
        // count and multiplayer settings change.
        if (GameSettings.gameMode == GameMode.Coop_Splitscreen || GameSettings.gameMode == GameMode.PvP_Splitscreen)
        {
            if (!GameSettings.CanPlaySplitscreen)
            {
                return false;
            }
            GameSettings.playerCount = 2;
            GameSettings.multiplayerMethod = MultiplayerMethod.Splitscreen;
            if (GameSettings.gameMode == GameMode.Coop_Splitscreen)
            {
                GameSettings.multiplayerMode = MultiplayerMode.Coop_Splitscreen;
            }
            if (GameSettings.gameMode == GameMode.PvP_Splitscreen)
            {
                GameSettings.multiplayerMode = MultiplayerMode.PvP_Splitscreen;
            }
        }
        else
        {
            GameSettings.playerCount = 1;
            GameSettings.multiplayerMethod = MultiplayerMethod.None;
            InputHelper.SetupSingleplayerControllers();
        }
        // Any mode other than CustomMission drops a previously chosen custom mission.
        if (GameSettings.gameMode != GameMode.CustomMission)
        {
            GameSettings.Instance.customMission = null;
        }
        // The second Rewired player takes part only in splitscreen, and keyboard input is switched
        // off there and on otherwise.
        if (GameSettings.multiplayerMethod == MultiplayerMethod.Splitscreen)
        {
            ReInput.players.GetPlayer(1).isPlaying = true;
            InputHelper.SetupKeyboardInput(false);
        }
        else
        {
            ReInput.players.GetPlayer(1).isPlaying = false;
            InputHelper.SetupKeyboardInput(true);
        }
        if (GameSettings.gameMode == GameMode.Tutorial)
        {
            GameSettings.Instance.PlayerPermanentData.ResetTutorial();
            InputHelper.SixAxisPreLaunchCheck();
        }
        return true;
    }

    private void StartCurrentGameMode()
    {
        // For modes with their own progress, the mode is written to player 1's progress and saved
        // before the scene changes.
        if (GameSettings.IsUniqueProgressGameMode(GameSettings.gameMode))
        {
            PlayerProgress progress = GameSettings.GetProgress(1);
            progress.currentGameMode = GameSettings.gameMode;
            progress.Save(1);
        }
        // A single-player game also goes to the tutorial island while the tutorial is not yet
        // complete; Freeflight loads the campaign with a mod reload, PvP its own island, and every
        // other mode the campaign.
        if (GameSettings.gameMode == GameMode.Tutorial || (GameSettings.gameMode == GameMode.Single_Player && !GameSettings.Instance.PlayerPermanentData.tutorialComplete))
        {
            if (GameSettings.options.sixAxis)
            {
                OptionsMenu.ShowSixAxisSafetyGuide(false);
            }
            GameLevel.LoadLevel("island_tutorial");
        }
        else if (GameSettings.gameMode == GameMode.Freeflight)
        {
            GameLevel.LoadLevelWithModReload("campaign");
        }
        else if (GameSettings.gameMode == GameMode.CustomMission)
        {
            GameLevel.LoadLevel("campaign");
        }
        else if (GameSettings.gameMode == GameMode.PvP_Splitscreen)
        {
            GameLevel.LoadLevel("island_pvp");
        }
        else
        {
            GameLevel.LoadLevel("campaign");
        }
    }

    /// <summary>
    /// The title logo and the main menu are shown in turn, never together.
    /// </summary>
    public void EnableMainMenu(bool enable)
    {
        titleLogo.gameObject.SetActive(!enable);
        EnableMenu(enable);
    }

    public void EnableBoothMenu(bool enable)
    {
        titleLogo.gameObject.SetActive(!enable);
        boothMenu.gameObject.SetActive(enable);
        if (enable)
        {
            currentMenu = boothMenu.GetComponent<MenuController>();
            currentMenu.gameObject.SendMessage("OnGUIFocus");
        }
    }

    /// <summary>
    /// The menu slides in from 3 units to the left of its resting position, because From() animates
    /// from the offset back to where it was.
    /// </summary>
    private void EnableMenu(bool enable)
    {
        menuRoot.gameObject.SetActive(enable);
        if (enable)
        {
            currentMenu = menuRoot.GetComponent<MenuController>();
            Vector3 p = menuRoot.position;
            p.x -= 3f;
            menuRoot.DOComplete(false);
            menuRoot.DOMove(p, 1f, false).From();
            currentMenu.gameObject.SendMessage("OnGUIFocus");
        }
    }

    public void OnOptionsMenu(string enableString)
    {
        // bool.Parse accepts "true" or "false" in any case and throws on other text, so UI events
        // must pass exactly those strings.
        bool flag = bool.Parse(enableString);
        this.optionMenu.gameObject.SetActive(flag);
        if (flag)
        {
            this.currentMenu = this.optionMenu;
            Vector3 p = this.optionMenu.gameObject.transform.position;
            p.x += 3f;
            this.optionMenu.gameObject.transform.DOComplete(false);
            this.optionMenu.gameObject.transform.DOMove(p, 1f, false).From();
            this.currentMenu.gameObject.SendMessage("OnGUIFocus");
            GUIAudio.Play(GUIAudioKey.Open);
        }
        else
        {
            GameSettings.options.Save();
            GameSettings.profile.Save();
            // When an option requires a restart, the current scene reloads and the method returns
            // before the main menu is re-enabled.
            if (base.GetComponent<OptionsMenu>().restartSceneWhenClosed)
            {
                GameLevel.LoadLevel(Application.loadedLevel);
                return;
            }
            this.currentMenu = this.optionMenu.parentMenu;
            this.currentMenu.gameObject.SendMessage("OnGUIFocus");
            GUIAudio.Play(GUIAudioKey.Back);
        }
        // Opening options hides the main menu, and closing shows it again.
        this.EnableMenu(!flag);
    }

    public void OnCredits(string enableString)
    {
        bool flag = bool.Parse(enableString);
        this.EnableMenu(!flag);
        this.credits.gameObject.SetActive(flag);
        // The handler is added on open and removed on close, so repeated openings never stack
        // subscriptions; OnCreditsOver closes the credits through this same path.
        CreditsScroller component = this.credits.GetComponent<CreditsScroller>();
        if (flag)
        {
            component.enabled = true;
            component.OnCreditsOver += this.OnCreditsOver;
            GUIAudio.Play(GUIAudioKey.Open);
        }
        else
        {
            component.enabled = false;
            component.OnCreditsOver -= this.OnCreditsOver;
            this.currentMenu = this.optionMenu.parentMenu;
            this.currentMenu.gameObject.SendMessage("OnGUIFocus");
            GUIAudio.Play(GUIAudioKey.Back);
        }
    }

    private void OnCreditsOver()
    {
        this.OnCredits("false");
    }

    public void OpenParentMenu()
    {
        // At a top-level menu with no parent this does nothing, and no sound plays.
        MenuController parentMenu = this.currentMenu.parentMenu;
        if (parentMenu != null)
        {
            this.OpenMenu(parentMenu);
            GUIAudio.Play(GUIAudioKey.Back);
        }
    }

    public void OpenSubmenu(MenuController submenu)
    {
        // The multiplayer menu first claims the second player's controllers; VerifySplitscreen
        // checks the result 0.6 seconds later and backs out if too few are present.
        if (submenu == this.multiplayerMenu)
        {
            if (!this.VerifyNotDemo())
            {
                return;
            }
            this.SetupSplitscreenControllers();
        }
        this.OpenMenu(submenu);
        GUIAudio.Play(GUIAudioKey.Open);
    }

    private void OpenMenu(MenuController submenu)
    {
        // The old menu loses focus and is hidden before currentMenu is replaced, so only one menu
        // receives input; the new one slides in from 3 units to the right.
        if (this.currentMenu != null)
        {
            this.currentMenu.gameObject.SendMessage("OnGUILoseFocus");
            this.currentMenu.gameObject.SetActive(false);
        }
        this.currentMenu = submenu;
        this.currentMenu.gameObject.SetActive(true);
        this.currentMenu.gameObject.SendMessage("OnGUIFocus");
        Vector3 p = this.currentMenu.gameObject.transform.position;
        p.x += 3f;
        this.currentMenu.gameObject.transform.DOComplete(false);
        this.currentMenu.gameObject.transform.DOMove(p, 1f, false).From();
    }

    public void OpenControlMapper()
    {
        if (this.currentMenu != null)
        {
            this.currentMenu.gameObject.SendMessage("OnGUILoseFocus");
            this.currentMenu.gameObject.SetActive(false);
        }
        // The simplified mapper also needs the scene's RewiredStandaloneInputModule enabled, and
        // CloseControlMapper disables it again.
        if (GameSettings.Platform.ShowSimplifiedControlMapper())
        {
            this.consoleControlMapper.gameObject.SetActive(true);
            this.consoleControlMapper.Open();
            this.consoleControlMapper.GetComponent<ConsoleControlMapper>().Simplify();
            RewiredStandaloneInputModule rewiredStandaloneInputModule = UnityEngine.Object.FindObjectOfType<RewiredStandaloneInputModule>();
            rewiredStandaloneInputModule.enabled = true;
            return;
        }
        this.controlMapper.gameObject.SetActive(true);
        this.controlMapper.Open();
    }

    public void CloseControlMapper()
    {
        if (GameSettings.Platform.ShowSimplifiedControlMapper())
        {
            this.consoleControlMapper.Close(true);
            RewiredStandaloneInputModule rewiredStandaloneInputModule = UnityEngine.Object.FindObjectOfType<RewiredStandaloneInputModule>();
            rewiredStandaloneInputModule.enabled = false;
        }
        else
        {
            this.controlMapper.Close(true);
        }
        // Closing always returns to the options menu, whichever menu opened the mapper.
        this.OpenMenu(this.optionMenu);
        GUIAudio.Play(GUIAudioKey.Back);
    }

    public void Quit()
    {
        Application.Quit();
    }

    public bool CanPause()
    {
        // Pausing is allowed only while the main menu or the title logo is visible.
        return this.menuRoot.gameObject.activeSelf || this.titleLogo.gameObject.activeSelf;
    }

    public void SetupSplitscreenControllers()
    {
        ReInput.players.GetPlayer(1).isPlaying = true;
        GameSettings.Platform.SetupSplitscreenControllers();
        ReInput.controllers.AutoAssignJoysticks();
        Invoke("VerifySplitscreen", 0.6f);
    }

    private void VerifySplitscreen()
    {
        // On failure the player is sent back to the parent menu, a message is printed, and the
        // second player stops playing, reversing SetupSplitscreenControllers.
        if (!GameSettings.CanPlaySplitscreen)
        {
            this.OpenParentMenu();
            Prompt.Print(Localization.Get("splitscreen_players_required"), string.Empty, null, false);
            ReInput.players.GetPlayer(1).isPlaying = false;
        }
    }

    private bool VerifyNotDemo()
    {
        return true;
    }

    private void UpdateAttractMode()
    {
        // With the default rate of 30, a wave spawned at 10 seconds is followed by the next once
        // Time.time passes 40; earlier clones are not removed here.
        if (Time.time - attractModeLastSpawn > attractModeEnemySpawnRate)
        {
            SpawnAttractMode();
        }
    }

    private void SpawnAttractMode()
    {
        GameObject gameObject = UnityEngine.Object.Instantiate(attractModeEnemySpawnerRoot.gameObject);
        gameObject.SetActive(true);
        attractModeLastSpawn = Time.time;
    }
}
