/*
 * Runs the campaign hub for one player: Start records the camera pose and prepares the ready
 * flags, then opens either the warp menu or the main campaign panel. The main panel fills its top
 * bar and mission card from player 1's progress through GUITemplate replacements. The aerolab,
 * loadout and aeropedia submenus open by swapping which root is active, and the state field tracks
 * which one controls the camera. Launch, warp and quit each play an out-transition and then load a
 * scene two seconds later through Invoke, while startingGame and allowLaunch block repeated or
 * too-early requests.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class CampaignMenu : MonoBehaviour, ITopLevelMenu {

	public int playerNumber;
	public Transform menuRoot;
	public WarpMenu warpMenuRoot;
	public GameObject currentSkin;
	public Transform playerAirCarrier;
	public Transform[] playerGraphics;
	public RawImage[] icons;
	public RectTransform root;
	public RectTransform buttonRoot;
	public MenuList preflightChooser;
	public WorkshopChooser aerolabChooser;
	public Canvas aeropediaCanvas;
	public Chooser aeropediaChooser;
	public RectTransform quitPrompt;
	public RectTransform readyPrompt;
	public Camera loadoutCamera;
	public Camera mainCamera;

	public GUITemplate topPanelTemplate;
	public GUITemplate missionTemplate;

	public Button aerolabButton;
	public Button aeropediaButton;

	private Vector3 originalCameraPosition;
	private Quaternion originalCameraRotation;

	/// <summary>
	/// Main, Aerolab or Loadout; the camera coroutine and OnOrbit read it to decide whether orbit
	/// control may resume.
	/// </summary>
	private CampaignMenuState state;
	private Rewired.Player player;
	/// <summary>
	/// Set once a launch or warp has begun, so later presses are ignored until the scene loads.
	/// </summary>
	private bool startingGame;
	/// <summary>
	/// Launch and Warp do nothing until AllowLaunch sets this, one second after Start.
	/// </summary>
	private bool allowLaunch;
	/// <summary>
	/// The panel that is hidden while the quit or ready prompt shows and restored afterwards; while
	/// it is null, Cancel does nothing.
	/// </summary>
	private Transform activeMenu;

	private void Start () {
		GameSettings.Instance.BeginGameTimer();

		GameSettings.Instance.currentMenu = this;
		player = Rewired.ReInput.players.GetPlayer(0);
		Jukebox.Instance.OnMenuMusic();

		// Cached so OnLoadoutEnd can fly the camera back to this starting pose.
		originalCameraPosition = mainCamera.transform.position;
		originalCameraRotation = mainCamera.transform.rotation;

		quitPrompt.gameObject.SetActive(false);
		readyPrompt.gameObject.SetActive(false);

		GameSettings.Instance.SetupReady();

		AchievementTracker.OnCampaignMenu();
		// Editor-only log of the mission that each of stages 1 to 30 would get from its island
		// difficulty.
		if (Application.isEditor) {
			string debug = "CampaignMenu: Possible missions: \n";
			for (int stage = 1; stage <= 30; stage++) {
				int difficulty = DifficultySettings.Instance.GetDifficultyForIsland(stage);
				MissionDescription missionDesc = MissionDescription.Generate(difficulty);
				debug += string.Format("{0} : {1}x {2}\n", stage, missionDesc.targetCount, missionDesc.targetDescriptionName);
			}
			Debug.Log(debug);
		}

		// Invoke finds the method by its name string, so renaming AllowLaunch, doWarp, doLaunch or
		// doQuit needs the string changed too.
		Invoke("AllowLaunch", 1.0f);
		UpdatePlayerAeros();

		if (CanShowWarpMenu()) {
			ShowWarpMenu();
		} else {
			ShowCampaignMenu();
		}
	}

	private void OnDestroy() { 
		GameSettings.Instance.currentMenu = null;
	}

	private bool CanShowWarpMenu() {
		return WarpMenu.CanShowWarp("island_2_arid");
	}

	/// <summary>
	/// Only player 1's menu shows the warp list; for any other player the campaign panel is just
	/// hidden and activeMenu stays null when called from Start.
	/// </summary>
	private void ShowWarpMenu() {
		menuRoot.gameObject.SetActive(false);
		if (playerNumber == 1) {
			activeMenu = warpMenuRoot.transform;
			warpMenuRoot.gameObject.SetActive(true);
			// From() makes the tween start at y = -1000 and slide up to the menu's placed
			// position.
			warpMenuRoot.transform.DOMove(new Vector3(0, -1000, 0), 0.5f).From();
		}
	}

	private void HideWarpMenu() {
		// Menu input is cut before the 0.5 s slide-out, and the object is deactivated only when
		// that tween ends.
		warpMenuRoot.GetComponentInChildren<MenuController>().enabled = false;
		warpMenuRoot.transform.DOMove(new Vector3(0, -1000, 0), 0.5f).OnComplete(() => {
			warpMenuRoot.gameObject.SetActive(false);
		});
	}

	public void ShowCampaignMenu() {
		activeMenu = root;
		menuRoot.gameObject.SetActive(true);
		Invoke("SetupVisuals", 0.02f);
		AnimateIn();
	}

	/// <summary>
	/// Applies the stored skin, or the inspector currentSkin if none, and builds the aero under
	/// playerGraphics[playerNumber-1], so playerNumber is 1-based; nothing is built without a
	/// current loadout.
	/// </summary>
	private void UpdatePlayerAeros() {
		PlayerOptions options = GameSettings.GetSettings(playerNumber);
		Loadout loadout = options.GetCurrentLoadout();
		if (loadout != null) {
			GameObject skinPrefab = options.GetSkinPrefab();
			if (skinPrefab != null) {
				SetCampaignSkin(skinPrefab);
			} else {
				SetCampaignSkin(currentSkin);
			}

			FighterChooser.CreateAeroPrefabVisual(loadout.aeroPrefab, playerGraphics[playerNumber-1], skinPrefab);
		}

		// hide p2's fighter if on one player mode
		if (GameSettings.playerCount < 2) {
			playerGraphics[1].gameObject.SetActive(false);
		}

	}

	private void SetupVisuals() {
		var globalProgress = GameSettings.Instance.PlayerPermanentData;
		// Mission, day and cash always come from player 1's progress, whichever player owns this
		// menu.
		var progress = GameSettings.GetProgress(1);

		UpdatePlayerAeros();

		// disable aeropedia button unless we have aeropedia entry
		if (GameSettings.playerCount > 1 || globalProgress.aeropedia.entries.Count == 0) {
			aeropediaButton.interactable = false;
		}

		// generate mission (if we haven't yet)
		if (progress.currentMission == null) {
			progress.currentMission = GenerateMission();
		}

		// determine if we need to reset mission
		bool resetMission = false;
		// OnResetMission is called on every player even after one returns true, and the game is
		// saved once if any did.
		foreach (var playerProgress in GameSettings.GetAllPlayersProgress()) {
			if (playerProgress != null && playerProgress.OnResetMission()) {
				resetMission = true;
			}
		}
		if (resetMission) {
			GameSettings.Instance.SaveGame();			
		}

		UpdateMission();
		UpdateGUI();
	}

	private void AllowLaunch() {
		allowLaunch = true;
	}

	/// <summary>
	/// From() slides each panel in from a 900-unit offset (buttons over 1.5 s, mission card over
	/// 1.25 s); AnimateOut moves them back to the same offsets over 1 s.
	/// </summary>
	private void AnimateIn() {
		float duration = 1.0f;
		buttonRoot.DOLocalMoveX(-900, duration * 1.5f).From();
		topPanelTemplate.GetComponent<RectTransform>().DOLocalMoveY(900, duration).From();
		missionTemplate.GetComponent<RectTransform>().DOLocalMoveX(900, duration * 1.25f).From();
	}

	private void AnimateOut() {
		float duration = 1.0f;
		buttonRoot.DOLocalMoveX(-900, duration);
		topPanelTemplate.GetComponent<RectTransform>().DOLocalMoveY(900, duration);
		missionTemplate.GetComponent<RectTransform>().DOLocalMoveX(900, duration);
	}

	public void UpdateGUI() {
		var globalProgress = GameSettings.Instance.PlayerPermanentData;
		var progress = GameSettings.GetProgress(1);
		int stageNum = progress.GetIslandNum();
		int scrap = progress.cash;

		// figure out day name
		string dayLabel = Localization.Get("day_x");
		if (GameSettings.gameMode == GameMode.Endless) {
			dayLabel = Localization.Get("endless_day_x");
		}
		// Outside endless mode, a stage at or past maxIsland shows the final-day text instead;
		// free flight and custom mission then override both the day and the header.
		string dayName = string.Format(dayLabel, stageNum);
		if (GameSettings.gameMode != GameMode.Endless && stageNum >= GameSettings.maxIsland) {
			dayName = Localization.Get("final_day");
		}
		string header = progress.operationName.ToUpper();

		if (GameSettings.gameMode == GameMode.Freeflight) {
			dayName = Localization.Get("free_flight");
			header = string.Empty;
		} else if (GameSettings.gameMode == GameMode.CustomMission) {
			var mission = GameSettings.Instance.customMission;
			dayName = mission.name;
			header = Localization.Get("custom_mission");
		}

		// progress bar (0..1)
		float progressPercentage = progress.GetCampaignProgress();

		// tech level
		int techPoints = globalProgress.techPoints;
		int techLevel = globalProgress.GetTechLevel();
		int nextLevelTerm = Tech.GetTechPointsForLevel(techLevel+1);
		// Fraction toward the next tech level: for example, 150 points against a 200-point
		// threshold gives 0.75.
		float techBar = (float)techPoints / (float)nextLevelTerm;

		// achievements
		bool canAchieveSkyRogue = FindObjectOfType<AchievementTracker>().CanAchieveSkyRogue();

		Hashtable replacements = new Hashtable() {
			{"scrap", scrap.ToString()},
			{"tech", techPoints.ToString()},
			{"DayName", dayName},
			{"OperationName", header},
			{"TechLevel", techLevel.ToString()},
			{"TechLevelBar", techBar},
			{"ProgressBar", progressPercentage},
			{"ProgressBar.SetActive()", GameSettings.gameMode != GameMode.Freeflight && GameSettings.gameMode != GameMode.CustomMission},
			{"CanAchieveSkyRogue.SetActive()", canAchieveSkyRogue}
		};
		topPanelTemplate.OnUpdateGUI(replacements);
	}

	private void Update() {
		// if in a submenu
		bool isSubmenu = root.gameObject.activeSelf || warpMenuRoot.gameObject.activeSelf || quitPrompt.gameObject.activeSelf || readyPrompt.gameObject.activeSelf;
		if (isSubmenu) {
			UpdateInput();
		}
	}

	private MissionDescription GenerateMission() {
		var progress = GameSettings.GetProgress(1);
		// Past the last island outside endless mode, a placeholder mission named ??? is returned
		// instead of a generated one.
		if (GameSettings.gameMode != GameMode.Endless && progress.GetIslandNum() >= GameSettings.maxIsland) {
			return new MissionDescription() {
				targetDescriptionName = "???"
			};
		} else {
			return MissionDescription.Generate(DifficultySettings.Instance.totalDifficulty);
		}
	}

	private void UpdateInput() {
		// DEBUG: generate new mission
		if (GameSettings.options.devMode) {
			// In dev mode, Ctrl+M replaces player 1's mission, saves it and refreshes the mission
			// card.
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.M)) {
				Debug.Log("DEBUG: generating new mission!");
				var progress = GameSettings.GetProgress(1);
				progress.currentMission = GenerateMission();
				progress.Save(1);
				UpdateMission();
			}
		}

		MenuAction action = InputHelper.GetMenuAction(playerNumber);

		if (action == MenuAction.Cancel) {
			Cancel();
		} else if (action == MenuAction.Submit && quitPrompt.gameObject.activeSelf) {
			quitPrompt.gameObject.SetActive(false);
			OnQuit();
		}
	}

	public void UpdateMission() {
		// don't show mission template if in freeflight
		if (GameSettings.gameMode == GameMode.Freeflight || GameSettings.gameMode == GameMode.CustomMission) {
			missionTemplate.gameObject.SetActive(false);
			return;
		}

		var progress = GameSettings.GetProgress(1);
		string mission = string.Empty;
		// Same last-island rule as GenerateMission, so the card shows ??? even when a mission is
		// stored.
		if (GameSettings.gameMode != GameMode.Endless && progress.GetIslandNum() >= GameSettings.maxIsland) {
			mission = "???";
		} else if (progress.currentMission != null) {
			mission = progress.currentMission.GetTargetList();
		}

		// update gui
		Hashtable replacements = new Hashtable() {
			{ "TargetList", mission },
		};
		missionTemplate.OnUpdateGUI(replacements);
	}

	/// <summary>
	/// The parameter hides the currentSkin field. Only a playerNumber of 1 or less repaints the
	/// carrier; every icon shows the skin's decal texture, or all icons are hidden when the skin
	/// has none.
	/// </summary>
	public void SetCampaignSkin(GameObject currentSkin) {
		if (playerNumber <= 1) {
			TeamSettings.Instance.SetTeamSkin(1, currentSkin, playerAirCarrier);
		}

		// update decal icons
		Material skinDecal = PrefabUtils.GetDecalMaterial(currentSkin);
		foreach (var icon in icons) {
			if (skinDecal != null) {
				icon.gameObject.SetActive(true);
				icon.texture = skinDecal.mainTexture;
			} else {
				icon.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Shared by launch and warp: the panels slide out while the music and white fade run, and
	/// callers load the scene 2 s later.
	/// </summary>
	private void TransitionOut() {
		AnimateOut();
		Jukebox.Instance.FadeOutMusic(1.9f); // wait a little bit for the sting to play
		Director.Instance.whiteIn.OnTransitionOut();
	}
		
	public void Warp(int index) {
		if (startingGame || !allowLaunch) {
			return;
		}

		warpMenuRoot.Warp(index);
		HideWarpMenu();

		// warp to island?
		if (index > 0) {
			startingGame = true;
			TransitionOut();
			Invoke("doWarp", 2.0f);
		} else {
			// show campaign menu
			foreach (var menu in FindObjectsOfType<CampaignMenu>()) {
				menu.ShowCampaignMenu();
			}
		}
	}

	private void doWarp() {
		GameLevel.LoadLevel("campaign");
	}

	public void OnLaunch() {
		if (startingGame || !allowLaunch) {
			return;
		}

		if (GameSettings.Instance.IsReadyToLaunch()) {
			startingGame = true;

			InputHelper.SixAxisPreLaunchCheck();

			TransitionOut();
			Invoke("doLaunch", 2.0f);
		} else {
			readyPrompt.gameObject.SetActive(true);
			root.gameObject.SetActive(false);
			// Marks this player ready at index playerNumber-1; Cancel clears the flag while the
			// ready prompt is up.
			GameSettings.Instance.ready[playerNumber-1] = true;

			// check if everyone is ready, since the other player might've pressed ready while we were in the menu
			if (GameSettings.Instance.IsReadyToLaunch()) {
				// Because everyone is now ready, the second call takes the first branch, so the
				// recursion goes only one level deep.
				OnLaunch();
			}
		}
	}

	private void doLaunch() {
		if (GameSettings.gameMode == GameMode.Freeflight) {
			GameLevel.LoadLevel("island_freeflight");
		} else if (GameSettings.gameMode == GameMode.CustomMission) {
			GameLevel.LoadLevel("island_custommission");
		} else {
			// load current campaign stage
			PlayerProgress progress = GameSettings.GetProgress(1);
			string levelName = GameSettings.GetLevelForIslandNum(progress.GetIslandNum());
			GameLevel.LoadLevel(levelName);
		}
	}

	public void OnQuit() {
		// Deactivating this object stops Update, so no menu input is read during the fade to the
		// title scene.
		gameObject.SetActive(false);
		Jukebox.Instance.FadeOutMusic(-1f);
		Director.Instance.whiteIn.OnTransitionOut();
		Invoke("doQuit", 2.0f);
	}

	private void doQuit() {
		GameLevel.LoadLevel("title");
	}

	/// <summary>
	/// Closes the quit prompt; or closes the ready prompt and withdraws readiness; or otherwise
	/// opens the quit prompt over activeMenu.
	/// </summary>
	public void Cancel() {
		if (activeMenu == null) {
			return;
		}
		if (quitPrompt.gameObject.activeSelf) {
			quitPrompt.gameObject.SetActive(false);
			activeMenu.gameObject.SetActive(true);
		} else if (readyPrompt.gameObject.activeSelf) {
			readyPrompt.gameObject.SetActive(false);
			activeMenu.gameObject.SetActive(true);

			GameSettings.Instance.ready[playerNumber-1] = false;
		} else {
			quitPrompt.gameObject.SetActive(true);
			activeMenu.gameObject.SetActive(false);
			GUIAudio.Play(GUIAudioKey.Back);
		}
	}

	public void OnAerolab() {
		state = CampaignMenuState.Aerolab;

		root.gameObject.SetActive(false);
		aerolabChooser.gameObject.SetActive(true);
		aerolabChooser.gameObject.SendMessage("OnGUIFocus");
		GUIAudio.Play(GUIAudioKey.Open);
	}

	public void OnAerolabEnd() {
		state = CampaignMenuState.Main;

		UpdateGUI();

		root.gameObject.SetActive(true);
		aerolabChooser.gameObject.SetActive(false);
		GUIAudio.Play(GUIAudioKey.Back);
	}

	public void OnLoadout() {
		state = CampaignMenuState.Loadout;

		root.gameObject.SetActive(false);
		preflightChooser.gameObject.SetActive(true);
		GUIAudio.Play(GUIAudioKey.Open);

		preflightChooser.OnGUIFocus();

		// Orbit control is turned off and the camera moves to the loadout camera's pose over 1 s.
		StartCoroutine(MoveCameraTo(loadoutCamera.transform.position, loadoutCamera.transform.rotation, false));
	}

	public void OnLoadoutEnd() {
		state = CampaignMenuState.Main;

		root.gameObject.SetActive(true);
		preflightChooser.gameObject.SetActive(false);
		GUIAudio.Play(GUIAudioKey.Back);

		// Returns to the pose cached in Start, and re-enables orbit once the move finishes.
		StartCoroutine(MoveCameraTo(originalCameraPosition, originalCameraRotation, true));
	}

	public void OnAeropedia() {
		root.gameObject.SetActive(false);
		aeropediaCanvas.gameObject.SetActive(true);
		aeropediaChooser.gameObject.SetActive(true);
		GUIAudio.Play(GUIAudioKey.Open);
	}

	public void OnAeropediaEnd() {
		state = CampaignMenuState.Main;
		UpdateGUI();
		root.gameObject.SetActive(true);
		aeropediaCanvas.gameObject.SetActive(false);
		aeropediaChooser.gameObject.SetActive(false);
		GUIAudio.Play(GUIAudioKey.Back);
	}

	IEnumerator MoveCameraTo(Vector3 pos, Quaternion rot, bool orbit) {
		// turn off orbit control
		var cameraOrbit = mainCamera.GetComponent<CameraOrbit>();
		if (!orbit) {
			cameraOrbit.enabled = false;
		}

		// DOComplete jumps any running camera tween to its end, so the new move does not compete
		// with an unfinished one.
		mainCamera.transform.DOComplete();
		mainCamera.transform.DOMove(pos, 1.0f);
		mainCamera.transform.DORotate(rot.eulerAngles, 1.0f);

		// turn on orbit control
		if (orbit) {
			yield return new WaitForSeconds(1.0f);
			// Checked after the 1 s wait, so orbit stays off if loadout was reopened in the
			// meantime; Start is called by hand before the orbit is enabled again.
			if (state != CampaignMenuState.Loadout) {
				cameraOrbit.Start();
				cameraOrbit.enabled = true;
			}
		}
	}

	// called from Animation
	private void OnOrbit() {
		CameraOrbit orbit = mainCamera.GetComponent<CameraOrbit>();
		// Orbit resumes only on the main panel, not while aerolab or loadout is open.
		if (state == CampaignMenuState.Main) {
			orbit.Start();
			orbit.enabled = true;
		}
	}

	public bool CanPause() {
		return false;
	}

}
