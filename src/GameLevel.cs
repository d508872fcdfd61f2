/*
 * Keeps one persistent object that runs scene changes and the save indicator. Static LoadLevel
 * calls spawn it from the GameSettings prefab when missing. They then run either an async
 * coroutine, which shows an animated loading window and drains queued requests afterward, or a
 * blocking load behind a canvas shown at once. A mod reload loads the Loading scene first and
 * parks its target until LoadModsCompleted starts it. OnSaveBegin and OnSaveEnd share a start time
 * and a pending flag so the saving window stays up for at least minSaveTime.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System.Collections;
using System.Collections.Generic;
using TMPro;

public class GameLevel : MonoBehaviour {
	public Canvas loadingCanvas;
	public Canvas savingCanvas;
	public Animation loadingAnimator;
	public TextMeshProUGUI loadingText;
	public TextMeshProUGUI savingText;
	
	public const string Title = "title";
	public const string Loading = "loading";
	public const string LanguageSelect = "language_select";
	public const string FatalError = "fatalerror";

	public const string LoadingKey = "menu_io_loading";
	public const string SavingKey = "menu_io_saving";
	
	/// <summary>
	/// Set by the first Awake to run; any later copy destroys itself, so static methods act on this
	/// one object.
	/// </summary>
	private static GameLevel _instance;
	
	private string sceneNameAfterLoad;
	private int sceneIndexAfterLoad = -1;
	
	/// <summary>
	/// True from the start of a load until its coroutine finishes; requests made meanwhile wait in
	/// the two queues below.
	/// </summary>
	private static bool loading = false;
	private static List<int> loadLevelQueue = new List<int>();
	private static List<string> loadLevelNameQueue = new List<string>();

	// how long to display save indicator, avoids niggling flash
	private const float minSaveTime = 0.5f;
	private float saveBeginTime;
	private bool endSave;

	public static event System.Action OnQuit;

	public static GameLevel Instance {
		get {
			return _instance;
		}
	}

	void Awake() {
		loadingCanvas.enabled = false;
		savingCanvas.enabled = false;
		
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}

	void SetLoadingText() {
		string text;
		if (Localization.IsLanguageLoaded) {
			text = Localization.Get(LoadingKey);
		} else {
			text = string.Empty;
		}
		loadingText.text = text;
	}

	void SetSavingText() {
		string text;
		if (Localization.IsLanguageLoaded) {
			text = Localization.Get(SavingKey);
		} else {
			text = string.Empty;
		}
		savingText.text = text;
	}

	private static void SpawnInstance() {
		GameObject prefab = GameSettings.Instance.gameLevelPrefab;
		
		GameObject instance = Instantiate(prefab, Vector3.zero, Quaternion.identity);
		instance.name = "GameLevel";
	}

	// asynchonously loads a scene by index
	public static void LoadLevel(int index) {
		LoadLevel(null, index);
	}
	
	// asynchonously loads a scene by name
	public static void LoadLevel(string levelName) {
		LoadLevel(levelName, -1);
	}
	
	private static void LoadLevel(string levelName, int index) {
		// A request made during a load is logged and queued, not started; a non-empty name goes to
		// the name queue, otherwise the index goes to the index queue.
		if (loading) {
			Debug.LogError("GameLevel: tried to load scene when I'm already loading: "+levelName+" "+index);
			if (!string.IsNullOrEmpty(levelName)) {
				loadLevelNameQueue.Add(levelName);
			} else {
				loadLevelQueue.Add(index);
			}
		} else {
			loading = true;

			// Instantiate runs Awake at once on an active prefab, so a GameLevel on it assigns
			// _instance before StartCoroutine below.
			if (_instance == null) {
				SpawnInstance();
			}
			
			Debug.Log("GameLevel: beginning scene load process");

			// Resets time scale and pause so the new scene does not start frozen.
			Time.timeScale = 1;
			GameTime.isPaused = false;
			
			GameSettings.Platform.SetPresence(levelName);
			
			if (GameSettings.Instance.asyncLoadLevel) {
				_instance.StartCoroutine(DoLoad(levelName, index));
			} else {
				_instance.StartCoroutine(DoLoadImmediate(levelName, index));
			}
		}
	}

	public static void LoadLevelWithModReload(string levelName) {
		if (GameSettings.options.mods) {
			_instance.StartCoroutine(DoLoadReloadMods(levelName, 0));
		} else {
			LoadLevel(levelName);
		}
	}
	
	static IEnumerator DoLoad(string levelName, int index) {
		_instance.SetLoadingText();
		_instance.loadingCanvas.GetComponent<GUIWindow>().Open();
		_instance.savingCanvas.GetComponent<GUIWindow>().Close();
		
		if (_instance.loadingAnimator != null) {
			_instance.loadingAnimator.Stop();
			_instance.loadingAnimator.Play();
		}

		yield return GameSettings.Platform.CleanupBeforeSceneLoad();

		Debug.Log(string.Format("GameLevel: async loading scene {0} ({1}) ... ", levelName, index));
		
		AsyncOperation async;
		if (!string.IsNullOrEmpty(levelName)) {
			async = SceneManager.LoadSceneAsync(levelName);
		} else {
			async = SceneManager.LoadSceneAsync(index);
		}
		yield return async;
		
		Debug.Log("GameLevel: scene async loaded");

		// just in case we didn't activate all the displays
		if (GameSettings.options.multiDisplay) {
			for (int i=0; i<Display.displays.Length; i++) {
				Display disp = Display.displays[i];
				disp.Activate();
			}
		}
		
		_instance.loadingCanvas.GetComponent<GUIWindow>().Close();

		// Cleared before draining so the LoadLevel calls below start a load instead of queueing
		// again; one request runs per finished load, index requests before name requests.
		loading = false;
		
		if (loadLevelQueue.Count > 0) {
			int nextIndex = loadLevelQueue[0];
			loadLevelQueue.RemoveAt(0);
			LoadLevel(nextIndex);
		} else if (loadLevelNameQueue.Count > 0) {
			string nextLevelName = loadLevelNameQueue[0];
			loadLevelNameQueue.RemoveAt(0);
			LoadLevel(nextLevelName);
		}
	}

	static IEnumerator DoLoadImmediate(string levelName, int index) {
		_instance.SetLoadingText();
		// canvas quick open
		_instance.QuickOpenCanvas();
		
		// CLEAR MEMORY
		Utils.Cleanup();
		
		Debug.Log("GameLevel: waitforEndOfFrame");
		// Lets the just-enabled canvas draw before the blocking LoadScene stalls the frame.
		yield return Utils.waitForEndOfFrame;
		
		Debug.Log(string.Format("GameLevel: loading scene {0} ({1}) ... ", levelName, index));
		if (!string.IsNullOrEmpty(levelName)) {
			SceneManager.LoadScene(levelName);
		} else {
			SceneManager.LoadScene(index);
		}
		
		Debug.Log("GameLevel: scene loaded");
		
		_instance.loadingCanvas.GetComponent<GUIWindow>().Close();
		loading = false;
	}
	
	static IEnumerator DoLoadReloadMods(string levelName, int index) {
		// The target is only stored here; once the Loading scene runs, LoadModsCompleted loads it.
		// A name is checked before the index, which LoadLevelWithModReload sets to 0.
		_instance.sceneNameAfterLoad = levelName;
		_instance.sceneIndexAfterLoad = index;
		GameSettings.Instance.ResetMods();
		
		if (GameSettings.Instance.asyncLoadLevel) {
			Debug.LogError("async modreload not supported for ... dumb reasons :(");
		}
		
		_instance.QuickOpenCanvas();
		
		yield return Utils.waitForEndOfFrame;
		
		SceneManager.LoadScene(Loading);
		
		_instance.loadingCanvas.GetComponent<GUIWindow>().Close();
		loading = false;
	}
	
	/// <summary>
	/// Returns false when nothing is pending; otherwise clears the stored target so a repeat call
	/// does not load it again, then starts a normal load.
	/// </summary>
	public bool LoadModsCompleted() {
		if (!string.IsNullOrEmpty(sceneNameAfterLoad)) {
			string sceneName = sceneNameAfterLoad;
			sceneNameAfterLoad = null;
			LoadLevel(sceneName);
			return true;
		} else if (sceneIndexAfterLoad > -1) {
			int sceneIndex = sceneIndexAfterLoad;
			sceneIndexAfterLoad = -1;
			LoadLevel(sceneIndex);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Shows the loading canvas at full opacity immediately instead of going through
	/// GUIWindow.Open.
	/// </summary>
	private void QuickOpenCanvas() {
		_instance.loadingCanvas.enabled = true;
		_instance.loadingCanvas.GetComponent<CanvasGroup>().alpha = 1;
	}

	public static void OnSaveBegin() {
		// try begin save
		if (Instance != null) {
			Instance.StartCoroutine(Instance.SaveBegan());
		}
	}

	public static void OnSaveEnd() {
		if (Instance != null) {
			Instance.TryEndSave();
		}
	}

	/// <summary>
	/// If TryEndSave arrives early it only sets endSave, and the window closes here. Example: the
	/// save ends 0.2 s after it began, so the window closes at 0.5 s.
	/// </summary>
	IEnumerator SaveBegan() {
		saveBeginTime = Time.unscaledTime;

		SetSavingText();
		savingCanvas.GetComponent<GUIWindow>().Open();

		yield return new WaitForSeconds(minSaveTime);

		if (endSave) {
			endSave = false;
			savingCanvas.GetComponent<GUIWindow>().Close();
		}
	}

	/// <summary>
	/// Closes at once if at least minSaveTime has passed, such as 0.7 s after the start; otherwise
	/// leaves the close to SaveBegan.
	/// </summary>
	public void TryEndSave() {
		float now = Time.unscaledTime;
		if (now - saveBeginTime >= minSaveTime) {
			savingCanvas.GetComponent<GUIWindow>().Close();
		} else {
			endSave = true;
		}
	}

	void OnApplicationQuit() {
		if (OnQuit != null) {
			OnQuit();
		}
	}

	public void StressTest(int[] levels, System.Action doBeforeLoad=null, System.Action doAfterLoad=null, float delay = 2) {
		StartCoroutine(doStressTest(levels, doBeforeLoad, doAfterLoad, delay));
	}

	/// <summary>
	/// Cycles through levels forever, so {3, 5} loads 3, 5, 3, and so on. Each round waits for the
	/// previous load, stops on the fatal-error scene, waits delay, then runs doBeforeLoad and
	/// loads. An empty array makes the indexing throw.
	/// </summary>
	IEnumerator doStressTest(int[] levels, System.Action doBeforeLoad, System.Action doAfterLoad, float delay) {
		var wait = new WaitForSeconds(delay);

		int currentLevel = 0;

		while (true) {
			yield return new WaitUntil(() => !loading);

			// uh oh
			if (SceneManager.GetActiveScene().name == FatalError) {
				Debug.LogError("Aborting stress test because we ran into a fatal error!");
				yield break;
			}

			if (doAfterLoad != null) {
				yield return new WaitForSeconds(1f);
				doAfterLoad();
			}
			yield return wait;

			if (doBeforeLoad != null) {
				doBeforeLoad();
			}
			LoadLevel(levels[currentLevel]);

			// loop
			currentLevel++;
			if (currentLevel >= levels.Length) {
				currentLevel = 0;
			}
		}
	}

}
