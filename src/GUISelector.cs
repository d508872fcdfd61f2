/*
 * Holds parallel arrays of values and display names with one shared index. Value returns the
 * selected object, and UpdateGUI sends the matching name to the template under "Value".
 */
using UnityEngine;
using UnityEngine.UI;

public class GUISelector : MonoBehaviour
{
    public GUITemplate template;
    
    public object[] values;
    public string[] valueNames;
    
    private int currentValueIndex;

    public object Value {
        get { return values[currentValueIndex]; }
    }

    private void Start() {
    }

    private void UpdateGUI() {
        string valueString = valueNames[currentValueIndex];
        template.OnUpdateGUI(
            "Value",
            valueString
        );
    }
}
