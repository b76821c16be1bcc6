using System;
using System.Collections.Generic;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Microsoft.Ccr.Core;
using W3C.Soap;
using xml = System.Xml;

namespace Robotics.MoveArm_Sim2.ArmMover
{
	[System.ComponentModel.DisplayName("MoveArm_Sim2ArmMover")]
	[System.ComponentModel.Description("A user defined activity.")]
	[Contract(Contract.Identifier)]
	public class ArmMoverService : DsspServiceBase
	{
		[InitialStatePartner(Optional = true)]
		private ArmMoverState _state = null;

		[ServicePort("/MoveArm_Sim2/ArmMover", AllowMultipleInstances=false)]
		private ArmMoverOperations _mainPort = new ArmMoverOperations();

		[Partner("SubMgr", Contract = Microsoft.Dss.Services.SubscriptionManager.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.CreateAlways)]
		private Microsoft.Dss.Services.SubscriptionManager.SubscriptionManagerPort _subMgr = new Microsoft.Dss.Services.SubscriptionManager.SubscriptionManagerPort();

		[Partner("Timer", Contract=Microsoft.Robotics.Services.Sample.Timer.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting)]
		private Microsoft.Robotics.Services.Sample.Timer.Proxy.TimerOperations _timerPort = new Microsoft.Robotics.Services.Sample.Timer.Proxy.TimerOperations();

		[Partner("XInputController", Contract=Microsoft.Robotics.Services.Sample.XInputGamepad.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting)]
		private Microsoft.Robotics.Services.Sample.XInputGamepad.Proxy.XInputGamepadOperations _xInputControllerPort = new Microsoft.Robotics.Services.Sample.XInputGamepad.Proxy.XInputGamepadOperations();

		[Partner("MoveJoint", Contract=Robotics.MoveArm_Sim2.MoveJoint.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExistingOrCreate)]
		private MoveArm_Sim2.MoveJoint.MoveJointOperations _moveJointPort = new MoveArm_Sim2.MoveJoint.MoveJointOperations();


		public ArmMoverService(DsspServiceCreationPort creationPort) : 
				base(creationPort)
		{
		}

		protected override void Start()
		{
			// Without an initial state file the service starts with default joint angles and poll
			// interval.
			if(_state == null)
			{
				_state = new ArmMoverState();
			}

			SpawnIterator(DoStart);
		}

		IEnumerator<ITask> DoStart()
		{
			StartHandlers();
			yield break;
		}

		/// <summary>
		/// Handler function that begins to start listening on the ports relating to service functionality
		/// </summary>
		void StartHandlers()
		{
			base.Start();
		}

		[ServiceHandler(ServiceHandlerBehavior.Concurrent)]
		public virtual IEnumerator<ITask> GetHandler(Get get)
		{
			get.ResponsePort.Post(_state);
			yield break;
		}

		[ServiceHandler(ServiceHandlerBehavior.Concurrent)]
		public virtual IEnumerator<ITask> HttpGetHandler(Microsoft.Dss.Core.DsspHttp.HttpGet httpGet)
		{	
			httpGet.ResponsePort.Post(new Microsoft.Dss.Core.DsspHttp.HttpResponseType(_state));
			yield break;
		}

		[ServiceHandler(ServiceHandlerBehavior.Exclusive)]
		public virtual IEnumerator<ITask> ReplaceHandler(Replace replace)
		{
			_state = replace.Body;
			replace.ResponsePort.Post(DefaultReplaceResponseType.Instance);

			SendNotification<Replace>(_subMgr, replace);

			yield break;
		}

