using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Moves a cursor over a list of buttons, either linearly or as a grid that is gridSize.x columns
/// wide, from the menu input of its player. Submit goes to the current button (UI submit event and
/// "OnGUISubmit") and to eventReceiver ("OnButtonClicked"); cancel goes to eventReceiver.
/// </summary>
public class MenuController : MonoBehaviour
{
    public MenuAction nextAction = MenuAction.Down;
    public MenuAction previousAction = MenuAction.Up;

    public Transform eventReceiver;
    public MenuController subMenu;
    public RectTransform menuCursor;
    public float basicTweenTime;
    public List<RectTransform> buttons;

    public bool gridMenu;
    public Vector2 gridSize;

    // Set in the inspector, or by the parent's subMenu. TitleMenu goes back to it.
    public MenuController parentMenu;

    // Raised with the new current button whenever the cursor lands on one.
    public event Action<Transform> onControlSelected;

    protected List<GUIMenuOption> currentOptionList;
    protected List<RectTransform> currentButtonList = new List<RectTransform>();
    protected int currentMenuIndex = 0;
    protected ToggleGroup toggleGroup;
    protected GUIMenuScroller scroller;
    protected bool isFocused = false;
    protected bool renderButtons = true;
    protected bool resetInput;
    protected int playerNumber;


    // API public

    public RectTransform CurrentButton {
        get {
            // After clamping on an empty list the index is -1, so this returns null.
            if (currentButtonList.Count > 0 && currentMenuIndex >= 0) {
                return currentButtonList[currentMenuIndex];
            }
            else {
                return null;
            }
        }
    }

    public Transform currentControl {
        get { return this.CurrentButton; }

        set {
            // Menus set this in Awake, before Start has built the list.
            if (!this.currentButtonList.Contains(value as RectTransform)) {
                this.RefreshButtonList();
            }
            this.CurrentIndex = this.currentButtonList.IndexOf(value as RectTransform);
        }
    }

    public List<RectTransform> CurrentButtonList {
        get { return currentButtonList; }
    }

    public int CurrentIndex {
        get { return this.currentMenuIndex; }

        // Assigning an index clamps it, moves the cursor with a tween and turns the new button's
        // toggle on.
        set {
            this.currentMenuIndex = value;
            this.ChooseCurrentMenuIndex();
        }
    }

    // Unity API
    private void Start() {
        // The toggle group and scroller must be fetched before UpdateMenu, because
        // RefreshButtonList and the scrollbar check use them.
        this.toggleGroup = this.GetComponent<ToggleGroup>();
        this.scroller = this.GetComponent<GUIMenuScroller>();
        this.playerNumber = HackMenuPlayer.GetPlayerNumber(this.transform);

        // Keeps a control chosen before Start (currentControl set in Awake).
        this.UpdateMenu(false);
    }

    private void OnEnable() {
        // Selector and ListSelector hand input back on the same press that closes them.
        this.resetInput = true;
    }

    // Read after the Update of the controls, so a control that takes over input on submit
    // (Selector, ListSelector) doesn't get the same press.
    private void LateUpdate() {
        if (this.resetInput) {
            this.resetInput = false;
            return;
        }

        MenuAction menuAction = InputHelper.GetMenuAction(this.playerNumber);
        if (menuAction != MenuAction.None) {
            this.HandleMenuAction(menuAction);
        }
    }

    // Takes input again from the next frame, so the press that gave focus isn't read here.
    public virtual void OnGUIFocus() {
        this.enabled = true;
        this.resetInput = true;
        this.isFocused = true;
        this.UpdateToggle(true);
        
        if (!this.gameObject.activeSelf) {
            this.gameObject.SetActive(true);
        }

        if (this.menuCursor != null) {
            this.menuCursor.gameObject.SetActive(true);
        }

    }

    public virtual void OnGUILoseFocus() {
        this.enabled = false;
        this.isFocused = false;
        this.UpdateToggle(false);

        if (this.menuCursor != null) {
            this.menuCursor.gameObject.SetActive(false);
        }
    }

    public void UpdateMenu(bool resetIndex = true) {
        if (resetIndex) {
            this.currentMenuIndex = 0;
        }

        if (this.subMenu != null) {
            // Links the submenu back to this menu.
            this.subMenu.parentMenu = this;
        }

        // When renderButtons is false, the existing button list is kept as it is.
        if (this.renderButtons) {
            RefreshButtonList();
        }
        
        // Keeps the index valid after the list shrinks. An empty list gives -1, and the cursor
        // move then logs an error if a cursor is set.
        if (currentMenuIndex >= currentButtonList.Count) {
            currentMenuIndex = currentButtonList.Count - 1;
        }

        this.MoveCursorTo(this.CurrentButton, false);

        this.UpdateToggle(this.isFocused);
        if (this.scroller != null) {
            // The scrollbar is shown only when there are more buttons than maxVisibleItems.
            if (this.currentButtonList.Count <= this.scroller.maxVisibleItems) {
                this.scroller.scroll.verticalScrollbar.gameObject.SetActive(false);
            } else {
                this.scroller.scroll.verticalScrollbar.gameObject.SetActive(true);
            }
        }
    }

