// Stand-in for the Rewired input plugin: a player, its pads and its button and axis states.
// Not Rewired's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// The host sets states between frames; a change shows from the next frame on, and a press or
    /// release is "down" or "up" during that one frame.
    /// </summary>
    public sealed class Player
    {
        const float ShortPress = 0.25f;

        class Button
        {
            internal bool pressed;
            internal int changedFrame;
            internal int heldFrames;
        }

        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
        readonly Dictionary<int, float> axes = new Dictionary<int, float>();

        internal Player(int id, string name, bool isSystem)
        {
            this.id = id;
            this.name = name;
            this.isSystem = isSystem;
            controllers = new ControllerHelper();
        }

        public int id { get; private set; }
        public string name { get; private set; }
        public bool isSystem { get; private set; }
        public ControllerHelper controllers { get; private set; }

        public void SetButton(int actionId, bool pressed)
        {
            Button b = State(actionId);
            if (b.pressed != pressed)
            {
                b.heldFrames = Time.frameCount + 1 - b.changedFrame;
                b.pressed = pressed;
                b.changedFrame = Time.frameCount + 1;
            }
        }

        public void SetAxis(int actionId, float value)
        {
            axes[actionId] = value;
        }

        Button State(int actionId)
        {
            if (!buttons.TryGetValue(actionId, out Button b))
            {
                buttons[actionId] = b = new Button { changedFrame = int.MinValue / 2 };
            }
            return b;
        }

        static int Id(string actionName)
        {
            InputAction action = ReInput.mapping.GetAction(actionName);
            return action == null ? -1 : action.id;
        }

        public bool GetButton(int actionId)
        {
            return State(actionId).pressed;
        }

        public bool GetButtonDown(int actionId)
        {
            Button b = State(actionId);
            return b.pressed && b.changedFrame == Time.frameCount;
        }

        public bool GetButtonDown(string actionName)
        {
            return GetButtonDown(Id(actionName));
        }

        public bool GetButtonUp(int actionId)
        {
            Button b = State(actionId);
            return !b.pressed && b.changedFrame == Time.frameCount;
        }

        /// <summary>
        /// Up after a press of 0.25 s or less.
        /// </summary>
        public bool GetButtonShortPressUp(int actionId)
        {
            // The hold is estimated as frames held times this frame's deltaTime, so an uneven
            // frame rate skews it; Rewired times the hold itself and takes the limit from the
            // action's Input Behavior rather than a fixed 0.25 s.
            return GetButtonUp(actionId) && State(actionId).heldFrames * Time.deltaTime <= ShortPress;
        }

        public bool GetAnyButton()
        {
            return buttons.Values.Any(b => b.pressed);
        }

        public float GetAxis(int actionId)
        {
            return axes.TryGetValue(actionId, out float value) ? value : 0;
        }

        public sealed class ControllerHelper
        {
            readonly List<Joystick> joysticks = new List<Joystick>();
            readonly List<(Joystick joystick, ControllerMap map)> assigned = new List<(Joystick, ControllerMap)>();

            internal ControllerHelper()
            {
                maps = new MapHelper(this);
            }

            public int joystickCount { get { return joysticks.Count; } }
            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }
            public MapHelper maps { get; private set; }

            public void AddJoystick(Joystick joystick, ControllerMap map)
            {
                joysticks.Add(joystick);
                assigned.Add((joystick, map));
            }

            public sealed class MapHelper
            {
                readonly ControllerHelper owner;

                internal MapHelper(ControllerHelper owner)
                {
                    this.owner = owner;
                }

                public IEnumerable<ControllerMap> GetMaps(ControllerType controllerType, int controllerId)
                {
                    return owner.assigned.Where(a => a.joystick.type == controllerType && a.joystick.id == controllerId).Select(a => a.map);
                }
            }
        }
    }

    public class Controller
    {
        public int id { get; protected set; }
        public string name { get; protected set; }
        public string hardwareName { get; protected set; }
        public Guid hardwareTypeGuid { get; protected set; }
        public ControllerType type { get; protected set; }
    }

    /// <summary>
    /// A pad; its motor levels are readable.
    /// </summary>
    public sealed class Joystick : Controller
    {
        internal Joystick(int id, string name, string hardwareName, Guid hardwareTypeGuid, bool supportsVibration)
        {
            this.id = id;
            this.name = name;
            this.hardwareName = hardwareName;
            this.hardwareTypeGuid = hardwareTypeGuid;
            this.supportsVibration = supportsVibration;
            type = ControllerType.Joystick;
        }

        public bool supportsVibration { get; private set; }
        public float leftMotor { get; private set; }
        public float rightMotor { get; private set; }

        /// <summary>
        /// This stub only records the levels so they can be read back, whereas Rewired sends them
        /// to the pad's motors.
        /// </summary>
        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            leftMotor = leftMotorLevel;
            rightMotor = rightMotorLevel;
        }

        public void StopVibration()
        {
            SetVibration(0, 0);
        }
    }
}