		[ServiceHandler(ServiceHandlerBehavior.Concurrent)]
		public virtual IEnumerator<ITask> SubscribeHandler(Subscribe subscribe)
		{
			var request = subscribe.Body;

			// On success the new subscriber immediately gets the full current state as a Replace;
			// a failed subscribe is ignored here.
			yield return Arbiter.Choice( SubscribeHelper(_subMgr, request, subscribe.ResponsePort),
				delegate(SuccessResult success)
				{
					// send the notification only after the service has responded to the request
					SendNotification<Replace>(_subMgr, request.Subscriber, _state);

				}, 
				delegate(Exception e) 
				{ 
				}
				);
		}

		/// <summary>
		/// Exclusive, so no other operation runs until the spawned handler signals Complete, which
		/// it does once the new interval is set and answered, while its loops go on running.
		/// </summary>
		[ServiceHandler(ServiceHandlerBehavior.Exclusive)]
		public virtual IEnumerator<ITask> SetPollIntervalHandler( SetPollInterval message )
		{
			// The SetPollInterval message handler is an Arbiter task. This gives control back to the scheduler while a state loop is waiting for the input.
			SetPollIntervalMessageHandler handler = new SetPollIntervalMessageHandler(this, base.Environment.TaskQueue);
			SpawnIterator<SetPollIntervalRequest, DsspResponsePort<SetPollIntervalResponse>>(message.Body, message.ResponsePort, handler.RunHandler);

			// Suspend this handler, we only want it to execute one instance at a time and we don't 
			// want to block warying about the numerous handler spawns
			yield return Arbiter.Receive(false, handler.Complete, CcrServiceBase.EmptyHandler<EmptyValue>);

			// Send out a notification to a perpertual subscriber ( no URI ) if the state changed
			if (handler.StateChanged)
			{
				SendNotification<Replace>(_subMgr, _state);
			}

			yield break;
		}

		private class HandlerBase : CcrServiceBase
		{
			private ArmMoverService _service = null;
			/// <summary>
			/// Outstanding-work counter. Every Increment must be paired with exactly one Decrement
			/// on each path, success or fault, or the handler either never completes or completes
			/// early.
			/// </summary>
			private int _count = 0;
			private bool _stateChanged = false;
			private Port<EmptyValue> _complete = new Port<EmptyValue>();
			private Port<EmptyValue> _shutdown = new Port<EmptyValue>();
			/// <summary>
			/// Each entry is the port array of a multi-port join; Decrement inspects these to
			/// discount messages that sit in a join which cannot yet fire.
			/// </summary>
			private List<Port<object>[]> _joins = new List<Port<object>[]>();

		
			public HandlerBase( ArmMoverService service, DispatcherQueue queue)
				: base(queue)
			{
				_service = service;
			}

			protected ArmMoverState State
			{
				get { return _service._state; }
			}

			public bool StateChanged
			{
				get { return _stateChanged; }
				set { _stateChanged = value; }
			}

			protected Microsoft.Robotics.Services.Sample.Timer.Proxy.TimerOperations TimerPort
			{
				get { return _service._timerPort; }
			}
			protected Microsoft.Robotics.Services.Sample.XInputGamepad.Proxy.XInputGamepadOperations XInputControllerPort
			{
				get { return _service._xInputControllerPort; }
			}
			protected MoveArm_Sim2.MoveJoint.MoveJointOperations MoveJointPort
			{
				get { return _service._moveJointPort; }
			}

			public Port<EmptyValue> Complete
			{
				get { return _complete; }
			}

			protected void Increment()
			{
				System.Threading.Interlocked.Increment(ref _count);
			}