    private void RefreshButtonList()
    {
        currentButtonList.Clear();

        // Null entries are skipped. A GUITemplateList is activated first so that its children
        // count as active, and then its active direct children are added in place of the list
        // itself.
        foreach (var button in buttons) {
            if (button == null) {
                continue;
            }

            var templateList = button.GetComponent<GUITemplateList>();

            if (templateList != null) {
                templateList.gameObject.SetActive(true);
                var includedButtons = templateList.GetComponent<RectTransform>();

                foreach (RectTransform it in includedButtons) {
                    if (it.gameObject.activeInHierarchy && it.gameObject.activeSelf) {
                        ConnectToggle(it);
                        currentButtonList.Add(it);
                    }
                }
            }
            // regular button, just add
            else {
                if (button.gameObject.activeInHierarchy && button.gameObject.activeSelf) {
                    ConnectToggle(button);
                    currentButtonList.Add(button);
                }
            }
        }
    }

    public virtual void Next() {
        // In a grid, Next does nothing on the last column. Example: with 3 columns, index 5 (5 % 3
        // = 2) stays put.
        if (this.gridMenu && this.currentMenuIndex % this.gridSize.x ==this.gridSize.x - 1f) {
            return;
        }

        int previousIndex = this.currentMenuIndex;
        this.currentMenuIndex ++;
        
        // Skips inactive buttons. If every later button is inactive, the previous index is
        // restored.
        while(this.currentMenuIndex < this.currentButtonList.Count && !this.CurrentButton.gameObject.activeInHierarchy) {
            this.currentMenuIndex ++;
            if(this.currentMenuIndex >= this.currentButtonList.Count) {
                this.currentMenuIndex = previousIndex;
                break;
            }
        }

        this.ChooseCurrentMenuIndex();
    }
    
    public virtual void Previous() {
        if(this.gridMenu) {
            int row = this.currentMenuIndex / (int)this.gridSize.x;
            // In a grid, Previous does nothing on the first column. Example: with 3 columns, index
            // 3 stays put.
            if (this.currentMenuIndex == row * this.gridSize.x) {
                return;
            }
        }
        
        int i = this.currentMenuIndex;
        this.currentMenuIndex--;
        // Skips inactive buttons going backwards, but stops at index 0 whether or not that button
        // is active.
        while(this.currentMenuIndex > 0 && !this.CurrentButton.gameObject.activeInHierarchy) {
            this.currentMenuIndex --;
            if(this.currentMenuIndex < 0) {
                this.currentMenuIndex = i;
                break;
            }
        }

        this.ChooseCurrentMenuIndex();
    }

    public virtual void Up() {
        if(this.gridMenu) {
            // Moves one row up. Going past the top clamps to index 0, so with 3 columns, index 1
            // ends at 0. Non-grid menus ignore this call.
            this.currentMenuIndex -= (int)this.gridSize.x;
        
            this.ChooseCurrentMenuIndex();
        }
    }

    public virtual void Down() {
        if(this.gridMenu) {
            // Moves one row down. Going past the end clamps to the last button.
            this.currentMenuIndex += (int)this.gridSize.x;
        
            this.ChooseCurrentMenuIndex();
        }
    }

    protected void ChooseCurrentMenuIndex() {
        // With an empty list, Mathf.Clamp(…, 0, -1) yields -1.
        this.currentMenuIndex = Mathf.Clamp(this.currentMenuIndex, 0, this.currentButtonList.Count - 1);

        this.MoveCursorTo(this.CurrentButton);

        // Turns the toggle on regardless of whether this menu is focused.
        this.UpdateToggle(true);

        if (this.CurrentButton != null && this.onControlSelected != null) {
            this.onControlSelected(this.CurrentButton);
        }
    }

