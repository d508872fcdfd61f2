/*
 * Translates its own object's text from a configured key when it starts, and Reset applies it
 * again. Objects with an empty key are left alone at start.
 */
using UnityEngine;

[AddComponentMenu("Localization/Localizer")]
public class Localizer : MonoBehaviour
{
    /* ----------------------------
     * PUBLIC
     * ----------------------------*/
    public string key;

    void Start()
    {
        if (!string.IsNullOrEmpty(key))
        {
            Reset();
        }
    }

    public void Reset()
    {
        SetText(key);
    }

    public void SetText(string keyName)
    {
        // In player builds with no language option chosen, the sentinel key is shown instead of a
        // translation.
        if (!Application.isEditor && string.IsNullOrEmpty(GameSettings.options.language))
        {
            keyName = Localization.errorKey;
        }
        Localization.TryTranslate(gameObject, keyName);
    }
}