			/// <summary>
			/// Completion test: decrements the outstanding-work counter and signals shutdown and
			/// completion once it drops to or below the number of messages parked in registered
			/// joins that cannot fire. A join is an emitter only when every one of its ports holds
			/// an item; a join missing any port's item keeps its items counted as parked,
			/// since they will never be consumed. Example: one single-port join with an empty port
			/// gives 0 parked, so completion fires only when the counter reaches 0.
			/// </summary>
			protected void Decrement()
			{
				int parked = 0;
				bool isEmitter = true;
				int count = 0;
				foreach( Port<object>[] list in _joins)
				{
					isEmitter = true;
					count = 0;
					foreach( Port<object> port in list)
					{
						if (port.ItemCount != 0)
						{
							count += port.ItemCount;
						}
						else
							isEmitter = false;
					}

					if (isEmitter == false)
					{
						parked += count;
					}
				}

				// Both ports are posted: _shutdown releases the WaitUntilComplete receive inside
				// RunHandler, _complete releases the waiting SetPollIntervalHandler unless RunHandler
				// already has.
				if (System.Threading.Interlocked.Decrement(ref _count) <= parked)
				{
					_shutdown.Post(EmptyValue.SharedInstance);
					_complete.Post(EmptyValue.SharedInstance);
				}
			}

			protected void Decrement(int count)
			{
				for (int i = 0; i < count; i++)
				{
					Decrement();
				}
			}

			protected void RegisterJoin(Port<object>[] join)
			{
				_joins.Add(join);
			}

			protected ITask WaitUntilComplete()
			{
				return Arbiter.Receive(false, _shutdown, NullDelegate);
			}

			protected static void NullDelegate(EmptyValue token) { }

			protected void SendNotification<T>(object notification) where T : DsspOperation, new()
			{
				_service.SendNotification<T>(_service._subMgr, notification);
			}

			protected void FaultHandler(Fault fault, string msg)
			{
				_service.LogError((xml.XmlQualifiedName)null, msg, fault);
			}

			/// <summary>
			/// Null maps to the empty string rather than throwing.
			/// </summary>
			protected static string Stringize(object obj)
			{
				if (obj == null)
					return string.Empty;
				return obj.ToString();
			}

			/// <summary>
			/// Counts as the end of the outstanding operation so the completion counter still
			/// balances after a fault.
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

			#region casting Helper Functions

			/// <summary>
			/// The Cast helpers return the type's default value for null, for values that are not
			/// IConvertible and on FormatException; other conversion exceptions such as
			/// OverflowException still propagate.
			/// </summary>
			protected static bool BoolCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToBoolean(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(bool);
			}

			protected static byte ByteCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToByte(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(byte);
			}

			protected static char CharCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToChar(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(char);
			}

			protected static decimal DecimalCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToDecimal(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(decimal);
			}

			protected static double DoubleCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToDouble(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(double);
			}

			protected static float FloatCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToSingle(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(float);
			}

			protected static int IntCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToInt32(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(int);
			}

			protected static long LongCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToInt64(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(long);
			}

			protected static sbyte SByteCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToSByte(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(sbyte);
			}

			protected static short ShortCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToInt16(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(short);
			}

			protected static uint UIntCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToUInt32(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(uint);
			}

			protected static ulong ULongCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToUInt64(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(ulong);
			}

			protected static ushort UShortCast(object obj)
			{
				if (obj != null && obj is IConvertible)
				{
					try
					{
						return ((IConvertible)obj).ToUInt16(System.Globalization.CultureInfo.InvariantCulture);
					}
					catch (System.FormatException)
					{
						// fall through
					}
				}

				return default(ushort);
			}

			#endregion

			#region List Helper Functions

			/// <summary>
			/// The List helpers never modify their argument; each returns a new copy with the
			/// change applied.
			/// </summary>
			protected List<T> ListAdd<T>(List<T> list, T item)
			{
				List<T> list2 = new List<T>(list);
				list2.Add(item);
				return list2;
			}

			protected List<T> ListConcat<T>(List<T> head,
			List<T> tail)
			{
				List<T> list = new List<T>(head);
				list.AddRange(tail);
				return list;
			}

			protected int ListIndex<T>(List<T> list,
			T item)
			{
				return list.IndexOf(item);
			}

			protected List<T> ListRemove<T>(List<T> list, int index)
			{
				List<T> list2 = new List<T>(list);
				list2.RemoveAt(index);
				return list2;
			}


