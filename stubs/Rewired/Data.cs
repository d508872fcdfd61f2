// Stand-in for Rewired's user data store and control mapper (the plugin is not available here).
// The store writes each player's control maps as text through its data interface and reads them
// back once the interface is initialized; the mapper's labels come from its language data.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired.Data
{
    public interface IUserDataStoreInterface
    {
        bool IsInitialized();
        void SetString(string key, string value);
        string GetString(string key);
        bool HasKey(string key);
        void Save();
    }

    public class UserDataStore_Generic : MonoBehaviour
    {
        public IUserDataStoreInterface dataInterface;
        internal bool loaded;

        static string Key(Player p, ControllerMap m) { return string.Join("|", "maps", p.id, m.controllerType, m.controllerId, m.categoryName, m.layoutName); }

        // Rewired loads the saved maps as soon as the store can be read.
        void Update()
        {
            if (!loaded && dataInterface != null && dataInterface.IsInitialized())
                Load();
        }

        public void Load()
        {
            loaded = true;
            foreach (var p in ReInput.players.Players)
                foreach (var m in p.controllers.maps.all)
                {
                    string key = Key(p, m);
                    if (!dataInterface.HasKey(key))
                        continue;
                    var saved = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(dataInterface.GetString(key));
                    m.enabled = saved.TryGetValue("", out var on) && on == "enabled";
                    saved.Remove("");
                    m.bindings = saved;
                }
        }

        public void Save()
        {
            foreach (var p in ReInput.players.Players)
                foreach (var m in p.controllers.maps.all)
                {
                    var saved = new Dictionary<string, string>(m.bindings) { [""] = m.enabled ? "enabled" : "disabled" };
                    dataInterface.SetString(Key(p, m), Newtonsoft.Json.JsonConvert.SerializeObject(saved));
                }
            dataInterface.Save();
        }
    }
}

namespace Rewired.UI.ControlMapper
{
    public class LanguageDataBase : Object { }

    public class LanguageData : LanguageDataBase
    {
        public virtual string GetPlayerName(int playerId) { return ReInput.players.GetPlayer(playerId)?.name; }
        public virtual string GetActionName(int actionId) { return ReInput.mapping.GetAction(actionId)?.name; }
        public virtual string GetActionName(int actionId, AxisRange axisRange) { return GetActionName(actionId); }
        public virtual string GetElementIdentifierName(Controller controller, int elementIdentifierId, AxisRange axisRange) { return controller.GetElementIdentifierById(elementIdentifierId)?.name; }
        public virtual string GetMapCategoryName(int id) { return ReInput.mapping.MapCategory(id) ?? ""; }
        public virtual string GetActionCategoryName(int id) { return ReInput.mapping.ActionCategory(id) ?? ""; }
        public virtual string GetLayoutName(ControllerType controllerType, int id) { return ReInput.mapping.Layout(id) ?? ""; }
    }

    // The remapping window: Open lists players, map categories, actions and their bound elements
    // in its language; Close(true) saves the maps through the user data store.
    public class ControlMapper : MonoBehaviour
    {
        public LanguageDataBase language;
        internal readonly List<string> labels = new List<string>();
        internal bool isOpen;

        public void Open()
        {
            isOpen = true;
            labels.Clear();
            var lang = language as LanguageData ?? new LanguageData();
            foreach (var p in ReInput.players.Players)
                labels.Add(lang.GetPlayerName(p.id));
            labels.Add(lang.GetMapCategoryName(0));
            labels.Add(lang.GetActionCategoryName(0));
            labels.Add(lang.GetLayoutName(ControllerType.Keyboard, 0));
            var keyboard = ReInput.controllers.Controllers.First(c => c.type == ControllerType.Keyboard);
            var player = ReInput.players.GetPlayer(0);
            foreach (var action in ReInput.mapping.Actions)
            {
                labels.Add(lang.GetActionName(action.id));
                var map = player?.controllers.maps.GetMaps(ControllerType.Keyboard, 0).FirstOrDefault();
                if (map != null && map.bindings.TryGetValue(action.name, out var element))
                    labels.Add(lang.GetElementIdentifierName(keyboard, keyboard.ElementId(element, ControllerElementType.Button), AxisRange.Full));
            }
        }

        public void Close(bool save)
        {
            isOpen = false;
            if (save)
                ReInput.userDataStore?.Save();
        }
    }
}

// The game imports this namespace and uses nothing from it; a namespace of a library exists only
// with a type in it.
namespace Rewired.Utils
{
    internal static class Placeholder
    {
    }
}
