/*
 * Keeps kill statistics for each object, keyed by GameObject name, and finds the prefabs the
 * encyclopedia can show by searching a fixed list of resource folders. The kill and death
 * callbacks do nothing unless GameSettings.CanMakeProgress is true.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Aeropedia
{
   public Dictionary<string, AeropediaEntryData> entries = new Dictionary<string, AeropediaEntryData>();

   /// <summary>
   /// The search order matters: the first folder with a matching prefab wins.
   /// </summary>
   private static string[] resourcePaths = new string[]
   {
      "ModPrefabs/Buildings/",
      "ModPrefabs/Navy/",
      "ModPrefabs/Airships/",
      "Weapons/",
      "Aeroplane/"
   };

   public static GameObject[] GetAllAeropediaPrefabs()
   {
      ResourceBundle res = GameSettings.Instance.resourceBundle;

      List<GameObject> objs = new List<GameObject>();
      for (int i = 0; i < resourcePaths.Length; i++)
      {
         // The Weapons folder is left out of the full listing, but GetAeropediaPrefab still
         // searches it by name.
         if (resourcePaths[i] == "Weapons/")
            continue;

         var others = res.LoadAll<GameObject>(resourcePaths[i]);
         objs.AddRange(others);
      }

      return objs.ToArray();
   }

   public static GameObject GetAeropediaPrefab(string prefabName)
   {
      // The aeroplane loadout lookup is tried before any resource folder.
      GameObject obj = Loadout.GetAeroPrefab(prefabName);
      if (obj != null)
         return obj;

      for (int i = 0; i < resourcePaths.Length; i++)
      {
         obj = GameResources.Load(resourcePaths[i] + prefabName, ".prefab") as GameObject;
         if (obj != null)
            return obj;
      }

      return null;
   }

   public void OnPlayerKill(Fighter playerKiller, DamageEvent deathEvent)
   {
      if (!GameSettings.CanMakeProgress)
         return;

      // Keyed by the victim's name, so every object sharing a name shares one entry, which is
      // created on the first kill.
      string key = deathEvent.victim.name;

      AddKill(key);
   }

   public void OnPlayerDeath(DamageEvent deathEvent)
   {
      if (!GameSettings.CanMakeProgress)
         return;

      string key = deathEvent.owner.name;

      // Unlike kills, a death is counted only against an entry that already exists; no entry is
      // created here.
      if(entries.ContainsKey(key))
         entries[key].killedBy++;
   }

   void AddKill(string key)
   {
      AddEntry(key);
      entries[key].kills++;
   }

   void AddKilledBy(string key)
   {
      // Creates the entry if needed before incrementing, so the indexer never meets a missing key.
      AddEntry(key);
      entries[key].killedBy++;
   }

   /// <summary>
   /// Duplicate keys are ignored, so existing counts are never reset.
   /// </summary>
   public void AddEntry(string key)
   {
      if (entries.ContainsKey(key))
      {
         return;
      }

      AeropediaEntryData entry = new AeropediaEntryData();

      entries.Add(key, entry);

      Debug.Log("Adding aeropedia entry: " + key);
   }

}

[System.Serializable]
public class AeropediaEntryData
{
   // How many we have killed
   public int kills;

   // How many times we have been killed by it
   public int killedBy;
}
