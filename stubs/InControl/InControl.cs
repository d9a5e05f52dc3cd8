// Stand-in for the InControl gamepad library (not served by any registry): the attached
// devices, their sticks, triggers and action buttons. The host attaches a virtual pad and sets
// its controls each frame.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        static readonly List<InputDevice> devices = new List<InputDevice>();

        public static ReadOnlyCollection<InputDevice> Devices { get; } = devices.AsReadOnly();

        public static void AttachDevice(InputDevice device) { devices.Add(device); }
        public static void DetachAll() { devices.Clear(); }
    }

    public class InputControl
    {
        int pressedFrame = -1;

        public bool IsPressed { get; private set; }

        /// <summary>Pressed this frame, not the last.</summary>
        public bool WasPressed => IsPressed && pressedFrame == Time.frameCount;

        /// <summary>Host side: the state for the coming frame.</summary>
        public void Set(bool pressed)
        {
            if (pressed && !IsPressed)
            {
                pressedFrame = Time.frameCount + 1;
            }
            IsPressed = pressed;
        }
    }

    public class TwoAxisInputControl
    {
        public float X;
        public float Y;
    }

    public class InputDevice
    {
        public readonly TwoAxisInputControl LeftStick = new TwoAxisInputControl();
        public readonly TwoAxisInputControl RightStick = new TwoAxisInputControl();
        public readonly InputControl LeftTrigger = new InputControl();
        public readonly InputControl RightTrigger = new InputControl();
        public readonly InputControl Action1 = new InputControl();
        public readonly InputControl Action2 = new InputControl();
        public readonly InputControl Action3 = new InputControl();
    }
}
