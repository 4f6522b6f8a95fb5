// Stand-in for the Rewired input plugin: players, their pads and maps, and button and axis states
// that the host program sets between frames (it plays the part of the devices and of the scene's
// input manager). Not Rewired's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick
    }

    public static class ReInput
    {
        /// <summary>
        /// The host can set this to mark input as ready; in Rewired it is read-only and becomes
        /// true once the input manager has initialized.
        /// </summary>
        public static bool isReady { get; set; }
        public static PlayerHelper players { get; private set; } = new PlayerHelper();
        public static ControllerHelper controllers { get; private set; } = new ControllerHelper();
        public static MappingHelper mapping { get; private set; } = new MappingHelper();

        /// <summary>
        /// No players, pads or actions, and not ready.
        /// </summary>
        public static void Clear()
        {
            isReady = false;
            players = new PlayerHelper();
            controllers = new ControllerHelper();
            mapping = new MappingHelper();
        }

        public sealed class PlayerHelper
        {
            readonly List<Player> all = new List<Player>();

            public int allPlayerCount { get { return all.Count; } }
            public IList<Player> Players { get { return GetPlayers(false); } }

            public IList<Player> GetPlayers(bool includeSystemPlayer = false)
            {
                return all.Where(p => includeSystemPlayer || !p.isSystem).ToList();
            }

            public Player GetPlayer(int playerId)
            {
                return all.FirstOrDefault(p => p.id == playerId);
            }

            public Player AddPlayer(int id, string name, bool isSystem = false)
            {
                var player = new Player(id, name, isSystem);
                all.Add(player);
                return player;
            }
        }

        public sealed class ControllerHelper
        {
            readonly List<Joystick> joysticks = new List<Joystick>();

            public int joystickCount { get { return joysticks.Count; } }
            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }

            public bool IsControllerAssigned(ControllerType controllerType, Controller controller)
            {
                return players.GetPlayers(true).Any(p => p.controllers.Joysticks.Any(j => j.type == controllerType && j == controller));
            }

            public Joystick AddJoystick(string name, string hardwareName, Guid hardwareTypeGuid, bool supportsVibration)
            {
                var joystick = new Joystick(joysticks.Count, name, hardwareName, hardwareTypeGuid, supportsVibration);
                joysticks.Add(joystick);
                return joystick;
            }
        }

        public sealed class MappingHelper
        {
            readonly List<InputAction> actions = new List<InputAction>();
            readonly Dictionary<int, InputMapCategory> categories = new Dictionary<int, InputMapCategory>();
            readonly Dictionary<int, InputLayout> layouts = new Dictionary<int, InputLayout>();

            public InputAction GetAction(int actionId)
            {
                return actions.FirstOrDefault(a => a.id == actionId);
            }

            public InputAction GetAction(string actionName)
            {
                return actions.FirstOrDefault(a => a.name == actionName);
            }

            public InputMapCategory GetMapCategory(int categoryId)
            {
                return categories[categoryId];
            }

            public InputLayout GetJoystickLayout(int layoutId)
            {
                return layouts[layoutId];
            }

            public void AddAction(int id, string name)
            {
                actions.Add(new InputAction { id = id, name = name });
            }

            public void AddMapCategory(int id, string name)
            {
                categories[id] = new InputMapCategory { id = id, name = name };
            }

            public void AddJoystickLayout(int id, string name)
            {
                layouts[id] = new InputLayout { id = id, name = name };
            }
        }
    }

    public sealed class InputAction
    {
        public int id;
        public string name;
    }

    public sealed class InputMapCategory
    {
        public int id;
        public string name;
    }

    public sealed class InputLayout
    {
        public int id;
        public string name;
    }

    public sealed class ActionElementMap
    {
        public int actionId;
        public string elementIdentifierName;
    }

    public sealed class ControllerMap
    {
        readonly List<ActionElementMap> elementMaps;

        public ControllerMap(int categoryId, int layoutId, IEnumerable<ActionElementMap> elementMaps)
        {
            this.categoryId = categoryId;
            this.layoutId = layoutId;
            this.elementMaps = elementMaps.ToList();
        }

        public int categoryId { get; private set; }
        public int layoutId { get; private set; }
        public bool enabled { get; set; } = true;

        public IList<ActionElementMap> GetElementMaps()
        {
            return elementMaps.AsReadOnly();
        }
    }
}