			protected List<T> ListReverse<T>(List<T> list)
			{
				List<T> list2 = new List<T>(list);
				list2.Reverse();
				return list2;
			}

			protected List<T> ListSort<T>(List<T> list)
			{
				List<T> list2 = new List<T>(list);
				list2.Sort();
				return list2;
			}
			protected List<T> ListInsert<T>(List<T> list, T item, int index)
			{
				List<T> list2 = new List<T>(list);
				list2.Insert(index, item);
				return list2;
			}
			#endregion
		}

		private class SetPollIntervalMessageHandler : HandlerBase
		{
			private DsspResponsePort<SetPollIntervalResponse> _responsePort;

			private Port<int> _pollLoop;
			private Port<int> _startJointLoops;
			private Port<int> _gripperLoop;
			private Port<int> _wristRotateLoop;
			private Port<int> _wristLoop;
			private Port<int> _elbowLoop;
			private Port<int> _shoulderLoop;
			private Port<int> _baseLoop;
			
			private Port<object>[] _secondIntervalJoinPorts = new Port<object> [] { new Port<object>( )};
			private Port<object>[] _jointParamsJoinPorts = new Port<object> [] { new Port<object>( ) , new Port<object>( )};
			private Port<object>[] _secondJointParamsJoinPorts = new Port<object> [] { new Port<object>( ) , new Port<object>( )};
			private Port<object>[] _thirdJointParamsJoinPorts = new Port<object> [] { new Port<object>( ) , new Port<object>( )};
			private Port<object>[] _fourthJointParamsJoinPorts = new Port<object> [] { new Port<object>( ) , new Port<object>( )};
			private Port<object>[] _fifthJointParamsJoinPorts = new Port<object> [] { new Port<object>( ) , new Port<object>( )};
			private Port<object>[] _sixthJointParamsJoinPorts = new Port<object> [] { new Port<object>( ) , new Port<object>( )};
			private Port<object>[] _intervalJoinPorts = new Port<object> [] { new Port<object>( ) };


			public SetPollIntervalMessageHandler(ArmMoverService service, DispatcherQueue queue)
				: base(service, queue)
			{
				_pollLoop = new Port<int>();
				_startJointLoops = new Port<int>();
				_gripperLoop = new Port<int>();
				_wristRotateLoop = new Port<int>();
				_wristLoop = new Port<int>();
				_elbowLoop = new Port<int>();
				_shoulderLoop = new Port<int>();
				_baseLoop = new Port<int>();
				
				// Persistent receivers: each merge port keeps dispatching for as long as this
				// handler object lives, which lets the loops repost to themselves.
				Activate(Arbiter.Receive(true, _startJointLoops, _startJointLoopsHandler));
				Activate(Arbiter.Receive(true, _gripperLoop, _gripperLoopHandler));
				Activate(Arbiter.Receive(true, _wristRotateLoop, _wristRotateLoopHandler));
				Activate(Arbiter.Receive(true, _wristLoop, _wristLoopHandler));
				Activate(Arbiter.Receive(true, _elbowLoop, _elbowLoopHandler));
				Activate(Arbiter.Receive(true, _shoulderLoop, _shoulderLoopHandler));
				Activate(Arbiter.Receive(true, _baseLoop, _baseLoopHandler));
				Activate(Arbiter.Receive(true, _pollLoop, _pollLoopHandler));

				// Registered so Decrement can see items parked on this port when deciding
				// completion.
				RegisterJoin(_intervalJoinPorts);
				Activate(Arbiter.MultiplePortReceive(true, _intervalJoinPorts, _intervalJoinHandler));
			}

