/*
 * Shows the warp destinations the player may use and carries out a chosen warp. The arrays
 * warpButtons, warpLevels, warpCosts and warpCashBonus are read at the same index for each
 * destination. Start hides buttons that fail CanShowWarp, disables those costing more than the
 * held tech points, and fills in the day label and cost. Warp moves player 1's progress to the
 * destination, charges the cost, pays the cash bonus and saves.
 */
using UnityEngine;
using UnityEngine.UI;

// Handles the menu UI to go back and forth between unlocked levels.
public class WarpMenu : MonoBehaviour {
	public Button[] warpButtons;
	public string[] warpLevels;
	public int[] warpCosts;
	public int[] warpCashBonus;

	public Text techPoints;
	// Use this for initialization
	void Start() {
		var ppd = GameSettings.Instance.PlayerPermanentData;

		var guit = GetComponent<GUITemplate>();
		guit.OnUpdateGUI("techPoints", ppd.techPoints.ToString());
		for (var i = 0; i < warpButtons.Length; i++) {
			if (!CanShowWarp(i)) {
				warpButtons[i].gameObject.SetActive(false);
				continue;
			}

			if (ppd.techPoints < warpCosts[i]) {
				warpButtons[i].interactable = false;
			}

			var templ = warpButtons[i].GetComponent<GUITemplate>();

			// The day shown is the destination's island number from GameSettings.
			templ.OnUpdateGUI("Text", string.Format(Localization.Get("day_x"), GetWarpLevel(i)));
			templ.OnUpdateGUI("cost", warpCosts[i].ToString());
			// Free warps, with a cost of 0, hide their cost label.
			templ.OnUpdateGUI("cost.SetActive()", warpCosts[i] > 0);
		}
	}

	private bool CanShowWarp(int i) {
		return CanShowWarp(warpLevels[i]);
	}

	private int GetWarpLevel(int i) {
		var sceneName = warpLevels[i];
		var islandNum = GameSettings.GetIslandNumForLevel(sceneName);
		return islandNum;
	}

	/// <summary>
	/// Every check must pass: warps enabled in the game features, a mode of Adventure,
	/// Coop_Splitscreen or Endless, the destination unlocked, and player 1's progress loaded and
	/// allowing a warp.
	/// </summary>
	public static bool CanShowWarp(string sceneName) {
		var currentProgress = GameSettings.GetProgress(1);
		var gameMode = GameSettings.gameMode;
		if (!GameSettings.Instance.features.warpEnabled) {
			return false;
        }
		if (gameMode != GameMode.Adventure && gameMode != GameMode.Coop_Splitscreen && gameMode != GameMode.Endless) {
			return false;
        }
		if (!IsWarpUnlocked(sceneName)) {
			return false;
		}
		if (currentProgress == null || !currentProgress.CanWarp()) {
			return false;
		}
		return true;
	}

	public static bool IsWarpUnlocked(string sceneName) {
		var globalProgress = GameSettings.Instance.PlayerPermanentData;
		if (globalProgress == null) {
			return false;
		}
		// Beating the game unlocks every destination; otherwise the island must have been reached,
		// so a max island of 3 unlocks islands up to 3.
		if (globalProgress.gameBeaten) {
			return true;
		}
		var islandNum = GameSettings.GetIslandNumForLevel(sceneName);
		return globalProgress.maxIslandNumReached >= islandNum;
	}

	public void Warp(int i) {
		var currentProgress = GameSettings.GetProgress(1);
		var globalProgress = GameSettings.Instance.PlayerPermanentData;
		currentProgress.islandNum = GetWarpLevel(i);
		currentProgress.hasWarped = true;
		currentProgress.currentGameMode = GameSettings.gameMode;
		globalProgress.techPoints -= warpCosts[i];
		var cashBonus = warpCashBonus[i];
		// The bonus is added to both the global cash total and the current run's bank.
		globalProgress.AddCash(cashBonus);
		currentProgress.AddBankCash(cashBonus);
		Debug.Log("Warp bonus: $" + cashBonus);
		GameSettings.Instance.SaveGame();
	}
}
