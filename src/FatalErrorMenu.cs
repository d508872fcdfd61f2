/*
 * After a fatal error, reads menu input 0 while no prompt is open. Submit tries to clear the save
 * data, and Cancel quits the application.
 */
using UnityEngine;


public class FatalErrorMenu : MonoBehaviour {
    
    public FatalErrorMenu() {}

    public void Update()
    {
        MenuAction menuAction = InputHelper.GetMenuAction(0);
        if (!Prompt.IsActive) {
            if (menuAction == MenuAction.Submit) {
                GameSettings.Instance.TryClearSaveData();
            }
            else if (menuAction == MenuAction.Cancel) {
                Application.Quit();
            }
        }
    }

}