			public IEnumerator<ITask> RunHandler(SetPollIntervalRequest message, DsspResponsePort<SetPollIntervalResponse> responsePort)
			{
				// set info
				_responsePort = responsePort;

				Increment();

				// Set unconditionally, so a SetPollInterval that returns always sends a Replace
				// notification.
				StateChanged = true;

				// Update Our State directly, this is so we can show the user what is the current state on their web site
				State.PollInterval = message.PollInterval;

				// first post the response back to the requestor, then release the exclusive
				// SetPollIntervalHandler, since the loops below never finish on their own
				_responsePort.Post(new SetPollIntervalResponse());
				Complete.Post(EmptyValue.SharedInstance);

				Increment();
				// Starts the controller-polling loop via _pollLoop and the join, independent of
				// the one-shot 5000 ms wait below that starts the joint-sending loops.
				_pollLoop.Post(State.PollInterval);

				Microsoft.Robotics.Services.Sample.Timer.Proxy.SetTimerRequest request = new Microsoft.Robotics.Services.Sample.Timer.Proxy.SetTimerRequest();
				// One fixed 5000 ms delay before the six joint-sending loops start; it does not
				// use the requested poll interval.
				request.Interval = 5000;

				Increment();

				Activate(
				
				Arbiter.Choice(
					TimerPort.Wait(request),
					OnStartWaitSuccess, // success
					delegate( Fault fault )
					{
						// failed to get time from Timer service
						FaultHandler(fault, "TimerPort.Wait(request)");
						Decrement();
					}
				));

				// Balances the Increment made at entry; the counter only reaches its completion
				// threshold once every pending operation above has also finished.
				Decrement();
				yield return WaitUntilComplete();

				yield break;
			}

			void _pollLoopHandler(int message)
			{
				Increment();
				_intervalJoinPorts[0].Post(message);
				Decrement();
			}



			/// <summary>
			/// Fires once per item on the single join port. args.Length is decremented at the end
			/// because each posted item was counted by the Increment before its post.
			/// </summary>
			void _intervalJoinHandler(object[] args)
			{
				IntervalJoin join = new IntervalJoin(args);

				Increment();

				Activate(Arbiter.Choice(

						// first parameter to the Choice is the statement that executes the operation
						TimerPort.Wait((Microsoft.Robotics.Services.Sample.Timer.Proxy.SetTimerRequest)join),

						// second parameter to the Choice is what to do when the operation succeeds
						OnPollWaitSuccess, // success

						// as a third parameter we pass in a type safe fault handler, basically a function
						// that handles the error if the request fails, it could have come back as not found!
						delegate( Fault fault )
						{
							// failed to get time from Timer service
							FaultHandler(fault, "TimerPort.Wait((timer.SetTimerRequest)message)");
							Decrement();
						}
					));



				// Releases one count per argument consumed from the join, matching the Increments
				// made when those items were posted.
				Decrement(args.Length);
			}

			private class IntervalJoin
			{		
				public int Interval;


				public IntervalJoin()
				{
						// empty constructor
				}
		

				/// <summary>
				/// The first argument is unboxed straight to int; anything else posted to the join
				/// port throws InvalidCastException.
				/// </summary>
				public IntervalJoin( object[] args )
				{
					// we completely bypass the type system - a more robust solution would be to look if its null
					// or better yet use the overloaded as operator supported by all port sets.
					Interval = (int)args[0];
				}

				public static explicit operator Microsoft.Robotics.Services.Sample.Timer.Proxy.SetTimerRequest( IntervalJoin join )
				{
					return new Microsoft.Robotics.Services.Sample.Timer.Proxy.SetTimerRequest
					{
						Interval = join.Interval
					};
				}
			}

			private class JointParamsJoin
			{
				public string JointName;
				public string Angle;


				public JointParamsJoin()
				{
				}


				public JointParamsJoin( object[] args )
				{
					JointName = args[0].ToString();
					Angle = args[1].ToString();
				}
			}

			void OnStartWaitSuccess(Microsoft.Dss.ServiceModel.Dssp.DefaultSubmitResponseType response)
			{
				Increment();
				_startJointLoops.Post(State.PollInterval);
				Decrement();
			}

