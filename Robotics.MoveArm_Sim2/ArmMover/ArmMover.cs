/*
 * Defines the message contracts for a DSS service that reports and changes an arm's position: a
 * serializable state with six joint values, an angle with its cosine and sine, x/y/z coordinates
 * and a poll interval in milliseconds, plus a request/response pair for changing that interval.
 * ArmMoverOperations lists every operation the service's main port accepts. A caller either posts
 * an operation object directly or uses the two helper methods, each of which builds the message,
 * posts it and returns its response port. The caller then receives on that port to get the reply
 * or a fault.
 */
using System;
using System.ComponentModel;

using W3C.Soap;

using Microsoft.Ccr.Core;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using submgr = Microsoft.Dss.Services.SubscriptionManager;

using drive = Microsoft.Robotics.Services.Drive.Proxy;
using armMover = Robotics.MoveArm_Sim2.ArmMover;

namespace Robotics.MoveArm_Sim2.ArmMover
{
    /// <summary>
    ///  The Arm Mover's state
    /// </summary>
    [DataContract]
    public class ArmMoverState
    {
        /// monitoring interval, in milliseconds
        private int _pollInterval;
        /// <summary>
        /// Every joint field starts at zero, so a newly built state reports all joints at 0 until a
        /// setter or deserialization assigns them.
        /// </summary>
        private float _base0 = 0.0f;
        private float _shoulder1 = 0.0f;
        private float _elbow2 = 0.0f;
        private float _wrist3 = 0.0f;
        private float _gripper5 = 0.0f;
        private float _wristRotate4 = 0.0f;
        /// <summary>
        /// CosA, SinA and Angle are stored independently, and nothing in this class keeps them
        /// consistent. Setting Angle does not update CosA or SinA.
        /// </summary>
        private float _cosA = 0.0f;
        private float _sinA = 0.0f;
        private float _angle = 0.0f;
        /// <summary>
        /// The coordinates are plain stored values. No code here derives them from the joint
        /// fields, so a sender must set them together with the joints.
        /// </summary>
        private float _x = 0.0f;
        private float _y = 0.0f;
        private float _z = 0.0f;


     /// <summary>
        /// get/set the base joint value
        /// </summary>
        [DataMember]
        public float Base0
        {
            get { return _base0; }
            set { _base0 = value; }
        }

        /// <summary>
        /// get/set the monitoring interval
        /// </summary>
        [DataMember]
        public int PollInterval
        {
            // The setter stores any int unchecked, including zero or a negative value.
            get { return _pollInterval; }
            set { _pollInterval = value; }
        }

        /// <summary>
        /// get/set the shoulder joint value
        /// </summary>
        [DataMember]
        public float Shoulder1
        {
            get { return _shoulder1; }
            set { _shoulder1 = value; }
        }

        /// <summary>
        /// get/set the elbow joint value
        /// </summary>
        [DataMember]
        public float Elbow2
        {
            get { return _elbow2; }
            set { _elbow2 = value; }
        }

        /// <summary>
        /// get/set the wrist joint value
        /// </summary>
        [DataMember]
        public float Wrist3
        {
            get { return _wrist3; }
            set { _wrist3 = value; }
        }

        /// <summary>
        /// get/set the gripper value
        /// </summary>
        [DataMember]
        public float Gripper5
        {
            get { return _gripper5; }
            set { _gripper5 = value; }
        }

        /// <summary>
        /// get/set the wrist rotation value
        /// </summary>
        [DataMember]
        public float WristRotate4
        {
            get { return _wristRotate4; }
            set { _wristRotate4 = value; }
        }

        /// <summary>
        /// get/set the cosine of the angle
        /// </summary>
        [DataMember]
        public float CosA
        {
            get { return _cosA; }
            set { _cosA = value; }
        }

        /// <summary>
        /// get/set the sine of the angle
        /// </summary>
        [DataMember]
        public float SinA
        {
            get { return _sinA; }
            set { _sinA = value; }
        }

        /// <summary>
        /// get/set the angle
        /// </summary>
        [DataMember]
        public float Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        /// <summary>
        /// get/set the x coordinate
        /// </summary>
        [DataMember]
        public float X
        {
            get { return _x; }
            set { _x = value; }
        }

