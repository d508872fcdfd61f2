/*
 * Option selector over the supported languages, starting at the saved language. When it finishes
 * on a different language, it stores that language and flags the options menu to restart the scene
 * on close.
 */
using UnityEngine;

public class LanguageSelector : Selector
{
    protected override void Init()
    {
        keys = Localization.GetSupportedLanguages();
        displayKeys = Localization.GetSupportedLanguageNames();
        Key = GameSettings.options.language;
    }

    protected override void OnFinished()
    {
        string langScriptKey = keys[currentKeyIndex];
        if (langScriptKey != Localization.currentLanguage)
        {
            GameSettings.options.SetLanguage(langScriptKey);
            FindObjectOfType<OptionsMenu>().restartSceneWhenClosed = true;
        }
    }
}