			void OnPollWaitSuccess(Microsoft.Dss.ServiceModel.Dssp.DefaultSubmitResponseType response)
			{
				// this task is a result destination of the first wait port
				Increment();
				// Re-arms the polling loop: the value flows through _pollLoop into the
				// single-port join and starts another timer wait, so controller polling repeats
				// until a timer fault stops it.
				_pollLoop.Post(State.PollInterval);

				Increment();

				Activate(Arbiter.Choice(
						
							XInputControllerPort.Get(new Microsoft.Dss.ServiceModel.Dssp.GetRequestType()),
							
							// if success, complete decrement and return
							OnGamepadGetSuccess, 
							
							// or failure, complete debug line.
							delegate( Fault fault )
							{
								FaultHandler(fault, "XInputControllerPort.Get(new dssp.GetRequestType())");
								Decrement();
							}
						));
				Decrement();
			}

			/// <summary>
			/// Runs once per poll and nudges the stored angles; it only changes state and the joint
			/// loops pick up the new values on their next send. Each axis uses a dead zone of 0.1
			/// and a fast step above 0.8, for example RightX 0.5 subtracts 0.02 from WristRotate4,
			/// RightX 0.9 subtracts 0.05, and RightX 0.05 leaves it unchanged. Angles are not
			/// clamped to any range.
			/// </summary>
			void OnGamepadGetSuccess(Microsoft.Robotics.Services.Sample.XInputGamepad.Proxy.XInputGamepadState response)
			{
				if( response.Thumbsticks.RightX > .8 )
				{
					StateChanged = true;
					// The double result is narrowed back to float through FloatCast, which returns
					// 0 if the value cannot be converted.
					State.WristRotate4 = FloatCast(State.WristRotate4-.05);
				}
				else if( response.Thumbsticks.RightX < -.8 )
				{
					StateChanged = true;
					State.WristRotate4 = FloatCast(State.WristRotate4+.05);
				}
				else if (response.Thumbsticks.RightX > .1 )
				{
					StateChanged = true;
					State.WristRotate4 = FloatCast(State.WristRotate4-.02);
				}
				else if( response.Thumbsticks.RightX < -.1 )
				{
					StateChanged = true;
					State.WristRotate4 = FloatCast(State.WristRotate4+.02);
				}

				// X takes priority over B when both are pressed; likewise Y over A below. The
				// gripper step is 0.2 per poll, larger than the stick steps.
				if(response.Buttons.X)
				{
					StateChanged = true;
					State.Gripper5 = FloatCast(State.Gripper5-.2);
				}
				else if(response.Buttons.B)
				{
					StateChanged = true;
					State.Gripper5 = FloatCast(State.Gripper5+.2);
				}

				if(response.Buttons.Y)
				{
					StateChanged = true;
					State.Wrist3 = FloatCast(State.Wrist3+.05);
				}
				else if(response.Buttons.A)
				{
					StateChanged = true;
					State.Wrist3 = FloatCast(State.Wrist3-.05);
				}
				
				if(response.Thumbsticks.RightY > .8)
				{
					StateChanged = true;
					State.Elbow2 = FloatCast(State.Elbow2+.05);
				}
				else if(response.Thumbsticks.RightY<-.8)
				{
					StateChanged = true;
					State.Elbow2 = FloatCast(State.Elbow2-.05);
				}
				else if(response.Thumbsticks.RightY > .1)
				{
					StateChanged = true;
					State.Elbow2 = FloatCast(State.Elbow2+.02);
				}
				else if(response.Thumbsticks.RightY<-.1)
				{
					StateChanged = true;
					State.Elbow2 = FloatCast(State.Elbow2-.02);
				}
				


				// Shoulder is inverted relative to Elbow: pushing LeftY up decreases Shoulder1
				// while RightY up increases Elbow2.
				if (response.Thumbsticks.LeftY > .8)
				{
					StateChanged = true;
					State.Shoulder1 = FloatCast(State.Shoulder1-.05);
				}
				else if (response.Thumbsticks.LeftY < -.8)
				{
					StateChanged = true;
					State.Shoulder1 = FloatCast(State.Shoulder1+.05);
				}
				else if (response.Thumbsticks.LeftY > .1)
				{
					StateChanged = true;
					State.Shoulder1 = FloatCast(State.Shoulder1-.02);
				}
				else if (response.Thumbsticks.LeftY < -.1)
				{
					StateChanged = true;
					State.Shoulder1 = FloatCast(State.Shoulder1+.02);
				}
				
				if( response.Thumbsticks.LeftX > .8 )
				{
					StateChanged = true;
					State.Base0 = FloatCast(State.Base0 +.05);
				}
				else if( response.Thumbsticks.LeftX < -.8 )
				{
					StateChanged = true;
					State.Base0 = FloatCast(State.Base0-.05);
				}
				else if (response.Thumbsticks.LeftX > .1)
				{
					StateChanged = true;
					State.Base0 = FloatCast(State.Base0 +.02);
				}
				else if( response.Thumbsticks.LeftX < -.1 )
				{
					StateChanged = true;
					State.Base0 = FloatCast(State.Base0-.02);
				}

				Decrement();
			}

