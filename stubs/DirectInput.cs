// Plain stand-in for SharpDX.DirectInput (a game controller device), only the members that MainWindow calls.
// A machine with no DirectInput has no game controller attached, so it lists none.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public enum DeviceClass { GameControl }

    public enum DeviceEnumerationFlags { AttachedOnly }

    public class DeviceInstance
    {
        public string InstanceName { get; } = "";
        public Guid InstanceGuid { get; }
    }

    public class DirectInput
    {
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags) => new List<DeviceInstance>();
    }

    public class JoystickState
    {
        public bool[] Buttons { get; } = new bool[128];
    }

    public class Joystick
    {
        public Joystick(DirectInput directInput, Guid deviceGuid) { }

        public void Acquire() { }
        public void Poll() { }
        public JoystickState GetCurrentState() => new JoystickState();
        public void Unacquire() { }
        public void Dispose() { }
    }
}
