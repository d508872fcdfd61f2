// Stand-in for the Rewired input plugin (not available here): players read an action state that
// the host sets (nothing is pressed by default), controllers are the ones the host connects, and
// the control maps are plain data that the user data store saves and loads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }
    public enum AxisRange { Full, Positive, Negative }
    public enum ControllerElementType { Axis, Button }

    public static class ReInput
    {
        static readonly List<Player> all = new List<Player>();
        static readonly List<Controller> connected = new List<Controller>();
        static InputManager manager;
        /// <summary>
        /// One value serves every action here. Rewired takes the short-press time from the input
        /// behavior of each action.
        /// </summary>
        internal static float shortPressTime = 0.25f;

        public static bool isReady { get { return manager != null; } }
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static ConfigHelper configuration { get; } = new ConfigHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        internal static Data.UserDataStore_Generic userDataStore { get { return manager != null ? manager.GetComponent<Data.UserDataStore_Generic>() : null; } }

        internal static void Start(InputManager im)
        {
            manager = im;
            all.Clear();
            all.Add(new Player(9999999, "System"));
            for (int i = 0; i < im.playerCount; i++)
                all.Add(new Player(i, "Player" + i));
        }

        internal static void Stop(InputManager im) { if (manager == im) manager = null; }

        internal static void Reset()
        {
            manager = null;
            all.Clear();
            connected.Clear();
            connected.Add(new Controller(ControllerType.Keyboard, 0, "Keyboard"));
            connected.Add(new Controller(ControllerType.Mouse, 0, "Mouse"));
            ControllerPreDisconnectEvent = null;
        }

        static Player Get(int id) { return all.FirstOrDefault(p => p.id == id); }
        internal static void SetAction(int player, string action, float value) { Get(player)?.Set(action, value, false); }
        internal static void PressAction(int player, string action, float sign = 1f) { Get(player)?.Set(action, sign, true); }
        internal static void EndFrame() { foreach (var p in all) p.EndFrame(); }
        internal static void ReleaseAll() { foreach (var p in all) p.states.Clear(); }

        /// <summary>
        /// Joysticks exist here only when the host calls this. Rewired detects connected hardware
        /// itself and raises its connect events.
        /// </summary>
        internal static Joystick Connect(string name)
        {
            int id = connected.OfType<Joystick>().Select(j => j.id + 1).DefaultIfEmpty(0).Max();
            var joystick = new Joystick(id, name);
            connected.Add(joystick);
            var free = all.FirstOrDefault(p => p.id != 9999999 && p.controllers.joystickCount == 0 && (p.isPlaying || !configuration.assignJoysticksToPlayingPlayersOnly));
            free?.controllers.AddController(joystick, true);
            return joystick;
        }

        internal static void Disconnect(Joystick joystick)
        {
            ControllerPreDisconnectEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
            connected.Remove(joystick);
            foreach (var p in all)
                p.controllers.joysticks.Remove(joystick);
        }

        public class PlayerHelper
        {
            public int playerCount { get { return all.Count(p => p.id != 9999999); } }
            public Player SystemPlayer { get { return Get(9999999); } }
            public IList<Player> AllPlayers { get { return all.ToList(); } }
            public IList<Player> Players { get { return all.Where(p => p.id != 9999999).ToList(); } }
            public Player GetPlayer(int playerId) { return Get(playerId); }
        }

        public class ControllerHelper
        {
            public IEnumerable<Joystick> Joysticks { get { return connected.OfType<Joystick>().ToList(); } }
            public int joystickCount { get { return connected.OfType<Joystick>().Count(); } }
            /// <summary>
            /// This is always 0 here, since no custom controllers can exist in this stub. Rewired
            /// counts the custom controllers defined in its editor data.
            /// </summary>
            public int customControllerCount { get { return 0; } }
            public IEnumerable<Controller> Controllers { get { return connected.ToList(); } }
            public T GetController<T>(int controllerId) where T : Controller { return connected.OfType<T>().FirstOrDefault(c => c.id == controllerId); }

            public void AutoAssignJoysticks()
            {
                foreach (var j in connected.OfType<Joystick>())
                {
                    if (all.Any(p => p.controllers.joysticks.Contains(j)))
                        continue;
                    var free = all.FirstOrDefault(p => p.id != 9999999 && p.controllers.joystickCount == 0 && (p.isPlaying || !configuration.assignJoysticksToPlayingPlayersOnly));
                    free?.controllers.AddController(j, false);
                }
            }
        }

        public class ConfigHelper
        {
            /// <summary>
            /// This setting is only stored, and nothing in this stub reads it. Rewired uses it on
            /// Windows to choose whether XInput handles supported gamepads.
            /// </summary>
            public bool useXInput { get; set; } = true;
            public bool assignJoysticksToPlayingPlayersOnly { get; set; }
        }

        public class MappingHelper
        {
            public InputAction GetAction(int actionId)
            {
                return manager != null && actionId >= 0 && actionId < manager.actions.Count ? new InputAction(actionId, manager.actions[actionId]) : null;
            }

            internal IEnumerable<InputAction> Actions { get { return manager == null ? new InputAction[0] : manager.actions.Select((n, i) => new InputAction(i, n)); } }
            internal string MapCategory(int id) { return manager != null && id >= 0 && id < manager.mapCategories.Count ? manager.mapCategories[id] : null; }
            internal string ActionCategory(int id) { return manager != null && id >= 0 && id < manager.actionCategories.Count ? manager.actionCategories[id] : null; }
            internal string Layout(int id) { return manager != null && id >= 0 && id < manager.layouts.Count ? manager.layouts[id] : null; }
        }
    }

    // The scene's Rewired manager; its lists stand for the editor data (actions, map categories,
    // layouts) that the inspector would hold.
    public class InputManager : MonoBehaviour
    {
        public int playerCount = 4;
        public List<string> actions = new List<string>();
        public List<string> actionCategories = new List<string> { "Default" };
        public List<string> mapCategories = new List<string> { "Default" };
        public List<string> layouts = new List<string> { "Default" };

        void Awake()
        {
            if (ReInput.isReady)
            {
                Destroy(gameObject);
                return;
            }
            ReInput.Start(this);
        }

        void OnDestroy() { ReInput.Stop(this); }
    }

    public sealed class InputAction
    {
        internal InputAction(int id, string name) { this.id = id; this.name = name; }
        public int id { get; private set; }
        public string name { get; private set; }
    }

    public sealed class ControllerElementIdentifier
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
    }

    public class Controller
    {
        internal readonly List<(ControllerElementIdentifier identifier, ControllerElementType type)> elements = new List<(ControllerElementIdentifier, ControllerElementType)>();

        internal Controller(ControllerType type, int id, string name)
        {
            this.type = type;
            this.id = id;
            this.name = name;
            hardwareName = name;
        }

        public int id { get; private set; }
        public string name { get; private set; }
        public string hardwareName { get; private set; }
        public ControllerType type { get; private set; }

        public sealed class Element
        {
            public ControllerElementType type { get; internal set; }
        }

        public ControllerElementIdentifier GetElementIdentifierById(int elementIdentifierId) { return elements.FirstOrDefault(e => e.identifier.id == elementIdentifierId).identifier; }

        public Element GetElementById(int elementIdentifierId)
        {
            foreach (var e in elements)
                if (e.identifier.id == elementIdentifierId)
                    return new Element { type = e.type };
            return null;
        }

        // Elements are named by the host; an unknown id becomes a button of that name.
        internal int ElementId(string name, ControllerElementType type)
        {
            var found = elements.FirstOrDefault(e => e.identifier.name == name);
            if (found.identifier != null)
                return found.identifier.id;
            elements.Add((new ControllerElementIdentifier { id = elements.Count, name = name }, type));
            return elements.Count - 1;
        }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(int id, string name) : base(ControllerType.Joystick, id, name) { }
    }

    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        internal ControllerStatusChangedEventArgs(Controller c) { controller = c; }
        public Controller controller { get; private set; }
        public string name { get { return controller.name; } }
        public int controllerId { get { return controller.id; } }
        public ControllerType controllerType { get { return controller.type; } }
    }
}

namespace Rewired.Integration.UnityUI
{
    /// <summary>
    /// The body is empty here, so this behaves as Unity's StandaloneInputModule and reads Unity's
    /// own input axes and buttons. Rewired's module takes UI navigation and submit input from the
    /// actions of Rewired players.
    /// </summary>
    public class RewiredStandaloneInputModule : UnityEngine.EventSystems.StandaloneInputModule { }
}
