/*
 * Language picker. If a language is already saved, it loads the next scene at once. Otherwise it
 * builds one button per supported language name and focuses the first. On the first click it saves
 * the chosen code, fades to white, and after one second loads the loading scene when mods are on,
 * or else the title scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class LanguageMenu : MonoBehaviour
{
    public MenuController controller;
    public GUITemplateList buttonList;
    public TitleMenu titleMenu;
    public FullScreenTransition whiteOut;

    /// <summary>
    /// Keys for each possible language option.
    /// </summary>
    List<string> codes;

    /// <summary>
    /// Flag set once something has been clicked.
    /// </summary>
    bool clicked = false;

    void Awake()
    {
        // if the language is saved, skip the menu
        if (!string.IsNullOrEmpty(GameSettings.options.language))
        {
            GameLevel.LoadLevel(Application.loadedLevel + 1);
            return;
        }

        // By default, pick language codes of the best locale first
        codes = Localization.GetSupportedLanguages();

        string locale = GameSettings.Platform.GetSystemLocale();
        // Moves the system locale's code to the front: [en, fr, de] with locale de becomes [de,
        // en, fr]. A locale that is not supported leaves the order unchanged.
        int localeIndex = codes.IndexOf(locale);
        if (localeIndex >= 0)
        {
            string l = codes[localeIndex];
            codes.RemoveAt(localeIndex);
            codes.Insert(0, l);
        }

        List<string> names = Localization.GetSupportedLanguageNames();
        List<Hashtable> items = new List<Hashtable>();
        for (int i = 0; i < names.Count; i++)
        {
            Hashtable item = new Hashtable()
            {
                {"Text", names[i] },
            };
            items.Add(item);
        }

        buttonList.OnUpdateGUI(items);
        controller.currentControl = buttonList.GetButtonAt(0).transform;
    }

    public void OnButtonClicked(MenuButtonEvent buttonEvent)
    {
        // Further clicks are ignored, so the language is saved and the load started only once.
        if (clicked)
        {
            return;
        }
        clicked = true;

        string languageCode = codes[buttonEvent.buttonNumber];
        Debug.Log("Language menu selection: " + languageCode);
        GameSettings.options.SetLanguage(languageCode);
        GameSettings.options.Save();

        StartCoroutine(doLoad());
    }

    IEnumerator doLoad()
    {
        whiteOut.OnTransitionOut();
        yield return new WaitForSeconds(1.0f);
        if (GameSettings.options.mods)
        {
            GameLevel.LoadLevel("loading");
        }
        else
        {
            GameLevel.LoadLevel("title");
        }
    }
}
