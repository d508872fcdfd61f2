/*
 * Static uGUI helpers. They select objects through the current EventSystem, scroll a ScrollRect so
 * the selected child is in view, and wire explicit button navigation.
 */
using UnityEngine;
using UnityEngine.UI;


public static class UIHelper {
	public static void Select(GameObject obj) {
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(obj);
	}
	
	public static void ScrollToObject(ScrollRect scrollRect) {
		// Reads the currently selected object, so something must be selected.
		RectTransform scroll = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform> ();
		scrollRect.content.localPosition = GetSnapToPositionToBringChildIntoView (scrollRect, scroll);
	}

	public static Vector2 GetSnapToPositionToBringChildIntoView(ScrollRect instance, RectTransform child, bool ignoreX=true, bool ignoreY=false)
	{   
		// Forces a layout pass so the positions read below are up to date.
		Canvas.ForceUpdateCanvases();
		Vector2 viewportLocalPosition = instance.viewport.localPosition;
		Vector2 childLocalPosition = child.localPosition;
		Vector2 result = instance.content.localPosition;

		if (!ignoreX) {
			result.x = 0 - (viewportLocalPosition.x + childLocalPosition.x);
		}
		
		if (!ignoreY) {
			// The content moves opposite to the child's offset. For example, viewport y 0 and
			// child y -300 give content y 300, lifting the child to the top. X is ignored by
			// default.
			result.y = 0 - (viewportLocalPosition.y + childLocalPosition.y);
		}

		return result;
	}
	
	public static void ConnectButtonNavigation(RectTransform buttonTransform, RectTransform previous, RectTransform next) {
		// Previous and next map to up and down; left and right are left empty.
		ConnectButtonNavigation (buttonTransform, previous, next, null, null);
	}
	
	public static void ConnectButtonNavigation(RectTransform buttonTransform, RectTransform up, RectTransform down, RectTransform left, RectTransform right) {
		Selectable button = buttonTransform.GetComponent<Selectable> ();
		if (button != null) {
			// Only buttons already in Explicit mode are rewired; others keep their navigation.
			if (button.navigation.mode == Navigation.Mode.Explicit) {
				Navigation nav;
				// A fresh Navigation replaces all four links, so any direction passed as null ends
				// up with no target.
				nav = new Navigation ();
				nav.mode = Navigation.Mode.Explicit;
				
				if (up != null) {
					nav.selectOnUp = up.GetComponent<Selectable> ();
				}
				
				if (down != null) {
					nav.selectOnDown = down.GetComponent<Selectable> ();
				}
				
				if (left != null) {
					nav.selectOnLeft = left.GetComponent<Selectable> ();
				}
				
				if (right != null) {
					nav.selectOnRight = right.GetComponent<Selectable> ();
				}
				
				button.navigation = nav;
			}
		}
	}
}
