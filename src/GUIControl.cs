using UnityEngine;

// A menu control: when the MenuController submits it, sends 'message' with 'argument' to
// 'recipient' (e.g. "ActivateSlotChooser" with the slot number to the GUISlotAssigner).
public class GUIControl : MonoBehaviour
{
    public Transform recipient;

    public string message;

    // Also read by the menu, e.g. the slot number of a loadout slot.
    public string argument;

    void OnGUISubmit()
    {
        // A control without a message only carries its argument.
        if (string.IsNullOrEmpty(message))
            return;

        // An empty argument sends with no parameter, as SendMessage does.
        if (string.IsNullOrEmpty(argument))
            recipient.gameObject.SendMessage(message);
        else
            recipient.gameObject.SendMessage(message, argument);
    }
}