			/// <summary>
			/// Fans the tick out to the six per-joint ports, one Increment per post so each joint
			/// handler's Decrement has a matching count, then drops this handler's own count.
			/// </summary>
			void _startJointLoopsHandler(int message)
			{
				Increment();
				_gripperLoop.Post(message);
				Increment();
				_wristRotateLoop.Post(message);
				Increment();
				_wristLoop.Post(message);
				Increment();
				_elbowLoop.Post(message);
				Increment();
				_shoulderLoop.Post(message);
				Increment();
				_baseLoop.Post(message);

				Decrement();
			}

			void _gripperLoopHandler(int message)
			{
				MoveArm_Sim2.MoveJoint.JointParamsRequest request = new Robotics.MoveArm_Sim2.MoveJoint.JointParamsRequest();
				request.Angle = State.Gripper5;
				request.JointName = "Gripper-Joint5";

				Increment();
				Activate( Arbiter.Choice (

					MoveJointPort.JointParams( request ),
					OnGripperJointParamsSuccess, // success

					// as a third parameter we pass in a type safe fault handler, basically a function
					// that handles the error if the request fails, it could have come back as not found!
					delegate( Fault fault )
					{
						FaultHandler(fault, "MoveJointPort.JointParams(request)");
						Decrement();
					}
				));

				Decrement();
			}

			void _wristRotateLoopHandler(int message)
			{
				MoveArm_Sim2.MoveJoint.JointParamsRequest request = new Robotics.MoveArm_Sim2.MoveJoint.JointParamsRequest();
				request.Angle = State.WristRotate4;
				request.JointName = "WristRotate-Joint4";

				Increment();
				Activate( Arbiter.Choice (

					MoveJointPort.JointParams( request ),
					OnWristRotateJointParamsSuccess, // success

					// as a third parameter we pass in a type safe fault handler, basically a function
					// that handles the error if the request fails, it could have come back as not found!
					delegate( Fault fault )
					{
						FaultHandler(fault, "MoveJointPort.JointParams(request)");
						Decrement();
					}
				));

				Decrement();
			}

			void _wristLoopHandler(int message)
			{
				MoveArm_Sim2.MoveJoint.JointParamsRequest request = new Robotics.MoveArm_Sim2.MoveJoint.JointParamsRequest();
				request.Angle = State.Wrist3;
				request.JointName = "Wrist-Joint3";

				Increment();
				Activate( Arbiter.Choice (

					MoveJointPort.JointParams( request ),
					OnWristJointParamsSuccess, // success

					// as a third parameter we pass in a type safe fault handler, basically a function
					// that handles the error if the request fails, it could have come back as not found!
					delegate( Fault fault )
					{
						FaultHandler(fault, "MoveJointPort.JointParams(request)");
						Decrement();
					}
				));

				Decrement();
			}

