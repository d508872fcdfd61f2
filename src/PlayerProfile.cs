/*
 * A single profile save holding the quickstart flag and a string-to-string store named for Rewired
 * user data. It is loaded and saved under one fixed file name.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using SerializedData;
using TinyJSON;
using UnityEngine;

public class PlayerProfile : BaseData
{
    private const string defaultFilename = "PlayerProfile.sav";
    public readonly int version = 133;
    public bool doQuickstart = false;

    public Dictionary<string,string> rewiredUserDataStore = new Dictionary<string, string>();

    public PlayerProfile()
    {
    }

    public string GetDefaultFilename()
    {
        return defaultFilename;
    }

    public bool Save()
    {
        return SaveToFile(defaultFilename);
    }

    public static T Load<T>()
    {
        return LoadFromFile<T>(defaultFilename);
    }

    public static void LazyLoad(System.Action<PlayerProfile> onLoaded)
    {
        // Calls back immediately with the loaded profile.
        onLoaded(Load<PlayerProfile>());
    }
}
