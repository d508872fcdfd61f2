/*
 * Moves focus through a vertical stack of choosers, sliding this object up or down with each step
 * and playing a sound. NextChooser changes the index, MoveCamera tweens the position, and
 * SelectChoice sends focus messages so only the chosen chooser ends up focused, with the highlight
 * following it.
 */
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuList : MonoBehaviour
{
    public Transform chooserHighlight;
    public Transform[] choosers;
    public int chooserIndex;     // the current chooser that is focused on the GUI.

    public AudioClip moveSound;

    private bool enableMove = true;

    Vector3 originalPosition;
    Vector3 lastDestination;
    int playerNumber;

    void Awake()
    {
        playerNumber = HackMenuPlayer.GetPlayerNumber(transform);
        originalPosition = transform.position;	// store the original position of the camera point
        // lastDestination is the running target for MoveCamera, starting at the position recorded
        // here.
        lastDestination = originalPosition;
    }

    void Start()
    {

    }

    public void OnGUIFocus()
    {
        choosers[chooserIndex].SendMessage("OnGUIFocus");
    }

    public void DisableEmptyChoosers()
    {
        foreach (var chooserTransform in choosers)
        {
            var chooser = chooserTransform.GetComponent<Chooser>();
            if (chooser != null && chooser.choicePrefabs.Count == 0)
            {
                chooserTransform.gameObject.SetActive(false);
            }
        }
    }

    public void NextChooser(int direction)
    {
        // Changes the focus selection to the next Chooser.

        int index = chooserIndex + direction;
        // Out-of-range steps leave the index, camera and focus unchanged; there is no wrap-around.
        if (index < 0 || index >= choosers.Length)
        {
            return;
        }

        int lastIndex = chooserIndex;

        chooserIndex = index;

        if (chooserIndex > lastIndex)
        {
            MoveCamera(1f);
        }
        else if (chooserIndex < lastIndex)
        {
            MoveCamera(-1f);
        }

        SelectChoice(chooserIndex);
    }

    void EnableLoadout(bool e)
    {
        for (int i = 1; i < choosers.Length; i++)
        {
        }

        Vector3 destination = originalPosition;
        if (e)
            destination += Vector3.up * 2;

        iTween.MoveTo(gameObject, destination, .5f);
    }

    void MoveCamera(float direction)
    {
        // The new target builds on lastDestination rather than the current position, so stopping a
        // tween midway does not shift later stops: from y=0, two quick steps up aim at y=2 and
        // then y=4.
        Vector3 destination = lastDestination;
        destination += Vector3.up * 2 * direction;	// move up/down.
        lastDestination = destination;

        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, destination, .5f);
        GetComponent<AudioSource>().PlayOneShot(moveSound);
    }

    void SelectChoice(int index)
    {
        // Selects the specified chooser.

        for (int i = 0; i < choosers.Length; i++)
        {
            // Every chooser, the selected one included, loses focus first, and then the selected
            // one regains it.
            choosers[i].SendMessage("OnGUILoseFocus");

            if (i == index)
            {
                choosers[i].SendMessage("OnGUIFocus");

                // The highlight only moves to entries that carry a Chooser component.
                if (choosers[i].GetComponent<Chooser>() != null)
                {
                    if (chooserHighlight != null)
                    {
                        chooserHighlight.position = choosers[i].position;
                    }
                }
            }
        }
    }
}
