/*
 * Keeps a list of localization JSON files and language codes, loads a language into a key-to-text
 * dictionary, and applies translations to scene objects. A language is read from a built-in
 * TextAsset in GameSettings if one exists, otherwise from the first registered file path ending in
 * "code.localization.json". SetLanguage must succeed before Get returns translations. Until then
 * Get logs an error and returns the key. Lookups fall back to the English dictionary and then to
 * the key itself.
 */
using System.Collections.Generic;
using System.IO;
using SerializedData;
using UnityEngine;
using UnityEngine.UI;

public static class Localization
{
    /* ----------------------------
     * PUBLIC
     * ----------------------------*/
    public static bool IsLanguageLoaded => loaded;
    /// <summary>
    /// Null and empty entries are skipped because AddLocalizationFile would call EndsWith on them.
    /// Duplicate paths are registered again.
    /// </summary>
    public static void AddLocalizationFiles(List<string> pathList)
    {
        if (pathList != null)
        {
            for (int i = 0; i < pathList.Count; i++)
            {
                if (!string.IsNullOrEmpty(pathList[i]))
                {
                    AddLocalizationFile(pathList[i]);
                }
            }
        }
    }

    public static void AddLocalizationFile(string path)
    {
        // Only the file name suffix is checked here. Whether the file exists is first discovered
        // when LoadLanguage reads it.
        if (!path.EndsWith(extension))
        {
            Debug.LogError("Invalid localization file: .localization.json");
            Prompt.Print("Invalid localization file: .localization.json");
        }
        else
        {
            localizationFilePaths.Add(path);
        }
    }
    public static List<string> GetSupportedLanguages()
    {
        for (int i = 0; i < localizationFilePaths.Count; i++)
        {
            string path = localizationFilePaths[i];

            // The code is the file name with the extension removed, so "mods/xx.localization.json"
            // yields "xx".
            string code = System.IO.Path.GetFileName(path).Replace(extension, string.Empty);

            if (!codes.Contains(code))
			    codes.Add(code);
        }
        // Returns the shared static list itself, so codes from file paths stay in it and a caller
        // that changes the list changes it for every later check.
        return codes;
    }
    public static List<string> GetSupportedLanguageNames()
    {
        var names = new List<string>();
        var codes = GetSupportedLanguages();
        foreach (var code in codes)
        {
            // Each language is loaded in full just to read its display name. Languages that fail
            // to parse are skipped, so the names list can be shorter than the codes list.
            var language = LoadLanguage(code);
            if (language != null)
            {
                // The Dictionary indexer throws KeyNotFoundException when a file lacks
                // "language_name".
                var name = language["language_name"];
                names.Add(name);
            }
        }
        return names;
    }

    public static bool HasLanguage(string code)
    {
        // Checks a built-in resource named from internalFileFormat first, then the registered
        // paths by suffix.
        var internalPath = string.Format(internalFileFormat, code);
        var local = GameResources.Load(internalPath, ".prefab") as GameObject;
        if (local != null)
        {
            return true;
        }
        for (int i = 0; i < localizationFilePaths.Count; i++)
        {
            string path = localizationFilePaths[i];
            if (path.EndsWith(code + extension))
            {
                return true;
            }
        }
        return false;
    }

    private static TextAsset GetTextAsset(string code)
    {
        var internalPath = string.Format(internalFileFormat, code);
        TextAsset textAsset = null;
        // Matched by asset name, such as "fr.localization" for "fr". Returns null when
        // GameSettings has no such asset.
        foreach (var local in GameSettings.Instance.localizations)
        {
            if (local.name == internalPath)
            {
                textAsset = local;
                break;
            }
        }
        return textAsset;
    }
    private static Dictionary<string, string> LoadLanguage(string code)
    {
        var internalPath = string.Format(internalFileFormat, code);
        var jsonString = string.Empty;
        var textAsset = GetTextAsset(code);
        // A built-in asset takes priority over any registered file with the same code.
        if (textAsset != null)
        {
            jsonString = textAsset.text;
        }
        else
        {
            for (int i = 0; i < localizationFilePaths.Count; i++)
            {
                string path = localizationFilePaths[i];
                if (path.EndsWith(code + extension))
                {
                    jsonString = Utils.LoadTextFile(path);
                    break;
                }
            }
        }

        // The error is only logged and parsing is still attempted. Any exception from
        // BaseData.Load turns into a null result.
        if (jsonString == string.Empty)
        {
            Debug.LogError("Localization file not found and no mod found: " + internalPath);
        }

        try
        {
            var dict = BaseData.Load<Dictionary<string, string>>(jsonString);
            return dict;
        }
        catch (System.Exception)
        {
            Debug.LogError("Couldn't load language, corrupted json? code: " + code);
            return null;
        }
    }

    // Set t language by code (e.g "es", like in the file name). Returns true if successfully set.
    public static bool SetLanguage(string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            Debug.LogError("Localization: Tried to set null language code");
            return false;
        }

        if (!Localization.GetSupportedLanguages().Contains(code))
        {
            Debug.LogError("Localization: Tried to set unsupported language: " + code);
            return false;
        }


        // currentLanguage changes before loading. If the load fails, data becomes null and Get
        // goes back to returning keys.
        currentLanguage = code;

        if (fallbackData == null)
        {
            // The fallback dictionary is loaded once and kept across language changes.
            LoadFallbackLanguage();
        }

