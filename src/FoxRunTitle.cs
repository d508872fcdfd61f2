/*
 * Title screen that lights the first player's icon while Fire is held. It loads the next scene
 * once every playing player has held Fire for a second, and quits when any player holds Quit for a
 * second.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class FoxRunTitle : MonoBehaviour {
    public RectTransform p1Image;
    public Text playerPrompt;
    private Player player;

    void Start()
    {
        player = ReInput.players.SystemPlayer;
    }

    public static bool IsReady()
    {
        bool ready = true;
        for (int i = 0; i < ReInput.players.playerCount; i++) {
            Player p = ReInput.players.GetPlayer(i);
            // With no player marked as playing, the loop sets nothing, so the result is true.
            if (p.isPlaying && p.GetButtonTimePressed("Fire") < 1) {
                ready = false;
            }
        }

        return ready;
    }

    void Update()
    {
        if (ReInput.players.GetPlayer(0).GetButton("Fire")) {
            p1Image.gameObject.SetActive(true);
        } else {
            p1Image.gameObject.SetActive(false);
        }

        if (IsReady()) {
            Application.LoadLevel(Application.loadedLevel + 1);
        }

        for (int i = 0; i < ReInput.players.playerCount; i++) {
            Player p = ReInput.players.GetPlayer(i);
            if (p.GetButtonTimePressed("Quit") >= 1) {
                Application.Quit();
            }
        }
    }
}
