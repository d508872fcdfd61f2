/*
 * At Awake, shows the keyboard icon when no controller is connected and the button icon otherwise,
 * deactivating the other one.
 */
using UnityEngine;

public class InputIconTransform : MonoBehaviour
{
    public Transform buttonIcon;
    public Transform keyboardIcon;

    void Awake()
    {
        bool keyboardMode = InputHelper.ControllerCount < 1;
        buttonIcon.gameObject.SetActive(!keyboardMode);
        keyboardIcon.gameObject.SetActive(keyboardMode);
    }
}