			void _elbowLoopHandler(int message)
			{
				MoveArm_Sim2.MoveJoint.JointParamsRequest request = new Robotics.MoveArm_Sim2.MoveJoint.JointParamsRequest();
				request.Angle = State.Elbow2;
				request.JointName = "Elbow-Joint2";

				Increment();
				Activate( Arbiter.Choice (

					MoveJointPort.JointParams( request ),
					OnElbowJointParamsSuccess, // success

					// as a third parameter we pass in a type safe fault handler, basically a function
					// that handles the error if the request fails, it could have come back as not found!
					delegate( Fault fault )
					{
						FaultHandler(fault, "MoveJointPort.JointParams(request)");
						Decrement();
					}
				));

				Decrement();
			}

			void _shoulderLoopHandler(int message)
			{
				MoveArm_Sim2.MoveJoint.JointParamsRequest request = new Robotics.MoveArm_Sim2.MoveJoint.JointParamsRequest();
				request.Angle = State.Shoulder1;
				request.JointName = "Shoulder-Joint1";

				Increment();
				Activate( Arbiter.Choice (

					MoveJointPort.JointParams( request ),
					OnShoulderJointParamsSuccess, // success

					// as a third parameter we pass in a type safe fault handler, basically a function
					// that handles the error if the request fails, it could have come back as not found!
					delegate( Fault fault )
					{
						FaultHandler(fault, "MoveJointPort.JointParams(request)");
						Decrement();
					}
				));

				Decrement();
			}

			void _baseLoopHandler(int message)
			{
				MoveArm_Sim2.MoveJoint.JointParamsRequest request = new Robotics.MoveArm_Sim2.MoveJoint.JointParamsRequest();
				request.Angle = State.Base0;
				request.JointName = "Base-Joint0";

				Increment();
				Activate( Arbiter.Choice (

					MoveJointPort.JointParams( request ),
					OnBaseJointParamsSuccess, // success

					// as a third parameter we pass in a type safe fault handler, basically a function
					// that handles the error if the request fails, it could have come back as not found!
					delegate( Fault fault )
					{
						FaultHandler(fault, "MoveJointPort.JointParams(request)");
						Decrement();
					}
				));


				Decrement();
			}

			void OnGripperJointParamsSuccess(Robotics.MoveArm_Sim2.MoveJoint.JointParamsResponse response)
			{
				Increment();
				// Reposting to its own merge port makes each joint handler loop forever: every
				// successful JointParams reply triggers the next send of the current angle for the
				// same joint. A fault breaks that joint's loop, since the fault path only
				// decrements.
				_gripperLoop.Post(500);
				Decrement();
			}
			void OnWristRotateJointParamsSuccess(Robotics.MoveArm_Sim2.MoveJoint.JointParamsResponse response)
			{
				Increment();
				_wristRotateLoop.Post(500);
				Decrement();
			}
			void OnWristJointParamsSuccess(Robotics.MoveArm_Sim2.MoveJoint.JointParamsResponse response)
			{
				Increment();
				_wristLoop.Post(500);
				Decrement();
			}
			void OnElbowJointParamsSuccess(Robotics.MoveArm_Sim2.MoveJoint.JointParamsResponse response)
			{
				Increment();
				_elbowLoop.Post(500);
				Decrement();
			}
			void OnShoulderJointParamsSuccess(Robotics.MoveArm_Sim2.MoveJoint.JointParamsResponse response)
			{
				Increment();
				_shoulderLoop.Post(500);
				Decrement();
			}
			void OnBaseJointParamsSuccess(Robotics.MoveArm_Sim2.MoveJoint.JointParamsResponse response)
			{
				Increment();
				_baseLoop.Post(500);
				Decrement();
			}

		}
	}
}
