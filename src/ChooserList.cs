/*
 * Moves focus up and down a list of Chooser components with player input. Only the selected
 * chooser is enabled and receives OnActivate, and a highlight moves onto it. This object is
 * shifted 2 units vertically with iTween whenever focus crosses index 0 or workshopIndex.
 */
using UnityEngine;

public class ChooserList : MonoBehaviour
{

	public Transform chooserHighlight;
	public Chooser[] choosers;
	public int chooserIndex = 0;
	public int workshopIndex = 5;

	private Vector3 originalPosition;
	private Vector3 lastDestination;
	private bool enableMove = true;
	protected int playerNumber;

	void Awake()
	{
		playerNumber = HackMenuPlayer.GetPlayerNumber(transform);
	}

	void Start()
	{
		originalPosition = transform.position;
		lastDestination = originalPosition;

		// Start enables only the starting chooser, without sending OnActivate to it.
		choosers[chooserIndex].enabled = true;
	}

	void Update()
	{
		var menuAction = InputHelper.GetMenuAction(playerNumber);
		if (menuAction == MenuAction.Up)
		{
			NextChooser(-1);
		}
		if (menuAction == MenuAction.Down)
		{
			NextChooser(1);
		}
	}

	/// <summary>
	/// Clamps at both ends rather than wrapping, so pressing up at index 0 stays at 0.
	/// </summary>
	void NextChooser(int direction)
	{
		int oldIndex = chooserIndex;
		chooserIndex += direction;
		if (chooserIndex < 0)
		{
			chooserIndex = 0;
		}
		else if (chooserIndex > choosers.Length - 1)
		{
			chooserIndex = choosers.Length - 1;
		}

		// Leaving index 0 moves up 2 and returning to it moves down 2; e.g. going from 0 to 1
		// shifts the object up.
		if (oldIndex == 0 && chooserIndex != 0)
		{
			MoveCamera(lastDestination, 1);
		}
		else if (oldIndex != 0 && chooserIndex == 0)
		{
			MoveCamera(lastDestination, -1);
		}

		// With workshopIndex 5, stepping from 4 to 5 moves up another 2, and stepping back from 5
		// to 4 moves down.
		if (oldIndex < workshopIndex && chooserIndex == workshopIndex)
		{
			MoveCamera(lastDestination, 1);
		}
		else if (oldIndex >= workshopIndex && chooserIndex < workshopIndex)
		{
			MoveCamera(lastDestination, -1);
		}

		SelectChoice(chooserIndex);
	}

	void EnableLoadout(bool e)
	{
		Vector3 newPos = originalPosition;
		if (e)
		{
			newPos += Vector3.up * 2f;
		}
		iTween.MoveTo(this.gameObject, newPos, 0.5f);
	}

	/// <summary>
	/// Builds on the last target rather than the current position, so moves made while a tween is
	/// running still add up exactly.
	/// </summary>
	void MoveCamera(Vector3 lastDestination, float direction)
	{
		Vector3 newDest = lastDestination;
		newDest += Vector3.up * 2f * direction;
		this.lastDestination = newDest;

		iTween.MoveTo(this.gameObject, newDest, 0.5f);
	}

	/// <summary>
	/// Every enabled chooser gets OnDeactivate before the chosen one gets OnActivate; both are sent
	/// with SendMessage, which requires a receiver.
	/// </summary>
	void SelectChoice(int index)
	{
		for (int i = 0; i < choosers.Length; i++)
		{
			if (choosers[i].enabled)
			{
				choosers[i].SendMessage("OnDeactivate");
				choosers[i].enabled = false;
			}

			if (i == index)
			{
				choosers[i].enabled = true;
				choosers[i].SendMessage("OnActivate");
				chooserHighlight.position = choosers[i].transform.position;
			}
		}
	}
}
