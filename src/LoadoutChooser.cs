/*
 * Moves a highlight between the child controls of a menu root in response to one player's menu
 * input. Each frame Update turns the action into a stick direction, picks the nearest other child
 * lying on that side of the current control, and slides the selected marker onto it. Cancel hands
 * control back to the enclosing MenuList.
 */
using UnityEngine;

public class LoadoutChooser : MonoBehaviour
{
	protected int playerNumber;	

	public Chooser selectedSlotChooser;
	public Chooser primaryWeaponChooser;
	public Chooser[] secondaryWeaponChoosers;
	public Chooser aeromodChooser;
	public TextMesh label_stats;
	public TextMesh label_cost;
	public TextMesh label_player_scrap;
	
	public Transform selected;
	public Transform root;
	public Transform currentControl;
	
	public Transform upExit;
	public Transform downExit;
	public Transform leftExit;
	public Transform rightExit;
	
	void Start()
	{
		// The player index is resolved once here, and Update reads input for that player only.
		playerNumber = HackMenuPlayer.GetPlayerNumber(transform);
	}
	
	void Update()
	{
		MenuAction action = InputHelper.GetMenuAction(playerNumber);
		
		// Falls back to the first child of root, so root needs at least one child before the first
		// Update.
		if (currentControl == null)
			currentControl = root.GetChild(0);
		
		Transform nextControl = null;
		
		if (action == MenuAction.Cancel)
			TryExit();

		// Cancel and every other non-directional action become a zero stick, which no candidate
		// can match, so the search returns null and the highlight stays put.
		if (action != MenuAction.None)
			nextControl = FindNextControl(action, currentControl, root);
		
		if (nextControl != null)
		{
			currentControl = nextControl;
			selected.position = new Vector3(nextControl.position.x, nextControl.position.y, selected.position.z);
		}
	}
	
	void TryExit()
	{
		GetComponentInParent<MenuList>().NextChooser(-1);
	}
	
	public Transform FindNextControl(MenuAction action, Transform currentControl, Transform controlRoot)
	{
		Vector2 menuStick = Vector2.zero;
		
		if (action == MenuAction.Up)
			menuStick.y = +1f;
		else if (action == MenuAction.Down)
			menuStick.y = -1f;
		else if (action == MenuAction.Right)
			menuStick.x = +1f;
		else if (action == MenuAction.Left)
			menuStick.x = -1f;
		
		return FindNextControl(menuStick, currentControl, controlRoot);
	}
		
	public Transform FindNextControl(Vector2 menuStick, Transform currentControl, Transform controlRoot)
	{
		Transform bestChoice = null;
		float bestDistance = Mathf.Infinity;
		
		foreach (Transform potentialChoice in controlRoot)
		{
			if (potentialChoice == currentControl)
				continue;
			
			Vector3 toChoice = potentialChoice.position - currentControl.position;

			float distance = toChoice.sqrMagnitude;
			
			// A candidate qualifies if it lies on the pressed side along the pressed axis,
			// whatever its offset on the other axis, and the nearest one by squared distance wins.
			// Mathf.Sign treats zero as positive, so a control at the same x counts as lying to
			// the right.
			if (distance < bestDistance)
			if ( (menuStick.x != 0f && Mathf.Sign(toChoice.x) == Mathf.Sign(menuStick.x)) ||
			     (menuStick.y != 0f && Mathf.Sign(toChoice.y) == Mathf.Sign(menuStick.y)))
			{
			 	bestDistance = distance;
				bestChoice = potentialChoice;	
			}
		}
		
		return bestChoice;
	}
	
	public void OnActivate()
	{
	}
	
	public void Submit()
	{
	}
}