    public void HandleMenuAction(MenuAction menuAction) {
        // Built before any move, so the event carries the index as it was when the action arrived.
        MenuButtonEvent menuEvent = new MenuButtonEvent(this.gameObject.name, currentMenuIndex);

        // A control can name its neighbour for a direction.
        NextMenuControl nextControl = this.CurrentButton != null ? this.CurrentButton.GetComponent<NextMenuControl>() : null;
        if (nextControl != null && nextControl.GetNextControl(menuAction) != null) {
            this.currentControl = nextControl.GetNextControl(menuAction);
            return;
        }

        // In non-grid menus, Left and Right also nudge a slider in the current button by 0.1.
        // Dispatch below still runs afterwards.
        if (!this.gridMenu && this.CurrentButton != null) {
            Slider slider = this.CurrentButton.GetComponentInChildren<Slider>();
            if (slider != null) {
                float changeStep = 0.1f;
                if (menuAction == MenuAction.Right) {
                    slider.value += changeStep;
                }
                if (menuAction == MenuAction.Left) {
                    slider.value -= changeStep;
                }
            }
        }

        bool gridRowMove = this.gridMenu && (menuAction == MenuAction.Up || menuAction == MenuAction.Down);
        if (!gridRowMove && menuAction == this.previousAction) {
            this.Previous();
        }
        else if (!gridRowMove && menuAction == this.nextAction) {
            this.Next();
        }
        else if (menuAction == MenuAction.Submit) {
            this.Submit(menuEvent);
        }
        else if (menuAction == MenuAction.Cancel) {
            if (this.eventReceiver != null) {
                this.eventReceiver.SendMessage("OnCancelClicked", menuEvent, SendMessageOptions.DontRequireReceiver);
            }
        }
        else if (menuAction == MenuAction.AltAction) {
            // e.g. GUISlotAssigner beside this menu clears the current slot.
            this.gameObject.SendMessage("OnGUIAltAction", SendMessageOptions.DontRequireReceiver);
        }

        // In a grid menu, Up and Down move by a row only, even when they are also the
        // next/previous actions.
        if(this.gridMenu) {
            if(menuAction == MenuAction.Up) {
              this.Up(); 
            } else if(menuAction == MenuAction.Down) {
                this.Down();
            }
        }
    }

    private void Submit(MenuButtonEvent menuEvent) {
        RectTransform button = this.CurrentButton;
        if (button != null) {
            // UI widgets get the submit event (Button.onClick, Toggle); Selector, ListSelector and
            // GUIControl get "OnGUISubmit".
            ExecuteEvents.Execute(button.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            button.SendMessage("OnGUISubmit", SendMessageOptions.DontRequireReceiver);
        }

        // Menus without a list handler (TitleMenu's) leave eventReceiver empty.
        if (this.eventReceiver != null) {
            this.eventReceiver.SendMessage("OnButtonClicked", menuEvent);
        }
    }

    private void OnButtonClicked(MenuButtonEvent menuEvent){
        Debug.Log("clicked " + menuEvent.ToString());
        // Keeps the cursor index in step with a button clicked elsewhere.
        this.currentMenuIndex = menuEvent.buttonNumber;
    }

    private void UpdateToggle(bool enable) {
        // Toggles mark the cursor only in menus with a ToggleGroup; elsewhere they are options
        // (OptionsMenu) and are left to the player.
        if (this.toggleGroup == null) {
            return;
        }

        if (this.CurrentButton != null) {
            var toggle = this.CurrentButton.GetComponentInChildren<Toggle>();

            if (toggle != null) {
                toggle.isOn = enable;
            }
        }
    }
    
    private void ConnectToggle(RectTransform toggleRoot)
    {
      // Without a ToggleGroup on this object, button toggles are left independent.
      if(toggleGroup == null) {
          return;
      }

      var toggle = toggleRoot.GetComponentInChildren<Toggle>();
      if(toggle != null)
      {
          toggle.group = toggleGroup;
      }
    }

    public void MoveCursorTo(RectTransform menuItem, bool doTween = true)
    {
        // The scroller is centred even when there is no cursor to move.
        if (this.scroller != null) {
            this.scroller.CenterToItem(menuItem);
        }

        if(this.menuCursor == null) {
            return;
        }

        if(menuItem == null) {
            Debug.LogError("Tried to move the cursor to a null menuItem on menu: " + this.gameObject.name);
            return;
        }

        var targetPosition = GetMenuCursorWorldPosition(menuItem);

        // Tweens only when requested and basicTweenTime is positive; otherwise the cursor jumps
        // straight there.
        if(doTween && this.basicTweenTime > 0.0f) {
            iTween.MoveTo(this.menuCursor.gameObject, targetPosition, this.basicTweenTime);
        }else {
            menuCursor.position = targetPosition;
        }
    }

    public static Vector2 GetMenuCursorWorldPosition(RectTransform menuItem)
    {
        if (menuItem == null) {
            return Vector2.zero;
        }

        Vector3 offset = menuItem.position;
        var parentCanvas = menuItem.transform.root;

        // Aligns the cursor to the item's left edge and vertical centre, using the root's scale.
        // Example: width 200, pivot x 0.5, scale 1 gives -100.
        offset.x += menuItem.sizeDelta.x * parentCanvas.localScale.x * (-menuItem.pivot.x);
        offset.y += menuItem.sizeDelta.y * parentCanvas.localScale.y * (0.5f - menuItem.pivot.y);

        return offset;
    }

}

[Serializable]
public class GUIMenuOption {

    public RectTransform button;
    public string message;
    public MenuController subMenu;

    /// <summary>
    /// Copy constructor
    /// </summary>
    public GUIMenuOption(GUIMenuOption copy) {
        this.button = copy.button;
        this.message = copy.message;
        this.subMenu = copy.subMenu;
    }
}
