using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Builds one button per entry from the inactive template child; each entry fills its copy (e.g.
// "Text"). A MenuController listing this object moves through the buttons in order.
public class GUITemplateList : MonoBehaviour
{
    public GUITemplate template;

    List<GUITemplate> buttons = new List<GUITemplate>();

    public void OnUpdateGUI(List<Hashtable> items)
    {
        foreach (GUITemplate button in buttons)
        {
            Destroy(button.gameObject);
        }
        buttons.Clear();

        foreach (Hashtable item in items)
        {
            GUITemplate button = Instantiate(template, transform);
            button.gameObject.SetActive(true);
            button.OnUpdateGUI(item);
            buttons.Add(button);
        }
    }

    public GUITemplate GetButtonAt(int index)
    {
        return buttons[index];
    }
}
