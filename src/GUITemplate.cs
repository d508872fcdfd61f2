using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Binds each key to the child of the same name (at any depth): strings and numbers go to its text
// (UI Text, TMP text or TextMesh), floats fill its bar, and "name.SetActive()" shows or hides it.
public class GUITemplate : MonoBehaviour
{
    const string SetActiveSuffix = ".SetActive()";

    public void OnUpdateGUI(Hashtable data)
    {
        foreach (DictionaryEntry entry in data)
        {
            OnUpdateGUI((string)entry.Key, entry.Value);
        }
    }

    public void OnUpdateGUI(string key, object value)
    {
        if (key.EndsWith(SetActiveSuffix))
        {
            Transform target = GetBinding(key.Substring(0, key.Length - SetActiveSuffix.Length));
            if (target != null)
                target.gameObject.SetActive((bool)value);
            return;
        }

        // Keys this template has no child for are skipped.
        Transform binding = GetBinding(key);
        if (binding == null)
            return;

        if (value is float)
        {
            // A UI bar (GUIFillBar) or a bar scaled along x, as Telemetry.UpdateBar does.
            GUIFillBar bar = binding.GetComponent<GUIFillBar>();
            if (bar != null)
                bar.value = (float)value;
            else
                Telemetry.UpdateBar(binding, (float)value);
            return;
        }

        SetText(GetBindingTarget(key), Convert.ToString(value));
    }

    public Transform GetBinding(string key)
    {
        return Utils.FindInHierarchy(transform, key);
    }

    // The text component of the bound child, or null.
    public Component GetBindingTarget(string key)
    {
        Transform binding = GetBinding(key);
        if (binding == null)
            return null;

        Component target = binding.GetComponent<Text>();
        if (target == null)
            target = binding.GetComponent<TMP_Text>();
        if (target == null)
            target = binding.GetComponent<TextMesh>();
        return target;
    }

    static void SetText(Component target, string text)
    {
        if (target is Text)
            ((Text)target).text = text;
        else if (target is TMP_Text)
            ((TMP_Text)target).text = text;
        else if (target is TextMesh)
            ((TextMesh)target).text = text;
    }
}
