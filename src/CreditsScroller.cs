/*
 * Fills a UI Text from a text asset and scrolls it upward each frame. Scrolling stops when the
 * text passes its own height plus maxY, or when player 0 submits or cancels. End hides the text,
 * puts it back where it started, disables the component and raises OnCreditsOver.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using DG.Tweening;

public class CreditsScroller : MonoBehaviour
{
    public TextAsset creditsTextAsset;
    public Text creditsText;
    public event System.Action OnCreditsOver;
    [Tooltip("rule of thumb seems to be scrollSpeed = 1.2 * number of lines of credit text")]
    public float scrollSpeed = 400;
    [Tooltip("this should generally be the height of the canvas scaler / 2")]
    public float maxY = 240;

    private Vector3 originalPos;
    private Rewired.Player input;

    private void Awake() 
    {
        originalPos = creditsText.transform.position;
        creditsText.text = creditsTextAsset.text;
        input = ReInput.players.GetPlayer(0);
    }

    private void OnEnable() 
    {
        creditsText.gameObject.SetActive(true);
    }

    void Update()
    {
        float speed = scrollSpeed;
		float theinput = input.GetAxis("Pitch");
		// Only pulling Pitch negative speeds the scroll up: an axis value of -0.5 gives 400 * 10 *
		// 0.5 = 2000 units per second; positive input has no effect.
		if(theinput < 0)
		{
			speed = speed * 10 * -theinput;
		}

        creditsText.transform.Translate(0, Time.deltaTime * speed, 0);
        var rect = creditsText.rectTransform;
        if (rect.anchoredPosition.y > (rect.rect.height + maxY))
        {
            End();
            return;
        }
        var menuAction = InputHelper.GetMenuAction(0);
        if (menuAction == MenuAction.Submit || menuAction == MenuAction.Cancel)
        {
            End();
            return;
        }
    }

    /// <summary>
    /// Restoring the start position and disabling the component mean re-enabling it restarts the
    /// credits from the top, and OnEnable shows the text again.
    /// </summary>
    private void End()
    {
        Debug.Log("Credits scrolling ended!");
        creditsText.gameObject.SetActive(false);
        creditsText.transform.position = originalPos;
        this.enabled = false;
        if (OnCreditsOver != null)
        {
            OnCreditsOver();
        }
    }
}
