using UnityEngine;
using UnityEngine.UI;

/*
 * Quick Menu UI script for web demo */
public class DemoMenu : MonoBehaviour {
	public Text versionText;

	// Use this for initialization
	void Start () {
		versionText.text = GameSettings.versionName;
	}
	
	// Update is called once per frame
	void Update () {
		// Reads player 0's menu action once per frame. Submit resets progress, then loads the
		// title level.
		var action = InputHelper.GetMenuAction(0);
		if(action == MenuAction.Submit){
			//example: reset all save data (just for example; demo doesn't have save data)
			GameSettings.ResetAllPlayerProgressInCurrentGameMode();

			//example: load the title game level
			GameLevel.LoadLevel("title");
		}

		// AltAction and Cancel share one branch, and both calls run in this order.
		if(action == MenuAction.AltAction || action == MenuAction.Cancel){
			//example: just quit the game (for web builds, it will close the window or browser tab)
			Application.Quit();

			//example: open a url (to get people to purchase the game, or open the offcial webpage)
			Application.OpenURL("http://developer.example/sky-rogue");
		}
	}
}
