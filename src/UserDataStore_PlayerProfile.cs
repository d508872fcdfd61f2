using UnityEngine;
using System.Collections.Generic;
using Rewired;
using Rewired.Data;

// Custom IUserDataStore that keeps Rewired's user data inside the PlayerProfile.
// It makes use of the IUserDataStoreInterface to load/save the PlayerProfile
// data the same way as the rest of the profile.
public class UserDataStore_PlayerProfile : UserDataStore_Generic {
    public void Init() {
        // Init must run before Rewired reads or writes through this store, because the profile's
        // dictionary is only attached here.
        Dictionary<string, string> prefStore = GameSettings.profile.rewiredUserDataStore;
        dataInterface = new PlayerProfile_UserDataStoreInterface(prefStore);
    }

    // Create a custom IUserDataStoreInterface that forwards data to be stored to the 
    // PlayerProfile class. This allows us to just load and save the PlayerProfile 
    // as a whole rather than storing the input data separately.
    public class PlayerProfile_UserDataStoreInterface : IUserDataStoreInterface {

        private Dictionary<string, string> data;

        public PlayerProfile_UserDataStoreInterface(Dictionary<string, string> data) {
            // A null dictionary is replaced with an empty one, so IsInitialized always returns
            // true once constructed.
            if(data == null) data = new Dictionary<string, string>();
            this.data = data;
        }

        public bool IsInitialized() { return data != null; } // return true if it has been initialized

        public void SetString(string key, string value) { 
            data[key] = value;
        } // Save a string

        public string GetString(string key) { 
            // Indexing throws KeyNotFoundException for a missing key, so callers check HasKey
            // first.
            return data[key];
        } // Get a string

        public bool HasKey(string key) {
            return data.ContainsKey(key);
        } // Determine if a key exists

        // Call this method when the player has made changes to input mappings and wants to save them
        public void Save() {
            // The dictionary is written back so one made in the constructor reaches the profile
            // before the whole profile is saved.
            GameSettings.profile.rewiredUserDataStore = data;
            GameSettings.profile.Save();
        }
    }
}
