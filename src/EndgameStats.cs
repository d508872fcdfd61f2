/*
 * Fills in and animates the end-of-game score screen. Start first passes the operation name and
 * each player's kill list to the template. It then shows the score root and tweens its named
 * children in from off-screen, one after another. PrintKillList formats a kill list as a localized
 * heading followed by one line per kill type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class EndgameStats : MonoBehaviour {

    public GUITemplate template;
    public RectTransform scoreDisplayRoot;

    private void Start() {
        UpdateGUI();
        Animate();
    }

    private void UpdateGUI() {
        var hash = new Hashtable();
        var TPlayer1 = GameSettings.GetProgress(1);
        var TPlayer2 = GameSettings.GetProgress(2);
        hash["OperationSuccess"] = string.Format(Localization.Get("operation_success"), TPlayer1.operationName).ToUpper();
        hash["Kills_P1"] = PrintKillList(TPlayer1.killList);

        // The second kill column is empty unless more than one player is playing and player 2's
        // progress exists.
        if (GameSettings.playerCount > 1 && TPlayer2 != null)
        {
            hash["Kills_P2"] = PrintKillList(TPlayer2.killList);
        }
        else
        {
            hash["Kills_P2"] = string.Empty;
        }

        this.template.OnUpdateGUI(hash);
    }

    private void Animate()
    {
        scoreDisplayRoot.gameObject.SetActive(true);
        // Find looks up direct children by these names. With From(), each child starts offset by
        // the given amount and moves back to its place. The delays of 1, 1, 2 and 3 s make them
        // arrive in turn.
        scoreDisplayRoot.Find("OperationSuccess").DOLocalMoveY(1000.0f, 1f, false).From().SetEase(Ease.OutExpo);
        scoreDisplayRoot.Find("left").DOLocalMoveX(-1000.0f, 1f, false).From().SetEase(Ease.OutExpo).SetDelay(1f);
        scoreDisplayRoot.Find("right").DOLocalMoveX(1000.0f, 1f, false).From().SetEase(Ease.OutExpo).SetDelay(1f);
        scoreDisplayRoot.Find("Thanks").DOLocalMoveY(-1000.0f, 1f, false).From().SetEase(Ease.OutExpo).SetDelay(2f);
        scoreDisplayRoot.Find("Instructions").DOLocalMoveY(-500.0f, 1f, false).From().SetEase(Ease.OutExpo).SetDelay(3f);
    }

    /// <summary>
    /// For example, {"Tank": 3} gives the localized "kills" heading with a colon, then the line "3
    /// x Tank". Lines follow dictionary order.
    /// </summary>
    public static string PrintKillList(Dictionary<string, int> killList)
    {
        var kills = new StringBuilder();
        kills.AppendLine(Localization.Get("kills") + ":");
        foreach (var kv in killList)
        {
            kills.AppendFormat("{0} x {1}\n", kv.Value, kv.Key);
        }

        return kills.ToString();
    }
}
