// Stand-in for the articulated arm (a six-joint arm on servos) and its proxy: SetJointTargetPose keeps
// the target of a known joint within the servos' range of ±π/2 rad, prints "<joint> <angle>" when that
// joint's target changes and answers; another joint name or angle gets a Fault.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Microsoft.Robotics.PhysicalModel.Proxy;
using W3C.Soap;

namespace Microsoft.Robotics.PhysicalModel.Proxy
{
    [DataContract]
    public class Vector3
    {
        [DataMember] public float X { get; set; }
        [DataMember] public float Y { get; set; }
        [DataMember] public float Z { get; set; }
    }

    [DataContract]
    public class AxisAngle
    {
        [DataMember] public Vector3 Axis { get; set; }
        [DataMember] public float Angle { get; set; }
    }
}

namespace Microsoft.Robotics.Services.ArticulatedArm.Proxy
{
    public static class Contract
    {
        public const string Identifier = "http://schemas.microsoft.com/2006/06/articulatedarm.html";
    }

    [DataContract]
    public class SetJointTargetPoseRequest
    {
        [DataMember] public string JointName { get; set; }
        [DataMember] public Vector3 TargetPosition { get; set; }
        [DataMember] public AxisAngle TargetOrientation { get; set; }
    }

    public class SetJointTargetPose : Update<SetJointTargetPoseRequest, DsspResponsePort<DefaultUpdateResponseType>> { }

    public class ArticulatedArmOperations : PortSet
    {
        /// <summary>
        /// This port set takes only SetJointTargetPose, and posting any other operation, such as a
        /// Get or an HttpGet, throws InvalidOperationException from PortSet.PostUnknownType. The
        /// DSS articulated arm contract also carries Get, Subscribe and further pose operations.
        /// </summary>
        public ArticulatedArmOperations() : base(typeof(SetJointTargetPose)) { }

        public DsspResponsePort<DefaultUpdateResponseType> SetJointTargetPose(SetJointTargetPoseRequest body)
        {
            return Operations.Send(this, new SetJointTargetPose(), body);
        }
    }
}

namespace Microsoft.Robotics.Services.ArticulatedArm
{
    [Contract(Proxy.Contract.Identifier)]
    public class ArticulatedArmService : DsspServiceBase
    {
        private static readonly HashSet<string> Joints = new HashSet<string>
        {
            "Base-Joint0", "Shoulder-Joint1", "Elbow-Joint2", "Wrist-Joint3", "WristRotate-Joint4", "Gripper-Joint5"
        };

        [ServicePort("/articulatedarm")]
        private Proxy.ArticulatedArmOperations _mainPort = new Proxy.ArticulatedArmOperations();
        private readonly ConcurrentDictionary<string, float> _targets = new ConcurrentDictionary<string, float>();

        public ArticulatedArmService(DsspServiceCreationPort creationPort) : base(creationPort) { }

        /// <summary>The target angle of each joint that has had one.</summary>
        public IReadOnlyDictionary<string, float> Targets { get { return _targets; } }

        [ServiceHandler(ServiceHandlerBehavior.Concurrent)]
        public IEnumerator<ITask> SetJointTargetPoseHandler(Proxy.SetJointTargetPose set)
        {
            string joint = set.Body.JointName;
            float angle = set.Body.TargetOrientation.Angle;
            float old;
            if (!Joints.Contains(joint))
                set.ResponsePort.Post(new Fault("no joint " + joint));
            else if (Math.Abs(angle) > Math.PI / 2)
                set.ResponsePort.Post(new Fault(joint + " cannot reach " + angle.ToString(CultureInfo.InvariantCulture)));
            else
            {
                if (!_targets.TryGetValue(joint, out old) || old != angle)
                    Console.WriteLine(joint + " " + angle.ToString(CultureInfo.InvariantCulture));
                _targets[joint] = angle;
                set.ResponsePort.Post(new DefaultUpdateResponseType());
            }
            yield break;
        }
    }
}
