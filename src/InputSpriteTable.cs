/*
 * Asset that maps input key names to sprites for one input platform. GetSprite returns the first
 * entry whose key matches exactly, or logs an error and returns null.
 */
using UnityEngine;

[System.Serializable]
public class InputSprite
{
    public Sprite sprite;
    public string key;
}

public class InputSpriteTable : ScriptableObject
{
    public InputPlatform platform;
    public System.Collections.Generic.List<InputSprite> inputSprites;

    public Sprite GetSprite(string key)
    {
        foreach (InputSprite s in inputSprites)
        {
            if (s.key != key)
            {
                continue;
            }
            return s.sprite;
        }
        Debug.LogErrorFormat("InputSpriteTable: no such input key '{0}'", key);
        return null;
    }
}
