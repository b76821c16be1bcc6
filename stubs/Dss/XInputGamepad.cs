// Stand-in for the gamepad service and its proxy: Get answers the pad's current state, which the starts
// set from lines of text such as "LeftX=0.5 RightY=-0.9 X A" (sticks by name and value, held buttons by
// letter; an empty line releases everything).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;

namespace Microsoft.Robotics.Services.Sample.XInputGamepad.Proxy
{
    public static class Contract
    {
        public const string Identifier = "urn:stubs:xinputgamepad";
    }

    [DataContract]
    public class Thumbsticks
    {
        [DataMember] public float LeftX { get; set; }
        [DataMember] public float LeftY { get; set; }
        [DataMember] public float RightX { get; set; }
        [DataMember] public float RightY { get; set; }
    }

    [DataContract]
    public class Buttons
    {
        [DataMember] public bool A { get; set; }
        [DataMember] public bool B { get; set; }
        [DataMember] public bool X { get; set; }
        [DataMember] public bool Y { get; set; }
    }

    [DataContract]
    public class XInputGamepadState
    {
        private readonly Thumbsticks _thumbsticks = new Thumbsticks();
        private readonly Buttons _buttons = new Buttons();
        [DataMember] public Thumbsticks Thumbsticks { get { return _thumbsticks; } }
        [DataMember] public Buttons Buttons { get { return _buttons; } }
    }

    public class GetGamepadState : Get<GetRequestType, DsspResponsePort<XInputGamepadState>> { }

    public class XInputGamepadOperations : PortSet
    {
        public XInputGamepadOperations() : base(typeof(GetGamepadState)) { }

        public DsspResponsePort<XInputGamepadState> Get(GetRequestType body)
        {
            return Operations.Send(this, new GetGamepadState(), body);
        }
    }
}

namespace Microsoft.Robotics.Services.Sample.XInputGamepad
{
    [Contract(Proxy.Contract.Identifier)]
    public class XInputGamepadService : DsspServiceBase
    {
        [ServicePort("/xinputgamepad")]
        private Proxy.XInputGamepadOperations _mainPort = new Proxy.XInputGamepadOperations();
        /// <summary>
        /// Unlike the real gamepad service, which reads an attached XInput controller, this state
        /// changes only when Apply swaps in a whole new object, and Get hands out that object
        /// itself.
        /// </summary>
        private volatile Proxy.XInputGamepadState _state = new Proxy.XInputGamepadState();

        public XInputGamepadService(DsspServiceCreationPort creationPort) : base(creationPort) { }

        [ServiceHandler(ServiceHandlerBehavior.Concurrent)]
        public IEnumerator<ITask> GetHandler(Proxy.GetGamepadState get)
        {
            get.ResponsePort.Post(_state);
            yield break;
        }

        /// <summary>Sets the whole pad from one line; a line it cannot read is reported and changes nothing.</summary>
        public bool Apply(string line)
        {
            Proxy.XInputGamepadState state = new Proxy.XInputGamepadState();
            foreach (string token in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = token.Split('=');
                PropertyInfo stick = typeof(Proxy.Thumbsticks).GetProperty(pair[0]);
                PropertyInfo button = typeof(Proxy.Buttons).GetProperty(token);
                float value;
                if (pair.Length == 2 && stick != null && float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    stick.SetValue(state.Thumbsticks, value);
                else if (button != null)
                    button.SetValue(state.Buttons, true);
                else
                {
                    Console.Error.WriteLine("cannot read gamepad line: " + line);
                    return false;
                }
            }
            _state = state;
            return true;
        }

        /// <summary>Applies each line of the input until it ends.</summary>
        public void Feed(TextReader input)
        {
            for (string line = input.ReadLine(); line != null; line = input.ReadLine()) Apply(line);
        }
    }
}
