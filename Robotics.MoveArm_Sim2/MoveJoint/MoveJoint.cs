/*
 * Defines the MoveJoint service's messages and its operations port. A caller builds a
 * JointParamsRequest with a joint name and an angle. The JointParams helper wraps it in a Submit
 * message, posts it to the port set and returns the response port, where a JointParamsResponse
 * carrying one integer arrives. The same port set also carries lookup, drop, HTTP get, get,
 * replace and subscribe messages. MoveJointState has no data members, so Get and Replace move an
 * empty state.
 */
using System;
using System.ComponentModel;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using W3C.Soap;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;

namespace Robotics.MoveArm_Sim2.MoveJoint{
	#region Service State
    /// <summary>
    /// MoveJoint State
    /// </summary>
    [DataContract]
    public class MoveJointState
    {
		/// <summary>
		/// The state has no members, so a Get reply or a Replace body carries no values.
		/// </summary>
		public MoveJointState(){}
    }

    #endregion
 
	#region Helper types

    /// <summary>
    /// Type of message for joint movement
    /// </summary>
    [DataContract]
    public class JointParamsRequest{
   		private string _jointName;
   		/// <summary>
   		/// The setter does no checks, so a null or empty joint name is stored as given.
   		/// </summary>
   		[DataMember] public string JointName{
            get { return _jointName; }
            set { _jointName = value; }
   		}
   		private float _angle;
   		/// <summary>
   		/// No range check is made, so any float, including NaN, passes through unchanged.
   		/// </summary>
   		[DataMember] public float Angle{
            get { return _angle; }
            set { _angle = value; }
   		}
   	}
   	
   	/// <summary>
   	/// Type of message for response
   	/// </summary>
   	[DataContract]
   	public class JointParamsResponse{
   		private int _value;
   		/// <summary>
   		/// Inside the setter, value is the implicit setter argument and not this property, so the
   		/// line copies the incoming integer into the field.
   		/// </summary>
   		[DataMember] public int value{
			get { return _value; }
			set { _value = value; }
   		}
   	}
    #endregion 


    #region Main Port

    /// <summary>
    /// MoveJoint Operations Port
    /// </summary>
    public class MoveJointOperations : PortSet
    {
		/// <summary>
		/// The port set creates one port for each of these seven types, and a message is routed by
		/// its type. HttpGet is listed but has no typed Post overload or cast below, so it is
		/// reached only through the untyped post or the indexer.
		/// </summary>
		public MoveJointOperations() : base(new Type[]{
			typeof(DsspDefaultLookup),
			typeof(DsspDefaultDrop),
			typeof(HttpGet),
			typeof(JointParams),
			typeof(Get),
			typeof(Replace),
			typeof(Subscribe)
		}){}
		/// <summary>
		/// Handle Messages
		/// </summary>
		public static implicit operator Port<DsspDefaultLookup>(MoveJointOperations portSet){if (portSet == null) return null; return (Port<DsspDefaultLookup>)portSet[typeof(DsspDefaultLookup)];}
		/// <summary>
		/// Each Post overload calls PostUnknownType, which picks the port whose type matches the
		/// message's runtime type.
		/// </summary>
		public void Post(DsspDefaultLookup msg){base.PostUnknownType(msg);}
        /// <summary>
        /// Each implicit cast returns null for a null port set. Otherwise it looks up the port by
        /// message type and casts it to the typed port.
        /// </summary>
        public static implicit operator Port<DsspDefaultDrop>(MoveJointOperations portSet){if (portSet == null) return null; return (Port<DsspDefaultDrop>)portSet[typeof(DsspDefaultDrop)];}
		public void Post(DsspDefaultDrop msg){base.PostUnknownType(msg);}
        public static implicit operator Port<Get>(MoveJointOperations portSet){if (portSet == null) return null; return (Port<Get>)portSet[typeof(Get)];}
		public void Post(Get msg){ base.PostUnknownType(msg);}
        public static implicit operator Port<Replace>(MoveJointOperations portSet){if (portSet == null) return null; return (Port<Replace>)portSet[typeof(Replace)];}
		public void Post(Replace msg){base.PostUnknownType(msg);}
		public static implicit operator Port<Subscribe>(MoveJointOperations portSet){if (portSet == null) return null; return (Port<Subscribe>)portSet[typeof(Subscribe)];}
		public void Post(Subscribe msg){base.PostUnknownType(msg);}
		public static implicit operator Port<JointParams>(MoveJointOperations portSet){if (portSet == null) return null; return (Port<JointParams>)portSet[typeof(JointParams)];}
		public void Post(JointParams msg){base.PostUnknownType(msg);}
		// functions for accepting information
		public DsspResponsePort<JointParamsResponse> JointParams(JointParamsRequest body){
			JointParams msgJointParams = new JointParams();
			msgJointParams.Body = body;
			this.Post(msgJointParams);
			return msgJointParams.ResponsePort;
		}    	   
        /// <summary>
        /// Only the notification port is set, and the request body keeps its default, so no filter
        /// or options are sent with the subscription.
        /// </summary>
        public DsspResponsePort<SubscribeResponseType> Subscribe(IPort notificationPort) {
            Subscribe msgSubscribe = new Subscribe();
            msgSubscribe.NotificationPort = notificationPort;
            this.Post(msgSubscribe);
            return msgSubscribe.ResponsePort;
        }
	}

    /// <summary>
    /// MoveJoint Get Operation
    /// </summary>
    [Description("Retrieves the current state of the service")]
    public class Get : Get<GetRequestType, DsspResponsePort<MoveJointState>>
    {
    }

    /// <summary>
    /// MoveJoint Replace Operation
    /// </summary>
    [Description("Sets the current state of the service.\nThis is raised as an event whenever the state changes.")]
    public class Replace : Replace<MoveJointState, DsspResponsePort<DefaultReplaceResponseType>>
    {
    }
    /// <summary>
    /// MoveJoint Subscribe Operation
    /// </summary>
    public class Subscribe : Subscribe<SubscribeRequestType, DsspResponsePort<SubscribeResponseType>>
    {
    }
    /// <summary>
    /// MoveJoint Operation for Joints
    /// </summary>
    public class JointParams : Submit<JointParamsRequest, DsspResponsePort<JointParamsResponse>>
    {
    }
    #endregion
}