        /// <summary>
        /// get/set the y coordinate
        /// </summary>
        [DataMember]
        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }

        /// <summary>
        /// get/set the z coordinate
        /// </summary>
        [DataMember]
        public float Z
        {
            get { return _z; }
            set { _z = value; }
        }
        
    }






    /// <summary>
    /// SetPollIntervalRequest: set the poll interval
    /// </summary>
    [DataContract]
    public class SetPollIntervalRequest
    {
        /// <summary>
        /// the new interval in milliseconds
        /// </summary>
        private int _pollInterval;

        /// <summary>
        /// Only this property carries DataMember, so the interval goes over the wire through it and
        /// the private field stays unserialized.
        /// </summary>
        [DataMember]
        public int PollInterval
        {
            get { return _pollInterval; }
            set { _pollInterval = value; }
        }
    }

    /// <summary>
    /// SetPollIntervalResponse: empty response type
    /// </summary>
    [DataContract]
    public class SetPollIntervalResponse
    {

    }
}


namespace Robotics.MoveArm_Sim2.ArmMover
{
    /// <summary>
    /// ArmMoverService Port
    /// </summary>
    public class ArmMoverOperations : PortSet<
            DsspDefaultLookup,
            DsspDefaultDrop,
            HttpGet,
            SetPollInterval,
            Get,
            Replace,
            Subscribe
            >
    {
        /// <summary>
        /// Post routes the message to the SetPollInterval port of this PortSet by its type. The
        /// returned port later carries either a SetPollIntervalResponse or a fault, so a caller
        /// must receive on it to learn the outcome.
        /// </summary>
        public Microsoft.Dss.ServiceModel.Dssp.DsspResponsePort<SetPollIntervalResponse> SetPollInterval(SetPollIntervalRequest body)
        {
            SetPollInterval op = new SetPollInterval();
            op.Body = body;
            Post(op);
            return op.ResponsePort;
        }

        /// <summary>
        /// Only NotificationPort is set, leaving the request body as constructed. The returned port
        /// answers whether the subscription was accepted, while later notifications arrive on
        /// notificationPort.
        /// </summary>
        public Microsoft.Dss.ServiceModel.Dssp.DsspResponsePort<SubscribeResponseType> Subscribe(IPort notificationPort)
        {
            Subscribe op = new Subscribe();
            op.NotificationPort = notificationPort;
            Post(op);
            return op.ResponsePort;
        }
    }

    /// <summary>
    /// Update operation whose body carries the new interval in milliseconds. The response type is
    /// empty, so success carries no data.
    /// </summary>
    public class SetPollInterval : Update<SetPollIntervalRequest, Microsoft.Dss.ServiceModel.Dssp.DsspResponsePort<SetPollIntervalResponse>>
    {
        public SetPollInterval()
        {
        }


    }
    /// <summary>
    /// Answers a GetRequestType with the whole ArmMoverState, including the joints, the angle
    /// terms, the coordinates and the poll interval.
    /// </summary>
    [Description("Retrieves the current state of the service")]
    public class Get : Microsoft.Dss.ServiceModel.Dssp.Get<GetRequestType, Microsoft.Dss.ServiceModel.Dssp.DsspResponsePort<ArmMoverState>>
    {
        public Get()
        {
        }


    }
    /// <summary>
    /// The body is a complete ArmMoverState rather than a single field, so a sender must fill every
    /// member it wants kept.
    /// </summary>
    [Description("Sets the current state of the service.\nThis is raised as an event whenever the state changes.")]
    public class Replace : Microsoft.Dss.ServiceModel.Dssp.Replace<ArmMoverState, Microsoft.Dss.ServiceModel.Dssp.DsspResponsePort<Microsoft.Dss.ServiceModel.Dssp.DefaultReplaceResponseType>>
    {
        public Replace()
        {
        }


    }
    /// <summary>
    /// Subscribe operation used by the Subscribe helper above. Its reply type is
    /// SubscribeResponseType, carried on a standard DSS response port.
    /// </summary>
    public class Subscribe : Microsoft.Dss.ServiceModel.Dssp.Subscribe<SubscribeRequestType, Microsoft.Dss.ServiceModel.Dssp.DsspResponsePort<SubscribeResponseType>>
    {
        public Subscribe()
        {
        }


    }
}
