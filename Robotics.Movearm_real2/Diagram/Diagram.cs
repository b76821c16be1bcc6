/*
 * Defines the message contract of a DSS service: a serializable state of six float values, the
 * Get, Replace, Subscribe and Action operation types, and a port set through which callers send
 * them. Each typed Post overload forwards to PostUnknownType, which routes the message to the port
 * of the set that matches its runtime type. The Action and Subscribe helpers build an operation,
 * post it and return its response port, so a caller can wait on that port for either the reply or
 * a fault. Replace carries a whole DiagramState, not single fields.
 */
using System;
using System.Collections.Generic; // For working with Lists
using System.ComponentModel;
using System.Drawing; // Image data

using Microsoft.Ccr.Core; // CCR = Concurrency and Coordination Runtime, it's the asynchronous messaging layer in the DSS. 
using Microsoft.Dss.Core; // DSS Core
using Microsoft.Dss.Core.DsspHttp; // Default HTTP handlers, such as HttpGet, HttpPost, etc.

using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttpUtilities; // Helper class for using HTTP from DSS
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;

using drive = Microsoft.Robotics.Services.Drive.Proxy; // Aliasing the Drive service
using webcamCommon = Microsoft.Robotics.Services.WebCam.Proxy;
using armMover = Robotics.Movearm_real2.ArmMover; // Aliasing our own service

using W3C.Soap;
using System.Xml.Serialization;

namespace Robotics.Movearm_real2.Diagram
{
    /// <summary>
    /// DSS serializes only members marked DataMember, so the private backing fields travel through
    /// the public properties that wrap them.
    /// </summary>
    [DataContract]
    public class DiagramState
    {
        private float _x;
        [DataMember]
        public float X
        {
            get { return _x; }
            set { _x = value; }
        }

        private float _y;
        [DataMember]
        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }
       
        private float _z;
        [DataMember]
        public float Z
        {
            get { return _z; }
            set { _z = value; }
        }
       
        private float _angle;
        [DataMember]
        public float Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        private float _rotation;
        [DataMember]
        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        private float _grip;
        [DataMember]
        public float Grip
        {
            get { return _grip; }
            set { _grip = value; }
        }
        
    }
    /// <summary>
    /// Carries no fields, so an Action request has no parameters to pass.
    /// </summary>
    [DataContract]
    public class ActionRequest
    {
    }

    /// <summary>
    /// Also empty, so the arrival of a response on the port is itself the sign that the Action
    /// completed.
    /// </summary>
    [DataContract]
    public class ActionResponse
    {
    }
    /// <summary>
    /// Only these seven message types can be posted; any other type has no port in the set.
    /// </summary>
    public class DiagramOperations : PortSet<DsspDefaultLookup, DsspDefaultDrop, HttpGet, Action, Get, Replace, Subscribe>
    {
        public void Post(DsspDefaultLookup msg)
        {
            // Dispatch goes by the message's runtime type, not by the overload that was called.
            base.PostUnknownType(msg);
        }
        public void Post(DsspDefaultDrop msg)
        {
            base.PostUnknownType(msg);
        }

        public void Post(Get msg)
        {
            base.PostUnknownType(msg);
        }

        public void Post(Replace msg)
        {
            base.PostUnknownType(msg);
        }

        public void Post(Subscribe msg)
        {
            base.PostUnknownType(msg);
        }

        public void Post(Action msg)
        {
            base.PostUnknownType(msg);
        }

        /// <summary>
        /// Example: posting port.Action(new ActionRequest()) gives back a port that later yields
        /// either an ActionResponse or a Fault.
        /// </summary>
        public DsspResponsePort<ActionResponse> Action(ActionRequest body)
        {
            Action op = new Action();
            op.Body = body;
            this.Post(op);
            return op.ResponsePort;
        }
        
        /// <summary>
        /// Notifications go to notificationPort, while the returned port only reports whether the
        /// subscription was accepted.
        /// </summary>
        public DsspResponsePort<SubscribeResponseType> Subscribe(Microsoft.Ccr.Core.IPort notificationPort)
        {
            Subscribe op = new Subscribe();
            op.NotificationPort = notificationPort;
            this.Post(op);
            return op.ResponsePort;
        }
    }

    /// <summary>
    /// Get Operation
    /// </summary>
    [Description("Retrieves the current state of the service")]
    public class Get : Get<GetRequestType, DsspResponsePort<DiagramState>>
    {
    }

    /// <summary>
    /// Replace Operation
    /// </summary>
    [Description("Sets the current state of the service.\nThis is raised as an event whenever the state changes.")]
    public class Replace : Replace<DiagramState, DsspResponsePort<DefaultReplaceResponseType>>
    {
    }

    /// <summary>
    /// Subscribe Operation
    /// </summary>
    public class Subscribe : Subscribe<SubscribeRequestType, DsspResponsePort<SubscribeResponseType>>
    {
    }

    /// <summary>
    /// Action Operation
    /// </summary>
    public class Action : Submit<ActionRequest, DsspResponsePort<ActionResponse>>
    {
    }


    internal static class Contract
    {
        /// <summary>
        /// It differs from the ArmMover identifier, so the two services stay separate contracts.
        /// </summary>
        public const string Identifier = "http://schemas.tempuri.org/2008/02/movearm_real2/diagram.html";
    }
}
