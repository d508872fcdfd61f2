// Stand-in for Rewired's Player, its controllers and its maps (the plugin is not available here).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        internal class State
        {
            public float value, previous, since = -1f, pressedSign;
        }

        internal readonly Dictionary<string, State> states = new Dictionary<string, State>();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this);
        }

        public int id { get; private set; }
        public string name { get; private set; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; private set; }

        State Get(string action) { return states.TryGetValue(action, out var s) ? s : new State(); }

        internal void Set(string action, float value, bool press)
        {
            if (!states.TryGetValue(action, out var s))
                states[action] = s = new State();
            if (press)
                s.pressedSign = Mathf.Sign(value);
            else
            {
                if (value != 0f && s.value == 0f)
                    s.since = Time.unscaledTime;
                s.value = value;
            }
        }

        internal void EndFrame()
        {
            foreach (var s in states.Values)
            {
                s.previous = s.value;
                s.pressedSign = 0f;
            }
        }

        float Value(string action) { var s = Get(action); return s.pressedSign != 0f ? s.pressedSign : s.value; }

        public float GetAxis(string actionName) { return Value(actionName); }
        public Vector2 GetAxis2D(string xAction, string yAction) { return new Vector2(GetAxis(xAction), GetAxis(yAction)); }
        public bool GetButton(string actionName) { return Value(actionName) > 0f; }
        public bool GetButtonDown(string actionName) { var s = Get(actionName); return s.pressedSign > 0f || s.value > 0f && s.previous <= 0f; }
        public bool GetNegativeButtonDown(string actionName) { var s = Get(actionName); return s.pressedSign < 0f || s.value < 0f && s.previous >= 0f; }
        public bool GetButtonUp(string actionName) { var s = Get(actionName); return s.value <= 0f && s.previous > 0f; }

        // A short press is a press released before the short-press time, or a one-frame press.
        public bool GetButtonShortPress(string actionName) { var s = Get(actionName); return s.pressedSign > 0f || GetButtonUp(actionName) && Time.unscaledTime - s.since < ReInput.shortPressTime; }
        public bool GetNegativeButtonShortPress(string actionName) { var s = Get(actionName); return s.pressedSign < 0f || s.value >= 0f && s.previous < 0f && Time.unscaledTime - s.since < ReInput.shortPressTime; }
        public double GetButtonTimePressed(string actionName) { var s = Get(actionName); return s.value > 0f ? Time.unscaledTime - s.since : 0.0; }
        public double GetAxisTimeActive(string actionName) { var s = Get(actionName); return s.value != 0f ? Time.unscaledTime - s.since : 0.0; }

        // True on the frame the button has been held for the given time.
        public bool GetButtonTimedPressDown(string actionName, float time)
        {
            var s = Get(actionName);
            if (s.value <= 0f)
                return false;
            float held = Time.unscaledTime - s.since;
            return held >= time && held - Time.unscaledDeltaTime < time;
        }

        public class ControllerHelper
        {
            readonly Player player;
            internal readonly List<Joystick> joysticks = new List<Joystick>();

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper();
                // Each player, the system player too, starts here with one enabled keyboard map
                // named Default. In Rewired, the maps a player starts with come from the player's
                // settings in the editor data.
                maps.LoadMap(ControllerType.Keyboard, 0, "Default", "Default", true);
            }

            public MapHelper maps { get; private set; }
            public int joystickCount { get { return joysticks.Count; } }
            /// <summary>
            /// This is always 0 here, since this stub has no custom controllers. In Rewired it
            /// counts the custom controllers assigned to the player.
            /// </summary>
            public int customControllerCount { get { return 0; } }
            public IList<Joystick> Joysticks { get { return joysticks.ToList(); } }

            public bool ContainsController(Controller controller)
            {
                return controller is Joystick j ? joysticks.Contains(j) : controller != null && controller.type != ControllerType.Custom;
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (!(controller is Joystick j) || joysticks.Contains(j))
                    return;
                if (removeFromOtherPlayers)
                    foreach (var p in ReInput.players.AllPlayers)
                        p.controllers.joysticks.Remove(j);
                joysticks.Add(j);
                maps.LoadMap(ControllerType.Joystick, j.id, "Default", "Default", true);
            }

            public void ClearControllersOfType<T>() where T : Controller
            {
                if (typeof(T) == typeof(Joystick) || typeof(T) == typeof(Controller))
                    joysticks.Clear();
            }
        }

        public class MapHelper
        {
            internal readonly List<ControllerMap> all = new List<ControllerMap>();

            public IEnumerable<ControllerMap> GetMaps(ControllerType controllerType, int controllerId)
            {
                return all.Where(m => m.controllerType == controllerType && m.controllerId == controllerId).ToList();
            }

            public void LoadDefaultMaps(ControllerType controllerType)
            {
                var ids = all.Where(m => m.controllerType == controllerType).Select(m => m.controllerId).Distinct().ToList();
                all.RemoveAll(m => m.controllerType == controllerType);
                foreach (int id in ids)
                    LoadMap(controllerType, id, "Default", "Default", true);
            }

            public void LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName, bool startEnabled)
            {
                all.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryName == categoryName && m.layoutName == layoutName);
                all.Add(new ControllerMap { controllerType = controllerType, controllerId = controllerId, categoryName = categoryName, layoutName = layoutName, enabled = startEnabled });
            }

            public void SetMapsEnabled(bool state, string categoryName)
            {
                foreach (var m in all.Where(m => m.categoryName == categoryName))
                    m.enabled = state;
            }

            public void SetMapsEnabled(bool state, string categoryName, string layoutName)
            {
                foreach (var m in all.Where(m => m.categoryName == categoryName && m.layoutName == layoutName))
                    m.enabled = state;
            }
        }
    }

    // One map of a controller: which element each action is bound to.
    public class ControllerMap
    {
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
        public string categoryName { get; internal set; }
        public string layoutName { get; internal set; }
        public bool enabled { get; set; }
        /// <summary>
        /// These are plain action-name to element-name strings here. Rewired's maps hold action
        /// element map entries, which carry element ids, axis ranges and modifier keys.
        /// </summary>
        internal Dictionary<string, string> bindings = new Dictionary<string, string>();
    }
}