        data = LoadLanguage(code);
        if (data == null)
        {
            return false;
        }
        Debug.Log(string.Format("successfully loaded localization for {0} entries: {1}", code, data.Count));
        loaded = true;
        return true;
    }

    static void LoadFallbackLanguage()
    {
        var textAsset = GetTextAsset(fallbackLanguage);
        // The fallback language needs a built-in TextAsset, because no file path is consulted
        // here.
        var json = textAsset.text;
        fallbackData = BaseData.Load<Dictionary<string, string>>(json);
    }

    public static bool ContainsKeyInCurrentLanguage(string key)
    {
        // Reports true while nothing is loaded, so TryTranslate does not swap fonts before a
        // language is set.
        if (data == null)
        {
            return true;
        }
        return data.ContainsKey(key);
    }

    // Get the value of a key (in the current language).
    public static string Get(string key)
    {
        if (data == null)
        {
            Debug.LogError("Localization not initialized!");
            return key;
        }

        // The sentinel passes through unchanged so Localizer can show it when no language option
        // is set.
        if (key == Localization.errorKey)
        {
            return errorKey;
        }

        try
        {
            // For example, if "menu_play" is missing in "es" but present in English, the English
            // text is returned. If it is missing in both, or the fallback dictionary was never
            // loaded, the inner catch returns the key itself.
            return data[key];
        }
        catch (KeyNotFoundException)
        {
            try
            {
                try
                {
                    return fallbackData[key];
                }
                catch
                {
                    return key;
                }
            }
            catch (KeyNotFoundException)
            {
                return string.Format("ERROR: key '{0}' not found.", key);
            }
        }
    }
    public static string GetPlural(string key, int amount)
    {
        // Only exactly 1 is singular. An amount of 0 or a negative amount reads key + "s", so
        // ("coin", 0) looks up "coins".
        if (amount == 1)
        {
            return Get(key);
        }

        return Get(key + "s");
    }

    public static void TranslateScene()
    {
        // Only objects tagged "Localized" are touched, and each must carry a TextMesh to be
        // translated by the overload below.
        List<GameObject> localizedObjects = new List<GameObject>(GameObject.FindGameObjectsWithTag("Localized"));

        foreach (GameObject gameObject in localizedObjects)
        {
            TryTranslate(gameObject);
        }
    }

    // Gameobject must have a TextMesh component; its text is used as the key.
    public static void TryTranslate(GameObject gameObject)
    {
        var textMesh = gameObject.GetComponent(typeof(TextMesh)) as TextMesh;
        if (textMesh != null)
        {
            // The key is whatever text the mesh holds at call time.
            TryTranslate(gameObject, textMesh.text);
        }
    }

    public static void TryTranslate(GameObject gameObject, string keyName)
    {
        string translatedText = Get(keyName);

        // A key absent from the current language is shown from the fallback or as the raw key, so
        // the font is swapped for those languages.
        if (!ContainsKeyInCurrentLanguage(keyName))
        {
            SetFont(gameObject);
        }

        // Only the first text component found gets the translation, checked in the order UI Text,
        // TextMesh, then TMP_Text.
        var uiText = gameObject.GetComponent<Text>();
        if (uiText != null)
        {
            uiText.text = translatedText;
            return;
        }

        var mesh = gameObject.GetComponent<TextMesh>();
        if (mesh != null)
        {
            mesh.text = translatedText;
            return;
        }

        var proText = gameObject.GetComponent<TMPro.TMP_Text>();
        if (proText != null)
        {
            proText.text = translatedText;
            return;
        }
    }

    // Used to set a font for certain languages per text
    public static void SetFont(GameObject gameObject)
    {
        // Applies to "zh", "ja" and "ru" only. TMP_Text components keep their font.
        if (currentLanguage == "zh" || currentLanguage == "ja" || currentLanguage == "ru")
        {
            // UI Text
            var uiText = gameObject.GetComponent<Text>();
            if (uiText != null)
            {
                uiText.font = GameSettings.Instance.fallbackFont;
            }
            // 3D Text
            var mesh = gameObject.GetComponent<TextMesh>();
            if (mesh != null)
            {
                mesh.font = GameSettings.Instance.fallbackFont;
            }
        }
    }

    const string codeEnglish = "en";
    const string codeSpanish = "es";
    const string codePortuguese = "pt";
    const string codeFrench = "fr";
    const string codeGerman = "de";
    const string codeJapanese = "ja";
    const string codeItalian = "it";
    const string codeKorean = "ko";
    const string codeRussian = "ru";
    const string codeTraditionalChinese = "tw";
    const string codeSimplifiedChinese = "zh";

    public const string extension = ".localization.json";

    //NOTE: make sure these are lowercase
    private static readonly List<string> codes =new List<string>
         { codeEnglish
         , codeFrench
         , codeGerman
         , codeSpanish
         , codeItalian
         , codePortuguese
         , codeRussian
         , codeSimplifiedChinese
         , codeTraditionalChinese
         , codeJapanese
         , codeKorean
         };


    public static string currentLanguage = codeEnglish;
    public static string fallbackLanguage = codeEnglish;

    /// <summary>
    /// A sentinel key, not a translation. Get returns it unchanged.
    /// </summary>
    public const string errorKey = "@localization not loaded@";
    // dictionary of all keys and translations (in current language)
    private static Dictionary<string, string> data;
    private static Dictionary<string, string> fallbackData;

    private static readonly string internalFileFormat = "{0}.localization";
    private static List<string> localizationFilePaths = new List<string>();

    /// <summary>
    /// Set only by a successful SetLanguage.
    /// </summary>
    private static bool loaded = false;
}
