/*
 * Declares one contract identifier constant for each of the ArmMover, Diagram and MoveJoint
 * service namespaces, giving each service its own schema name.
 */
using Microsoft.Dss.Core.Attributes;

namespace Robotics.MoveArm_Sim2.ArmMover {
    /// <summary>
    /// Each namespace has its own class named Contract, so code refers to the one in its own
    /// namespace.
    /// </summary>
    internal static class Contract {
        public const string Identifier = "http://schemas.tempuri.org/2008/02/movearm_sim2/armmover.html";
    }
}
namespace Robotics.MoveArm_Sim2.Diagram {
    internal static class Contract {
        public const string Identifier = "http://schemas.tempuri.org/2008/02/movearm_sim2/diagram.html";
    }
}
namespace Robotics.MoveArm_Sim2.MoveJoint {
    internal static class Contract {
        public const string Identifier = "http://schemas.tempuri.org/2008/02/movearm_sim2/movejoint.html";
    }
}
