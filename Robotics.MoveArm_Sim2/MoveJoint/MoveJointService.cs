/*
 * Hosts a DSS service that holds a MoveJointState and answers Get, HttpGet, Replace, Subscribe and
 * JointParams requests. Each JointParams request gets its own JointParamsMessageHandler. It sends
 * SetJointTargetPose to the arm partner, using the requested angle about the X axis and a zero
 * position. Success leads straight to an empty JointParamsResponse; an arm fault leads to it
 * through a beep and then a timer wait. HandlerBase counts outstanding asynchronous steps and
 * signals shutdown when the count drains, which ends the request's iterator. Replace swaps _state
 * wholesale and broadcasts the change through the subscription manager partner.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Ccr.Core;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.Services.SubscriptionManager;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using SubMgrProxy = Microsoft.Dss.Services.SubscriptionManager;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using W3C.Soap;
using Microsoft.Robotics.Services.ArticulatedArm.Proxy;
using Microsoft.Robotics.Services.Sample.Sound.Proxy;
using Microsoft.Robotics.Services.Sample.Timer.Proxy;
using Microsoft.Robotics.PhysicalModel.Proxy;

namespace Robotics.MoveArm_Sim2.MoveJoint
{
	/// <summary>
	/// A user defined activity
	/// </summary>
	[DisplayName("MoveArm_Sim2MoveJoint")]
	[Description("A user defined activity.")]
	[Contract(Contract.Identifier)]
	public class MoveJointService : DsspServiceBase
	{
		/// <summary>
		/// _state
		/// </summary>
		[InitialStatePartner(Optional = true)]
		private MoveJointState _state = null;
		
		/// <summary>
		/// _main Port
		/// </summary>
		[ServicePort("/MoveArm_Sim2/MoveJoint", AllowMultipleInstances=false)]
		private MoveJointOperations _mainPort = new MoveJointOperations();
		
		/// <summary>
		/// Created together with this service; Replace and HandlerBase.SendNotification publish
		/// through it.
		/// </summary>
		[Partner("SubMgr", Contract = SubMgrProxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.CreateAlways)]
		private SubscriptionManagerPort _subMgr = new SubscriptionManagerPort();
		
		/// <summary>
		/// The sound, timer and arm partners use UseExisting with Optional false, so the service
		/// expects all three to be supplied rather than creating them.
		/// </summary>
		[Partner("SoundPlayer", Contract = Microsoft.Robotics.Services.Sample.Sound.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting, Optional = false)]
		private SoundOperations _soundPlayerPort = new SoundOperations();
		
		[Partner("Timer", Contract = Microsoft.Robotics.Services.Sample.Timer.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting, Optional = false)]
		private TimerOperations _timerPort = new TimerOperations();
		
		[Partner("LynxL6Arm", Contract = Microsoft.Robotics.Services.ArticulatedArm.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting, Optional = false)]
		private ArticulatedArmOperations _lynxL6ArmPort = new ArticulatedArmOperations();
		
		/// <summary>
		/// Service Constructor
		/// </summary>
		public MoveJointService(DsspServiceCreationPort creationPort) : 
				base(creationPort)
		{
		}

		#region Service Overrides
		
		/// <summary>
		/// Service Start
		/// </summary>
		protected override void Start()
		{
			//
			// Set default initial state if not loaded from storage service.
			//
			if (_state == null)
			{
				// _state is still null when no initial state was supplied; the default keeps Get
				// and HttpGet from posting null.
				_state = new MoveJointState();
			}
			
			// Listen on the main port for requests and call the appropriate handler.
			SpawnIterator(DoStart);
		}
		
		/// <summary>
		/// Service start
		/// </summary>
		private IEnumerator<ITask> DoStart()
		{
			// base.Start activates the attributed handlers, so requests posted to _mainPort before
			// this iterator runs wait on the port.
			StartHandlers();
			yield break;
		}
		
		/// <summary>
		/// Start handlers registration
		/// </summary>
		private void StartHandlers()
		{
			base.Start();
		}
		
		#endregion
		
		#region Partner clean-up
		#endregion

		#region Service Handlers
		
		/// <summary>
		/// Get Handler
		/// </summary>
		/// <param name="get"></param>
		[ServiceHandler(ServiceHandlerBehavior.Concurrent)]
		public virtual IEnumerator<ITask> GetHandler(Get get)
		{
			get.ResponsePort.Post(_state);
			yield break;
		}
		
		/// <summary>
		/// HttpGet Handler
		/// </summary>
		/// <param name="httpGet"></param>
		[ServiceHandler(ServiceHandlerBehavior.Concurrent)]
		public virtual IEnumerator<ITask> HttpGetHandler(HttpGet httpGet)
		{
			httpGet.ResponsePort.Post(new HttpResponseType(_state));
			yield break;
		}
		
		/// <summary>
		/// Replace Handler
		/// </summary>
		/// <param name="replace"></param>
		[ServiceHandler(ServiceHandlerBehavior.Exclusive)]
		public virtual IEnumerator<ITask> ReplaceHandler(Replace replace)
		{
			// Exclusive, so the swap never interleaves with the concurrent Get, HttpGet or
			// JointParams handlers that read _state. The reply goes out before subscribers are
			// notified.
			_state = replace.Body;
			replace.ResponsePort.Post(DefaultReplaceResponseType.Instance);
			SendNotification<Replace>(_subMgr, replace);
			yield break;
		}
		
		/// <summary>
		/// Subscribe Handler
		/// </summary>
		/// <param name="subscribe"></param>
		[ServiceHandler(ServiceHandlerBehavior.Concurrent)]
		public virtual IEnumerator<ITask> SubscribeHandler(Subscribe subscribe)
		{
			SubscribeRequestType request = subscribe.Body;
			// SubscribeHelper is handed the caller's response port and reports its own outcome on
			// result.
			SuccessFailurePort result = SubscribeHelper(_subMgr, request, subscribe.ResponsePort);
			yield return Arbiter.Choice(
				result,
				delegate(SuccessResult success)
				{
					// Only the new subscriber gets a Replace carrying the current state, so it
					// starts in step; existing subscribers are not notified.
					SendNotification<Replace>(_subMgr, request.Subscriber, _state);
				},
				delegate(Exception ex)
				{ /* Failure occurred, service was unable to subscribe to partner; check fault for details*/
				}
			);
			yield break;
		}
		
		/// <summary>
		/// JointParams Handler
		/// </summary>
		/// <param name="message"></param>
		[ServiceHandler(ServiceHandlerBehavior.Concurrent)]
		public virtual IEnumerator<ITask> JointParamsHandler(JointParams message)
		{
			// A fresh handler per request keeps counters, ports and joins private to that request.
			// The handler's iterator is returned directly, so this DSS handler stays open until
			// the handler signals shutdown.
			JointParamsMessageHandler handler = new JointParamsMessageHandler(this, Environment.TaskQueue);
			return handler.RunHandler(message.Body, message.ResponsePort);
		}
		
		#endregion
		
		#region Helper Functions
		#endregion
		
		#region Processing
		#region Internal Classes
		/// <summary>
		/// Base for per-request handlers: it exposes the service's state and partner ports and
		/// tracks outstanding steps so the request knows when all its continuations have run.
		/// </summary>
		class HandlerBase : CcrServiceBase
		{
			MoveJointService _service;
			/// <summary>
			/// Number of started but unfinished steps; changed only through Interlocked so
			/// concurrent continuations do not lose updates.
			/// </summary>
			int _count = 0;
			bool _stateChanged;
			/// <summary>
			/// Both are posted together when the count drains; _shutdown is consumed by
			/// WaitUntilComplete and _complete is exposed through Complete.
			/// </summary>
			Port<EmptyValue> _complete = new Port<EmptyValue>();
			Port<EmptyValue> _shutdown = new Port<EmptyValue>();
			/// <summary>
			/// Port arrays of multi-port joins; items sitting on a join that cannot yet fire count
			/// as finished work in Decrement.
			/// </summary>
			List<Port<object>[]> _joins = new List<Port<object>[]>();
			
			public HandlerBase(MoveJointService service, DispatcherQueue queue)
				: base(queue)
			{
				_service = service;
			}
			
			protected MoveJointState State
			{
				get { return _service._state; }
			}
			
			public bool StateChanged
			{
				set { _stateChanged = value; }
				get { return _stateChanged; }
			}
			
			protected SoundOperations SoundPlayerPort
			{
				get { return _service._soundPlayerPort; }
			}
			
			protected TimerOperations TimerPort
			{
				get { return _service._timerPort; }
			}
			
			protected ArticulatedArmOperations LynxL6ArmPort
			{
				get { return _service._lynxL6ArmPort; }
			}
			
			public Port<EmptyValue> Complete
			{
				get { return _complete; }
			}
			
			protected void Increment()
			{
				Interlocked.Increment(ref _count);
			}
			
			/// <summary>
			/// For each registered join that has at least one empty port, the items already waiting
			/// on its other ports are added to resultCount. A join whose ports all hold items is
			/// skipped because it is about to fire and will decrement itself.
			/// </summary>
			protected void Decrement()
			{
				int resultCount = 0;
				foreach (Port<object>[] portList in _joins)
				{
					bool allPortsHaveItems = true;
					int count = 0;
					foreach (Port<object> port in portList)
					{
						if (port.ItemCount == 0)
						{
							allPortsHaveItems = false;
						}
						else
						{
							count += port.ItemCount;
						}
					}
					if (allPortsHaveItems == false)
					{
						resultCount += count;                   
					}
				}
				
				// Example: if two steps are outstanding and one join port holds one item while a
				// sibling port is empty, resultCount is 1. The decrement from 2 to 1 then meets 1
				// <= 1 and signals shutdown.
				int result = Interlocked.Decrement(ref _count);
				if (result <= resultCount)
				{
					_shutdown.Post(new EmptyValue());
					_complete.Post(new EmptyValue());
				}
			}
			
			/// <summary>
			/// Calls Decrement once per unit, so the join and shutdown test runs after each step.
			/// </summary>
			protected void Decrement(int count)
			{
				for (int x = 0; x < count; x++)
				{
					Decrement();
				}
			}
			
			/// <summary>
			/// Must be called before items can arrive on the join, or Decrement will not discount
			/// them.
			/// </summary>
			protected void RegisterJoin(Port<object>[] join)
			{
				_joins.Add(join);
			}
			
			protected ITask WaitUntilComplete()
			{
				// A one-time receive: the first shutdown token ends the wait, and any further
				// tokens stay on the port.
				return Arbiter.Receive(false, _shutdown, NullDelegate);
			}
			
			protected static void NullDelegate(EmptyValue token)
			{
			}
			
			/// <summary>
			/// Publishes through the owning service's subscription manager.
			/// </summary>
			protected void SendNotification<T>(object notification) where T : DsspOperation, new()
			{
				_service.SendNotification<T>(_service._subMgr, notification);
			}
			
			/// <summary>
			/// Logs without a qualified name; it neither decrements nor replies, so callers must do
			/// both themselves.
			/// </summary>
			protected void FaultHandler(Fault fault, string msg)
			{
				_service.LogError((XmlQualifiedName)null, msg, fault);
			}
			
			protected static string Stringize(object obj)
			{
				if (obj == null)
				{
					return String.Empty;
				}
				else
				{
					return obj.ToString();
				}
			}
			
			/// <summary>
			/// Catch-all continuations: each one completes a step, and the fault version also logs.
			/// </summary>
			protected void UnhandledResponse(Fault fault)
			{
				_service.LogError("Unhandled fault response from partner service", fault);
				Decrement();
			}
			
			protected void UnhandledResponse<T>(T response)
			{
				Decrement();
			}
			
			/// <summary>
			/// Each cast helper returns the type's default when obj is null, is not IConvertible,
			/// or throws FormatException. Other exceptions, such as OverflowException or
			/// InvalidCastException, still propagate. For example, BoolCast("true") is true and
			/// BoolCast("yes") is false.
			/// </summary>
			protected static bool BoolCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToBoolean(System.Globalization.CultureInfo.InvariantCulture) : false;
				}
				catch (FormatException)
				{
					return false;
				}
			}
			
			protected static byte ByteCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToByte(System.Globalization.CultureInfo.InvariantCulture) : (byte)0;
				}
				catch (FormatException)
				{
					return (byte)0;
				}
			}
			
			protected static char CharCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToChar(System.Globalization.CultureInfo.InvariantCulture) : '\0';
				}
				catch (FormatException)
				{
					return '\0';
				}
			}
			
			protected static decimal DecimalCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToDecimal(System.Globalization.CultureInfo.InvariantCulture) : 0;
				}
				catch (FormatException)
				{
					return 0;
				}
			}
			
			protected static double DoubleCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToDouble(System.Globalization.CultureInfo.InvariantCulture) : 0;
				}
				catch (FormatException)
				{
					return 0;
				}
			}
			
			protected static float FloatCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToSingle(System.Globalization.CultureInfo.InvariantCulture) : 0;
				}
				catch (FormatException)
				{
					return 0;
				}
			}
			
			protected static int IntCast(object obj)
			{
				try
				{
					// Example: a boxed double 2.5 converts with round-to-even to 2, the string
					// "12" gives 12, and "abc" gives 0.
					return (obj is IConvertible) ? ((IConvertible)obj).ToInt32(System.Globalization.CultureInfo.InvariantCulture) : 0;
				}
				catch (FormatException)
				{
					return 0;
				}
			}
			
			protected static long LongCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToInt64(System.Globalization.CultureInfo.InvariantCulture) : 0;
				}
				catch (FormatException)
				{
					return 0;
				}
			}
			
			protected static sbyte SByteCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToSByte(System.Globalization.CultureInfo.InvariantCulture) : (sbyte)0;
				}
				catch (FormatException)
				{
					return (sbyte)0;
				}
			}
			
			protected static short ShortCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToInt16(System.Globalization.CultureInfo.InvariantCulture) : (short)0;
				}
				catch (FormatException)
				{
					return (short)0;
				}
			}
			
			protected static uint UIntCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToUInt32(System.Globalization.CultureInfo.InvariantCulture) : (uint)0;
				}
				catch (FormatException)
				{
					return (uint)0;
				}
			}
			
			protected static ulong ULongCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToUInt64(System.Globalization.CultureInfo.InvariantCulture) : (ulong)0;
				}
				catch (FormatException)
				{
					return (ulong)0;
				}
			}
			
			protected static ushort UShortCast(object obj)
			{
				try
				{
					return (obj is IConvertible) ? ((IConvertible)obj).ToUInt16(System.Globalization.CultureInfo.InvariantCulture) : (ushort)0;
				}
				catch (FormatException)
				{
					return (ushort)0;
				}
			}
			
			/// <summary>
			/// The list helpers copy their input and change the copy, so the caller's list is never
			/// modified.
			/// </summary>
			protected List<T> ListAdd<T>(List<T> list, T item)
			{
				return new List<T>(list) { item };
			}
			
			protected List<T> ListConcat<T>(List<T> head, List<T> tail)
			{
				List<T> newList = new List<T>(head);
				newList.AddRange(tail);
				return newList;
			}
			
			protected int ListIndex<T>(List<T> list, T item)
			{
				return list.IndexOf(item);
			}
			
			/// <summary>
			/// An out-of-range index throws ArgumentOutOfRangeException.
			/// </summary>
			protected List<T> ListRemove<T>(List<T> list, int index)
			{
				List<T> newList = new List<T>(list);
				newList.RemoveAt(index);
				return newList;
			}
			
			protected List<T> ListReverse<T>(List<T> list)
			{
				List<T> newList = new List<T>(list);
				newList.Reverse();
				return newList;
			}
			
			/// <summary>
			/// Uses the default comparer; elements that are not comparable cause Sort to throw
			/// InvalidOperationException.
			/// </summary>
			protected List<T> ListSort<T>(List<T> list)
			{
				List<T> newList = new List<T>(list);
				newList.Sort();
				return newList;
			}
			
			protected List<T> ListInsert<T>(List<T> list, T item, int index)
			{
				List<T> newList = new List<T>(list);
				newList.Insert(index, item);
				return newList;
			}
		}
		#endregion
		#region use cases
		/// <summary>
		/// Carries one JointParams request from the arm command through either the success path or
		/// the beep-and-wait path to a single response.
		/// </summary>
		class JointParamsMessageHandler : HandlerBase
		{
			/// <summary>
			/// Set at the start of RunHandler; the join handler and the beep fault path reply on
			/// it.
			/// </summary>
			DsspResponsePort<JointParamsResponse> _responsePort;
			/// <summary>
			/// The success and wait-success continuations both post here, merging the two paths
			/// into one route to the response join.
			/// </summary>
			Port<int> _respond;
			
			Port<object>[] _axisAngleJoinPorts;
			Port<object>[] _poseJoinPorts;
			Port<object>[] _responseJoinPorts;
			Port<object>[] _beepJoinPorts;
			Port<object>[] _intervalJoinPorts;
			Port<object>[] _vectorJoinPorts;
			Port<object>[] _secondVectorJoinPorts;
			
			public JointParamsMessageHandler(MoveJointService service, DispatcherQueue queue) : 
					base(service, queue)
			{
				_respond = new Port<int>();
				_axisAngleJoinPorts = new Port<object>[] { new Port<object>(), new Port<object>() };
				_poseJoinPorts = new Port<object>[] { new Port<object>(), new Port<object>(), new Port<object>() };
				_responseJoinPorts = new Port<object>[] { new Port<object>() };
				_beepJoinPorts = new Port<object>[] { new Port<object>() };
				_intervalJoinPorts = new Port<object>[] { new Port<object>() };
				_vectorJoinPorts = new Port<object>[] { new Port<object>(), new Port<object>(), new Port<object>() };
				_secondVectorJoinPorts = new Port<object>[] { new Port<object>(), new Port<object>(), new Port<object>() };
				
				// Both the merge receiver and the response join are persistent, but each handler
				// instance serves one request, so each fires once in practice.
				Activate(Arbiter.Receive(true, _respond, _respondHandler));
				// Registered so Decrement can discount an item left on the response join port if it
				// never completes.
				RegisterJoin(_responseJoinPorts);
				Activate(Arbiter.MultiplePortReceive(true, _responseJoinPorts, _responseJoinHandler));
			}
			
			public IEnumerator<ITask> RunHandler(
			JointParamsRequest message
			, DsspResponsePort<JointParamsResponse> responsePort
			)
			{
				
				_responsePort = responsePort;
				                      
				// This increment holds the request open until _responseJoinHandler's decrement, so
				// the count cannot drain before a reply is built.
				Increment();
				// Unit X axis, so the requested angle rotates the joint about X.
				VectorJoin axis = new VectorJoin();
				axis.Z = 0;
				axis.Y = 0;
				axis.X = 1;
				AxisAngleJoin orientation = new AxisAngleJoin();
				orientation.Angle = message.Angle;
				orientation.Axis = axis;
				VectorJoin position = new VectorJoin();
				position.Z = 0;
				position.Y = 0;
				position.X = 0;
				SetJointTargetPoseRequest request = new SetJointTargetPoseRequest();
				// The explicit operators below convert the local join types into the proxy
				// AxisAngle and Vector3 types.
				request.TargetOrientation = (Microsoft.Robotics.PhysicalModel.Proxy.AxisAngle)orientation;
				request.TargetPosition = (Microsoft.Robotics.PhysicalModel.Proxy.Vector3)position;
				request.JointName = message.JointName;
				// The increment before Activate and the decrement after it bracket setup only. The
				// Choice continuation then runs its own increment-decrement pair.
				Increment();
				Activate(Arbiter.Choice(LynxL6ArmPort.SetJointTargetPose(request)
						  , OnSetJointTargetPoseSuccess
						  , OnSetJointTargetPoseFault
						));
				Decrement();
				                     
				// Suspends until Decrement posts to _shutdown, after the response is posted or all
				// paths have drained.
				yield return WaitUntilComplete();
				yield break;
			}
			#region Continuation Methods
			/// <summary>
			/// Fires once the response join port receives a value from either the success path or
			/// the beep-and-wait path. Decrementing by args.Length (1) balances the increment taken
			/// in _respondHandler before posting.
			/// </summary>
			void _responseJoinHandler(object[] args)
			{
				// Build response
				JointParamsResponse response = new JointParamsResponse();
				// The response has no fields set, so it reports completion only.
				_responsePort.Post(response);
				Decrement(args.Length);
			}
			
			/// <summary>
			/// Success and the fault-recovery path both funnel into _respond, so the caller gets
			/// the same empty response either way. The posted 500 is carried through but not read
			/// by the response builder.
			/// </summary>
			void OnSetJointTargetPoseSuccess(DefaultUpdateResponseType response)
			{
				Increment();
				_respond.Post(500);
				Decrement();
			}
			
			/// <summary>
			/// On failure the arm fault is not returned to the caller; the handler beeps, waits,
			/// then replies as if successful. If the beep itself faults, the fault is logged and
			/// returned to the caller.
			/// </summary>
			void OnSetJointTargetPoseFault(Fault response)
			{
				BeepRequest request = new BeepRequest();
				Increment();
				// Only the beep outcome decides what comes next: success continues to the timer
				// wait, and a fault ends the sequence with that fault sent to the caller.
				Activate(Arbiter.Choice(SoundPlayerPort.Beep(request)
						  , OnBeepSuccess
						  , delegate(Fault fault)
						  {
							FaultHandler(fault, "SoundPlayerPort.Beep(request)");
							// No value reaches _respond on this path, so the response join never
							// fires and the fault is the caller's only reply.
							_responsePort.Post(fault);
							Decrement();
						  }
						));
				Decrement();
			}
			
			void OnBeepSuccess(DefaultSubmitResponseType response)
			{
				SetTimerRequest request = new SetTimerRequest();
				// Only after this wait finishes does OnWaitSuccess let the reply go out.
				request.Interval = 1000;
				Increment();
				Activate(Arbiter.Choice(TimerPort.Wait(request)
						  , OnWaitSuccess
						  , delegate(Fault fault)
						  {
							// After a wait fault only a log entry is made and the step is
							// completed; nothing is posted to _respond.
							FaultHandler(fault, "TimerPort.Wait(request)");
							Decrement();
						  }
						));
				Decrement();
			}
			
			void OnWaitSuccess(DefaultSubmitResponseType response)
			{
				Increment();
				// Same post as the success path, so both routes meet in _respondHandler.
				_respond.Post(500);
				Decrement();
			}
			
			void _respondHandler(int message)
			{
				Increment();
				// The join has a single port, so it fires as soon as this item arrives; the
				// surrounding pair keeps the count up while the item is in flight.
				_responseJoinPorts[0].Post(message);
				Decrement();
				                      
			}
			
			void OnBeepFailure(Fault fault)
			{
				FaultHandler(fault, "SoundPlayerPort.Beep(request)");
				Decrement();
				                      
			}
			
			void OnWaitFailure(Fault fault)
			{
				FaultHandler(fault, "TimerPort.Wait(request)");
				Decrement();
				                      
			}
			
			#endregion
			
			#region Internal Classes
			/// <summary>
			/// Angle-and-axis holder with a positional constructor; args must be a boxed VectorJoin
			/// then a boxed float, or the unboxing casts throw InvalidCastException.
			/// </summary>
			private class AxisAngleJoin
			{
				public VectorJoin Axis;
				public float Angle;
				public AxisAngleJoin() { }
				public AxisAngleJoin(object[] args)
				{
					Axis = (VectorJoin)args[0];
					Angle = (System.Single)args[1];
				}
				/// <summary>
				/// The axis converts through VectorJoin's explicit operator.
				/// </summary>
				public static explicit operator Microsoft.Robotics.PhysicalModel.Proxy.AxisAngle(AxisAngleJoin join)
				{
					return new Microsoft.Robotics.PhysicalModel.Proxy.AxisAngle()
					{
						Axis = (Microsoft.Robotics.PhysicalModel.Proxy.Vector3)join.Axis, 
						Angle = join.Angle
					};
				}
			}
			/// <summary>
			/// Holds three strings taken positionally from args; a null element throws on ToString.
			/// </summary>
			private class PoseJoin
			{
				public string JointName;
				public string TargetPosition;
				public string TargetOrientation;
				public PoseJoin() { }
				public PoseJoin(object[] args)
				{
					JointName = args[0].ToString();
					TargetPosition = args[1].ToString();
					TargetOrientation = args[2].ToString();
				}
			}
			/// <summary>
			/// Unboxes args[0], which must be a boxed int, such as the value posted to _respond.
			/// </summary>
			private class ResponseJoin
			{
				public int value;
				public ResponseJoin() { }
				public ResponseJoin(object[] args)
				{
					value = (System.Int32)args[0];
				}
			}
			/// <summary>
			/// Stores args[0] as text; a null element throws on ToString.
			/// </summary>
			private class BeepJoin
			{
				public string Synchronous;
				public BeepJoin() { }
				public BeepJoin(object[] args)
				{
					Synchronous = args[0].ToString();
				}
			}
			/// <summary>
			/// Stores args[0] as text; a null element throws on ToString.
			/// </summary>
			private class IntervalJoin
			{
				public string Interval;
				public IntervalJoin() { }
				public IntervalJoin(object[] args)
				{
					Interval = args[0].ToString();
				}
			}
			/// <summary>
			/// Integer vector; the positional constructor requires three boxed ints, in X, Y, Z
			/// order.
			/// </summary>
			private class VectorJoin
			{
				public int X;
				public int Y;
				public int Z;
				public VectorJoin() { }
				public VectorJoin(object[] args)
				{
					X = (System.Int32)args[0];
					Y = (System.Int32)args[1];
					Z = (System.Int32)args[2];
				}
				/// <summary>
				/// Copies X, Y and Z into a new proxy Vector3, so later changes to the join do not
				/// affect it.
				/// </summary>
				public static explicit operator Microsoft.Robotics.PhysicalModel.Proxy.Vector3(VectorJoin join)
				{
					return new Microsoft.Robotics.PhysicalModel.Proxy.Vector3()
					{
						X = join.X, 
						Y = join.Y, 
						Z = join.Z
					};
				}
			}
			#endregion
		}
		#endregion
		#endregion
		#region Main Page
		#region Internal Classes
		#endregion
		#endregion
	}
}
