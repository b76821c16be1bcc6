/*
 * Hosts a DSS service whose state holds arm joint angles and a poll interval; on each timer tick a
 * gamepad read nudges the angles, and all joint angles are sent as target poses to the
 * articulated-arm partner. Start writes initial values through StartHandler and only then starts
 * the service's own operation handlers. A SetPollInterval request stores the interval, answers the
 * caller and starts a loop in SetPollIntervalMessageHandler, which chains a timer wait, a gamepad
 * read and the pose sends through CCR ports that re-post themselves. Both handler classes derive
 * from HandlerBase, which reads and writes the service's live _state and counts outstanding
 * messages so a handler can signal when its work has drained. A fault on the gripper or base pose
 * leads to a beep and then a wait on a second timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using W3C.Soap;
using Ccr = Microsoft.Ccr.Core;
using Dssp = Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Microsoft.Dss.Services.SubscriptionManager;
using Microsoft.Robotics.Services.ArticulatedArm.Proxy;
using Microsoft.Robotics.PhysicalModel.Proxy;
using Microsoft.Robotics.Services.Sample.XInputGamepad.Proxy;
using Microsoft.Robotics.Services.Sample.XInputGamepad;
using Microsoft.Robotics.Services.Sample.Sound.Proxy;
using Microsoft.Robotics.Services.Sample.Sound;
using Microsoft.Robotics.Services.Sample.Timer.Proxy;
using Microsoft.Robotics.Services.Sample.Timer;
using System.Xml;
using System.Globalization;


namespace Robotics.Movearm_real2.ArmMover
{
    using Robotics.MoveArm_Sim2.ArmMover;

    /// <summary>
    /// Get, HttpGet and Subscribe are marked Concurrent and may run side by side, while Replace and
    /// SetPollInterval are Exclusive and run alone in the service interleave.
    /// </summary>
    [Contract(Contract.Identifier)]
    [DisplayName("Movearm_real2ArmMover")]
    [Description("Move the Lynx L6 arm with an Xbox controller.")]
    public class ArmMoverService : DsspServiceBase
    {
        /// <summary>
        /// _state
        /// </summary>
        [InitialStatePartner(Optional = true)]
        private ArmMoverState _state;
        
        
        /// <summary>
        /// _main Port
        /// </summary>
        [ServicePort("/Movearm_real2/ArmMover", AllowMultipleInstances=false)]
        private ArmMoverOperations _mainPort = new ArmMoverOperations();
        
        
        /// <summary>
        /// Holds the subscriber list; every notification in this file, from the service or from
        /// HandlerBase, is sent through this port.
        /// </summary>
        [Partner("SubMgr", Contract = Microsoft.Dss.Services.SubscriptionManager.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExistingOrCreate)]
        private SubscriptionManagerPort _subMgr = new SubscriptionManagerPort();
        
        /// <summary>
        /// Drives the poll loop: each tick is one Wait request carrying the current PollInterval.
        /// </summary>
        [Partner("Timer", Contract = Microsoft.Robotics.Services.Sample.Timer.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting)]
        private TimerOperations _timerPort = new TimerOperations();
        
        /// <summary>
        /// Used only for the beep that follows a gripper or base pose fault.
        /// </summary>
        [Partner("SoundPlayer", Contract = Microsoft.Robotics.Services.Sample.Sound.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting)]
        private SoundOperations _soundPlayerPort = new SoundOperations();
        
        /// <summary>
        /// A second timer partner, used only for the fixed wait after a beep and kept apart from
        /// the poll loop's timer.
        /// </summary>
        [Partner("Timer0", Contract = Microsoft.Robotics.Services.Sample.Timer.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting)]
        private TimerOperations _timer0Port = new TimerOperations();
        
        /// <summary>
        /// Queried once per tick with a Get; its thumbsticks and buttons change the joint angles.
        /// </summary>
        [Partner("XInputController", Contract = Microsoft.Robotics.Services.Sample.XInputGamepad.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting)]
        private XInputGamepadOperations _xInputControllerPort = new XInputGamepadOperations();
        
        /// <summary>
        /// Receives six SetJointTargetPose requests per tick, one for each joint name in
        /// _sendPosesHandler.
        /// </summary>
        [Partner("LynxMotionLynx6Arm", Contract = Microsoft.Robotics.Services.ArticulatedArm.Proxy.Contract.Identifier, CreationPolicy = PartnerCreationPolicy.UseExisting)]
        private ArticulatedArmOperations _lynxMotionLynx6ArmPort = new ArticulatedArmOperations();
        
        /// <summary>
        /// Service Constructor
        /// </summary>
        public ArmMoverService(DsspServiceCreationPort creationPort) : 
                base(creationPort)
        {
        }
        
        /// <summary>
        /// Service Start
        /// </summary>
        protected override void Start()
        {
            // _state is null when the optional initial-state partner supplied nothing; a fresh
            // object is made so StartHandler has something to write into.
            if(_state == null) { _state = new ArmMoverState(); }
            // Start returns at once, and the rest of start-up runs as a CCR iterator so it can
            // wait on ports without blocking a thread.
            SpawnIterator(DoStart);
        }

        /// <summary>
        /// Order matters here: the initial values are written first, and base.Start(), which
        /// activates the service's attributed handlers, runs only afterwards, so the first Get or
        /// Replace sees the initialised state.
        /// </summary>
        IEnumerator<ITask> DoStart() 
        {
            // StartHandler runs on the service's own dispatcher queue and writes into the same
            // _state object through HandlerBase.State.
            StartHandler startHandler = new StartHandler(
                this, Environment.TaskQueue);
            SpawnIterator(startHandler.RunHandler);
            // This is a non-persistent receive, so only the first item on Complete is consumed;
            // the iterator resumes once StartHandler's message count has drained.
            yield return Arbiter.Receive(false, startHandler.Complete, CcrServiceBase.EmptyHandler);
            StartHandlers();
            yield break;
        }

        void StartHandlers()
        {
            // Runs the DsspServiceBase start-up, after which requests posted to _mainPort are
            // dispatched to the handlers below.
            base.Start();
            return;
        }

        [ServiceHandler(ServiceHandlerBehavior.Concurrent)]
        public virtual IEnumerator<ITask> GetHandler(Get get)
        {
            // Answers with the current _state as it stands, including any angles the poll loop has
            // already changed.
            get.ResponsePort.Post(_state);
            yield break;
        }

        [ServiceHandler(ServiceHandlerBehavior.Concurrent)]
        public virtual IEnumerator<ITask> HttpGetHandler(HttpGet httpGet)
        {
            // Uses the same state, wrapped for the HTTP GET response.
            httpGet.ResponsePort.Post(new HttpResponseType(_state));
            yield break;
        }

        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public virtual IEnumerator<ITask> ReplaceHandler(Replace replace)
        {
            // The whole state is swapped, PollInterval and joint angles included; a running poll
            // loop sees the new object on its next access because HandlerBase.State always reads
            // _service._state.
            _state = replace.Body;
            // The requester is answered before subscribers are notified.
            replace.ResponsePort.Post(DefaultReplaceResponseType.Instance);
            // The Replace message itself is the notification, so subscribers receive the new body.
            SendNotification<Replace>(_subMgr, replace);

            yield break;
        }

        [ServiceHandler(ServiceHandlerBehavior.Concurrent)]
        public virtual IEnumerator<ITask> SubscribeHandler(Subscribe subscribe)
        {
            SubscribeRequestType request = subscribe.Body;
            // SubscribeHelper registers the subscriber with _subMgr and answers on the given
            // response port; the Choice waits for its outcome, and on failure the empty delegate
            // does nothing more.
            yield return Arbiter.Choice(
                SubscribeHelper(_subMgr, request, subscribe.ResponsePort),
                delegate(SuccessResult success)
                {
                    // Only the new subscriber gets this Replace, which carries the full current
                    // state, so it starts in step without waiting for the next change.
                    SendNotification<Replace>(_subMgr, request.Subscriber, _state);
                },
                delegate(Exception ex)
                {
                })
                ;
            yield break;
        }
        
        /// <summary>
        /// Set Poll Interval Handler
        /// </summary>
        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public virtual IEnumerator<ITask> SetPollIntervalHandler(SetPollInterval message)
        {
            // A new handler instance is built for every request, with its own ports and its own
            // poll loop; every loop reads the shared State.PollInterval each time it re-arms, so a
            // new value also changes the period of loops that are already running.
            SetPollIntervalMessageHandler setPollIntervalMessageHandler = 
                    new SetPollIntervalMessageHandler(
                            this, Environment.TaskQueue);
            // The request body and response port are handed to RunHandler so that the handler
            // itself answers the caller.
            SpawnIterator<SetPollIntervalRequest, DsspResponsePort<SetPollIntervalResponse>>(
                message.Body, 
                message.ResponsePort, 
                setPollIntervalMessageHandler.RunHandler);
            // The handler signals Complete once the new interval is set and answered. Until then
            // this exclusive handler keeps running, which holds back other operations.
            yield return Arbiter.Receive(false, setPollIntervalMessageHandler.Complete, CcrServiceBase.EmptyHandler);
            // RunHandler sets StateChanged to true before it posts Complete, so this notification
            // goes out on every SetPollInterval.
            if(setPollIntervalMessageHandler.StateChanged)
            {
                // Subscribers receive the whole _state, including the new PollInterval, as a
                // Replace.
                SendNotification<Replace>(_subMgr, _state);
            }
            yield break;
        }
        
        /// <summary>
        /// HandlerBase
        /// </summary>
        private class HandlerBase : CcrServiceBase
        {
            /// <summary>
            /// Back-reference used for the live state, the partner ports, logging and
            /// notifications.
            /// </summary>
            private ArmMoverService _service;
            /// <summary>
            /// Number of messages posted but not yet consumed by this handler; it is changed with
            /// Interlocked because CCR receivers can run on several threads at once.
            /// </summary>
            private int _count;
            /// <summary>
            /// Read by SetPollIntervalHandler after Complete to decide whether subscribers must be
            /// notified.
            /// </summary>
            private bool _stateChanged;
            /// <summary>
            /// Signal for the service side, which waits on it with a single receive.
            /// </summary>
            private Ccr.Port<EmptyValue> _complete;
            /// <summary>
            /// Posted together with _complete; it is what WaitUntilComplete listens on inside the
            /// handler's own iterator.
            /// </summary>
            private Ccr.Port<EmptyValue> _shutdown;
            /// <summary>
            /// Port arrays of the registered joins, which Decrement scans so that items stranded in
            /// a join that cannot fire yet do not keep the handler open.
            /// </summary>
            private List<Ccr.Port<Object>[]> _joins;

            public HandlerBase(
                ArmMoverService service,
                Microsoft.Ccr.Core.DispatcherQueue queue) : 
                    base(queue)
            {
                _service = service;
                // Both signal ports start empty, so a receive on Complete and WaitUntilComplete
                // stay pending until Decrement or a handler posts to them.
                _complete = new Ccr.Port<EmptyValue>();
                _shutdown = new Ccr.Port<EmptyValue>();
                _joins = new List<Ccr.Port<Object>[]>();
            }

            /// <summary>
            /// Reads _service._state on every access rather than caching it, so a Replace on the
            /// service is seen at once by a running handler.
            /// </summary>
            protected ArmMoverState State
            {
                get { return _service._state; }
            }
            
            public bool StateChanged
            {
                get { return _stateChanged; }
                set { _stateChanged = value; }
            }

            /// <summary>
            /// The partner ports are exposed as properties so the nested handlers use the service's
            /// own connections.
            /// </summary>
            protected TimerOperations TimerPort
            {
                get { return _service._timerPort; }
            }
        
            protected SoundOperations SoundPlayerPort
            {
                get { return _service._soundPlayerPort; }
            }
        
            protected TimerOperations Timer0Port
            {
                get { return _service._timer0Port; }
            }
        
            protected XInputGamepadOperations XInputControllerPort
            {
                get { return _service._xInputControllerPort; }
            }
        
            protected ArticulatedArmOperations LynxMotionLynx6ArmPort
            {
                get { return _service._lynxMotionLynx6ArmPort; }
            }

            /// <summary>
            /// The service waits on this port with a non-persistent receive, so it acts on the
            /// first item only.
            /// </summary>
            public Ccr.Port<EmptyValue> Complete
            {
                get { return _complete; }
            }

            /// <summary>
            /// Called before each post or partner request whose answer will later be matched by one
            /// Decrement.
            /// </summary>
            protected void Increment()
            {
                System.Threading.Interlocked.Increment(ref _count);
            }

            /// <summary>
            /// After lowering the count, Decrement compares it with the number of items sitting in
            /// joins that cannot fire yet; for example, a three-port join with one item on each of
            /// two ports and none on the third adds 2 to joined, so a count falling to 2 signals
            /// completion.
            /// </summary>
            protected void Decrement()
            {
                // count all joined messages that haven't been consumed
                int joined = 0;
                // A single-port join never adds to joined: if its port holds an item, every port
                // is present, and otherwise the sum is zero.
                foreach (Ccr.Port<Object>[] join in _joins)
                {
                    // see if all the messages are present
                    bool allPresent = true;
                    int sum = 0;
                    foreach (Ccr.Port<Object> port in join)
                    {
                        if (port.ItemCount > 0)
                            sum += port.ItemCount;
                        else allPresent = false;
                    }
                    // Only joins still missing an item are discounted; a join with an item on
                    // every port is about to fire and so still counts as pending work.
                    if (!allPresent) joined += sum;
                }

                // Interlocked.Decrement returns the new value, and using <= instead of == lets
                // completion fire even if the count falls below joined; for example, a count of 1
                // with no partial joins becomes 0, and both ports are posted.
                if (System.Threading.Interlocked.Decrement(ref _count) <= joined)
                {
                    // _shutdown is for the handler's own iterator and _complete is for the service
                    // that spawned it.
                    _shutdown.Post(EmptyValue.SharedInstance);
                    _complete.Post(EmptyValue.SharedInstance);
                }
            }

            /// <summary>
            /// Used after a join fires to release one count for each message the join consumed; a
            /// count of zero or less does nothing.
            /// </summary>
            protected void Decrement(int count)
            {
                for (int i = 0; i < count; i++) Decrement();
            }

            /// <summary>
            /// Only joins registered here take part in Decrement's scan.
            /// </summary>
            protected void RegisterJoin(Ccr.Port<Object>[] join)
            {
                _joins.Add(join);
            }

            /// <summary>
            /// Returned as an ITask so an iterator can yield on it; because the receive is
            /// non-persistent, it ends after one shutdown signal.
            /// </summary>
            protected Ccr.ITask WaitUntilComplete()
            {
                return Ccr.Arbiter.Receive(false, _shutdown, delegate(EmptyValue token) { });
            }

            protected static void NullDelegate(EmptyValue token) { }

            /// <summary>
            /// Notifies every subscriber held by the service's _subMgr, using the given body.
            /// </summary>
            protected void SendNotification<T>(object notification) where T : DsspOperation, new()
            {
                _service.SendNotification<T>(_service._subMgr, notification);
            }

            /// <summary>
            /// Only logs; the caller must still Decrement for the failed request.
            /// </summary>
            protected void FaultHandler(Fault fault, string msg)
            {
                _service.LogError((XmlQualifiedName)null, msg, fault);
            }

            /// <summary>
            /// Null maps to the empty string, and any other value uses its ToString.
            /// </summary>
            protected static string Stringize(object obj)
            {
                return (obj != null) ? obj.ToString() : String.Empty;
            }

            /// <summary>
            /// Fallback for a partner fault that no handler needs: it logs the fault and releases
            /// that request's count.
            /// </summary>
            protected void UnhandledResponse(Fault fault)
            {
                _service.LogError("Unhandled fault response from partner service", fault);
                Decrement();
            }

            /// <summary>
            /// The same fallback for a success response whose content is not needed.
            /// </summary>
            protected void UnhandledResponse<T>(T response)
            {
                Decrement();
            }
            
        /// <summary>
        /// Each Cast helper converts through IConvertible with the invariant culture: null or a
        /// value that is not IConvertible gives the type's default, and so does a FormatException,
        /// while other conversion exceptions reach the caller; for example, FloatCast(0.15) gives
        /// 0.15f and FloatCast("abc") gives 0.
        /// </summary>
        protected static bool BoolCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToBoolean(CultureInfo.InvariantCulture) : default(bool);
            }
            catch(FormatException) 
            {
                return default(bool);
            }
        }

        
        /// <summary>
        /// The range is still checked: ByteCast(300) throws OverflowException, which the catch
        /// below does not handle.
        /// </summary>
        protected static Byte ByteCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToByte(CultureInfo.InvariantCulture) : default(Byte);
            }
            catch(FormatException) 
            {
                return default(Byte);
            }
        }

        
        protected static Char CharCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToChar(CultureInfo.InvariantCulture) : default(Char);
            }
            catch(FormatException) 
            {
                return default(Char);
            }
        }

        
        protected static Decimal DecimalCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToDecimal(CultureInfo.InvariantCulture) : default(Decimal);
            }
            catch(FormatException) 
            {
                return default(Decimal);
            }
        }

        
        protected static Double DoubleCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToDouble(CultureInfo.InvariantCulture) : default(Double);
            }
            catch(FormatException) 
            {
                return default(Double);
            }
        }

        
        /// <summary>
        /// The handlers pass sums such as State.Elbow2 + 0.025 through here as object, and this
        /// turns them back into a float.
        /// </summary>
        protected static float FloatCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToSingle(CultureInfo.InvariantCulture) : default(float);
            }
            catch(FormatException) 
            {
                return default(float);
            }
        }

        
        /// <summary>
        /// Converting from double rounds to the nearest integer with ties to even, so IntCast(2.5)
        /// gives 2 and IntCast(3.5) gives 4.
        /// </summary>
        protected static Int32 IntCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToInt32(CultureInfo.InvariantCulture) : default(Int32);
            }
            catch(FormatException) 
            {
                return default(Int32);
            }
        }

        
        protected static Int64 LongCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToInt64(CultureInfo.InvariantCulture) : default(Int64);
            }
            catch(FormatException) 
            {
                return default(Int64);
            }
        }

        
        protected static SByte SByteCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToSByte(CultureInfo.InvariantCulture) : default(SByte);
            }
            catch(FormatException) 
            {
                return default(SByte);
            }
        }

        
        protected static Int16 ShortCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToInt16(CultureInfo.InvariantCulture) : default(Int16);
            }
            catch(FormatException) 
            {
                return default(Int16);
            }
        }

        
        protected static UInt32 UIntCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToUInt32(CultureInfo.InvariantCulture) : default(UInt32);
            }
            catch(FormatException) 
            {
                return default(UInt32);
            }
        }

        
        protected static UInt64 ULongCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToUInt64(CultureInfo.InvariantCulture) : default(UInt64);
            }
            catch(FormatException) 
            {
                return default(UInt64);
            }
        }

        
        protected static UInt16 UShortCast(Object obj)
        {
            try 
            { 
                return (obj != null && obj is IConvertible) ? ((IConvertible)obj).ToUInt16(CultureInfo.InvariantCulture) : default(UInt16);
            }
            catch(FormatException) 
            {
                return default(UInt16);
            }
        }

        /// <summary>
        /// Each List helper returns a new list and leaves its argument unchanged; a null list makes
        /// the List constructor throw ArgumentNullException.
        /// </summary>
        protected List<T> ListAdd<T>(List<T> list, T item)
        {
            List<T> tmp = new List<T>(list);
            tmp.Add(item);
            return tmp;
        }

        protected List<T> ListConcat<T>(List<T> head, List<T> tail)
        {
            List<T> tmp = new List<T>(head);
            tmp.AddRange(tail);
            return tmp;
        }

        /// <summary>
        /// Returns -1 when the item is absent, as List.IndexOf does.
        /// </summary>
        protected Int32 ListIndex<T>(List<T> list, T item)
        {
            return list.IndexOf(item);
        }

        /// <summary>
        /// An index outside 0 to Count-1 makes RemoveAt throw ArgumentOutOfRangeException.
        /// </summary>
        protected List<T> ListRemove<T>(List<T> list, Int32 index)
        {
            List<T> tmp = new List<T>(list);
            tmp.RemoveAt(index);
            return tmp;
        }

        protected List<T> ListReverse<T>(List<T> list)
        {
            List<T> tmp = new List<T>(list);
            tmp.Reverse();
            return tmp;
        }

        /// <summary>
        /// Uses T's default comparer, so a T that cannot be compared makes Sort throw
        /// InvalidOperationException.
        /// </summary>
        protected List<T> ListSort<T>(List<T> list)
        {
            List<T> tmp = new List<T>(list);
            tmp.Sort();
            return tmp;
        }

        /// <summary>
        /// The index may equal Count, which appends the item; any larger index makes Insert throw.
        /// </summary>
        protected List<T> ListInsert<T>(List<T> list, T item, Int32 index)
        {
            List<T> tmp = new List<T>(list);
            tmp.Insert(index, item);
            return tmp;
        }
    }

        /// <summary>
        /// Writes fixed initial values into the state once and then finishes.
        /// </summary>
        private class StartHandler : HandlerBase
        {
            public StartHandler(
                ArmMoverService service, 
                Microsoft.Ccr.Core.DispatcherQueue queue) :
                    base(service, queue) { }

            /// <summary>
            /// The Increment and Decrement pair takes the count from 0 to 1 and back to 0; no joins
            /// are registered, so joined is 0, 0 &lt;= 0 holds, both signal ports are posted,
            /// WaitUntilComplete ends at once and DoStart resumes.
            /// </summary>
            public IEnumerator<ITask> RunHandler()
            {
                Increment();
                StateChanged = true;
                // CosA 1 and SinA 0 match Angle 0; these six fields are overwritten even when an
                // initial state was loaded, while PollInterval and the joint angles keep their
                // loaded or constructed values.
                State.CosA = FloatCast(1);
                StateChanged = true;
                State.SinA = FloatCast(0);
                StateChanged = true;
                State.Angle = FloatCast(0);
                StateChanged = true;
                State.Z = FloatCast(0);
                StateChanged = true;
                // The double literals go through FloatCast to become floats before they are
                // stored.
                State.Y = FloatCast(0.15);
                StateChanged = true;
                State.X = FloatCast(-0.2);
                Decrement();
                yield return WaitUntilComplete();
                yield break;
            }
        }
        
        /// <summary>
        /// This handler drives the control loop. The timer wait re-arms itself through _pollLoop,
        /// and each tick reads the gamepad and pushes all six joint poses to the arm. A fault from
        /// the gripper or base pose request leads to a beep and then a one-second wait on Timer0.
        /// </summary>
        private class SetPollIntervalMessageHandler : HandlerBase
        {
            /// <summary>
            /// Kept so that RunHandler can answer the caller.
            /// </summary>
            private DsspResponsePort<SetPollIntervalResponse> _responsePort;
            /// <summary>
            /// Carries the interval for the next timer wait, and posting to it is what keeps the
            /// loop going.
            /// </summary>
            private Ccr.Port<int> _pollLoop;
            /// <summary>
            /// One message per tick, carrying the timer's response, starts the six pose requests.
            /// </summary>
            private Ccr.Port<DefaultSubmitResponseType> _sendPoses;
            /// <summary>
            /// Receives the faults from the gripper and base pose requests and turns each one into
            /// a beep.
            /// </summary>
            private Ccr.Port<Fault> _poseFault;
            /// <summary>
            /// Single-port join that feeds the timer wait.
            /// </summary>
            private Ccr.Port<object>[] _intervalJoinPorts;
            private Ccr.Port<object>[] _joinDeltaPorts;
            private Ccr.Port<object>[] _joinEpsilonPorts;
            /// <summary>
            /// Single-port join that feeds the beep request; its one item is the Synchronous flag.
            /// </summary>
            private Ccr.Port<object>[] _beepJoinPorts;
            private Ccr.Port<object>[] _secondJoinAlphaPorts;
            private Ccr.Port<object>[] _joinGammaPorts;
            private Ccr.Port<object>[] _secondJoinGammaPorts;
            private Ccr.Port<object>[] _secondJoinDeltaPorts;
            private Ccr.Port<object>[] _secondJoinEpsilonPorts;
            private Ccr.Port<object>[] _thirdJoinGammaPorts;
            private Ccr.Port<object>[] _fourthJoinGammaPorts;
            private Ccr.Port<object>[] _thirdJoinDeltaPorts;
            private Ccr.Port<object>[] _thirdJoinEpsilonPorts;
            private Ccr.Port<object>[] _fifthJoinGammaPorts;
            private Ccr.Port<object>[] _sixthJoinGammaPorts;
            private Ccr.Port<object>[] _fourthJoinDeltaPorts;
            private Ccr.Port<object>[] _fourthJoinEpsilonPorts;
            private Ccr.Port<object>[] _seventhJoinGammaPorts;
            private Ccr.Port<object>[] _eighthJoinGammaPorts;
            private Ccr.Port<object>[] _fifthJoinDeltaPorts;
            private Ccr.Port<object>[] _fifthJoinEpsilonPorts;
            private Ccr.Port<object>[] _ninthJoinGammaPorts;
            private Ccr.Port<object>[] _tenthJoinGammaPorts;
            private Ccr.Port<object>[] _sixthJoinDeltaPorts;
            private Ccr.Port<object>[] _sixthJoinEpsilonPorts;
            private Ccr.Port<object>[] _eleventhJoinGammaPorts;
            private Ccr.Port<object>[] _twelfthJoinGammaPorts;

            /// <summary>
            /// Every receiver activated here is persistent (the true argument), so each port keeps
            /// handling every message for the lifetime of the handler rather than only the first.
            /// </summary>
            public SetPollIntervalMessageHandler(
                ArmMoverService service, 
                Microsoft.Ccr.Core.DispatcherQueue queue) :
                    base(service, queue)
            {
                _pollLoop = new Ccr.Port<int>();
                _sendPoses = new Ccr.Port<DefaultSubmitResponseType>();
                _poseFault = new Ccr.Port<Fault>();
                _intervalJoinPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>() };
                _joinDeltaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>() };
                _joinEpsilonPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _beepJoinPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>() };
                _secondJoinAlphaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>() };
                _joinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _secondJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _secondJoinDeltaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>() };
                _secondJoinEpsilonPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _thirdJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _fourthJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _thirdJoinDeltaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>() };
                _thirdJoinEpsilonPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _fifthJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _sixthJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _fourthJoinDeltaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>() };
                _fourthJoinEpsilonPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _seventhJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _eighthJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _fifthJoinDeltaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>() };
                _fifthJoinEpsilonPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _ninthJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _tenthJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _sixthJoinDeltaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>() };
                _sixthJoinEpsilonPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _eleventhJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                _twelfthJoinGammaPorts = new Ccr.Port<object>[]{ new Ccr.Port<object>(), new Ccr.Port<object>(), new Ccr.Port<object>() };
                Activate(Ccr.Arbiter.Receive(true, _pollLoop, _pollLoopHandler));
                Activate(Ccr.Arbiter.Receive(true, _sendPoses, _sendPosesHandler));
                Activate(Ccr.Arbiter.Receive(true, _poseFault, _poseFaultHandler));
                // Registering these joins puts them in Decrement's scan; because each has one
                // port, they never raise the discount.
                RegisterJoin(_intervalJoinPorts);
                RegisterJoin(_beepJoinPorts);
                // With one port, MultiplePortReceive fires for each item with an Object[] of
                // length 1, which is why the join handlers call Decrement(args.Length) to release
                // exactly one count.
                Activate(Ccr.Arbiter.MultiplePortReceive(true, _intervalJoinPorts, _intervalJoinHandler));
                Activate(Ccr.Arbiter.MultiplePortReceive(true, _beepJoinPorts, _beepJoinHandler));
            }

            
            public IEnumerator<ITask> RunHandler(SetPollIntervalRequest message, DsspResponsePort<SetPollIntervalResponse> responsePort)
            {
                _responsePort = responsePort;
                // The count goes from 0 to 1 here, to 2 at the second Increment and back to 1 at
                // the Decrement below, leaving one count for the message on _pollLoop.
                Increment();
                StateChanged = true;
                // The new interval is written straight into the live state.
                State.PollInterval = message.PollInterval;
                _responsePort.Post(new SetPollIntervalResponse());
                // The loop below never finishes, so the exclusive handler is released here.
                Complete.Post(EmptyValue.SharedInstance);
                Increment();

                // This first post starts the loop; OnPollWaitSuccess re-posts the interval after
                // every tick, so the loop keeps running.
                _pollLoop.Post(State.PollInterval);
        
                
                // While ticks keep coming, the count never returns to zero, so the
                // WaitUntilComplete below stays pending and this iterator stays alive.
                Decrement();
                yield return WaitUntilComplete();
                yield break;
            }

            /// <summary>
            /// Unpacks a join's Object[]; args[0] must be a boxed int, which is what
            /// _pollLoopHandler posts.
            /// </summary>
            private class IntervalJoin
            {
                public int Interval;
                
                public IntervalJoin() { }

                public IntervalJoin(Object[] args)
                {
                    Interval = (int)args[0];
                }

                /// <summary>
                /// Builds the Timer partner's Wait request from the interval.
                /// </summary>
                public static explicit operator SetTimerRequest(IntervalJoin join)
                {
                    return new SetTimerRequest() 
                        {
                            Interval=join.Interval, 
                        };
                }
            }

            /// <summary>
            /// Holds an axis and an angle, and its conversion operator builds the arm's AxisAngle,
            /// turning Axis into a Vector3 through VectorJoin's operator.
            /// </summary>
            private class AxisAngleJoin
            {
                public VectorJoin Axis;
                public float Angle;
                
                public AxisAngleJoin() { }

                public AxisAngleJoin(Object[] args)
                {
                    // The cast fails unless args[0] is a VectorJoin and args[1] is a boxed float.
                    Axis = (VectorJoin)args[0];
                    Angle = (float)args[1];
                }

                public static explicit operator AxisAngle(AxisAngleJoin join)
                {
                    return new AxisAngle() 
                        {
                            Axis=(Vector3)join.Axis, 
                            Angle=join.Angle, 
                        };
                }
            }

            /// <summary>
            /// Each field is the ToString of its argument, so a null argument throws
            /// NullReferenceException.
            /// </summary>
            private class PoseJoin
            {
                public string JointName;
                public string TargetPosition;
                public string TargetOrientation;
                
                public PoseJoin() { }

                public PoseJoin(Object[] args)
                {
                    JointName = args[0].ToString();
                    TargetPosition = args[1].ToString();
                    TargetOrientation = args[2].ToString();
                }
            }

            /// <summary>
            /// Synchronous stays an object until conversion, and the (bool) unbox in the operator
            /// needs a boxed bool, which _poseFaultHandler supplies as false.
            /// </summary>
            private class BeepJoin
            {
                public object Synchronous;
                
                public BeepJoin() { }

                public BeepJoin(Object[] args)
                {
                    Synchronous = args[0];
                }

                public static explicit operator BeepRequest(BeepJoin join)
                {
                    return new BeepRequest() 
                        {
                            Synchronous=(bool)join.Synchronous, 
                        };
                }
            }

            /// <summary>
            /// Integer components; _sendPosesHandler uses (1,0,0) as the rotation axis and (0,0,0)
            /// as the position.
            /// </summary>
            private class VectorJoin
            {
                public int X;
                public int Y;
                public int Z;
                
                public VectorJoin() { }

                public VectorJoin(Object[] args)
                {
                    X = (int)args[0];
                    Y = (int)args[1];
                    Z = (int)args[2];
                }

                /// <summary>
                /// Copies X, Y and Z into a new Vector3.
                /// </summary>
                public static explicit operator Vector3(VectorJoin join)
                {
                    return new Vector3() 
                        {
                            X=join.X, 
                            Y=join.Y, 
                            Z=join.Z, 
                        };
                }
            }

            /// <summary>
            /// Moves the interval from the loop port into the join port; the Increment covers the
            /// join message and the Decrement releases the _pollLoop message just consumed, so the
            /// count does not change.
            /// </summary>
            private void _pollLoopHandler(int message)
            {
                Increment();
                _intervalJoinPorts[0].Post(message);
        
                Decrement();
            }

            private void _intervalJoinHandler(Object[] args)
            {
                // The Increment below covers the timer Wait, and Decrement(args.Length) releases
                // the single join item, so the net count does not change; if the wait faults, the
                // fault is logged and nothing re-posts to _pollLoop, so this loop takes no further
                // ticks.
                IntervalJoin join = new IntervalJoin(args);

                // increment for every message sent
                Increment();


                // invoke provider [Name=Timer]
                Activate(Ccr.Arbiter.Choice(
                            TimerPort.Wait((SetTimerRequest)join),
                            OnPollWaitSuccess,
                            delegate(Fault fault) { FaultHandler(fault, "TimerPort.Wait((timer.SetTimerRequest)message)"); Decrement(); }));
                //Always Decrement the join arity
                Decrement(args.Length);
        
            }

            private void _beepJoinHandler(Object[] args)
            {
                // Follows the same counting as the interval join: success goes on to OnBeepSuccess
                // and the post-beep wait, while a fault is logged and no wait follows.
                BeepJoin join = new BeepJoin(args);

                // increment for every message sent
                Increment();


                // invoke provider [Name=SoundPlayer]
                Activate(Ccr.Arbiter.Choice(
                            SoundPlayerPort.Beep((BeepRequest)join),
                            OnBeepSuccess,
                            delegate(Fault fault) { FaultHandler(fault, "SoundPlayerPort.Beep((sound.BeepRequest)message)"); Decrement(); }));
                //Always Decrement the join arity
                Decrement(args.Length);
        
            }
            
            
            /// <summary>
            /// Order within a tick: post the current poses (_sendPoses), re-arm the timer with the
            /// current PollInterval, then read the gamepad. The poses sent are therefore the ones
            /// from the previous read, one interval behind the sticks.
            /// </summary>
            private void OnPollWaitSuccess(DefaultSubmitResponseType response)
            {
                // Three Increments cover the three outgoing messages (_sendPoses, _pollLoop and
                // the gamepad Get), and the final Decrement releases the timer response consumed
                // here, so the count rises by two until those are handled.
                Increment();

                _sendPoses.Post(response);

                Increment();

                // State.PollInterval is read at this point, so a SetPollInterval or Replace
                // between ticks changes the very next wait.
                _pollLoop.Post(State.PollInterval);

                Increment();
                // If the gamepad Get faults, the fault is logged, its count is released and the
                // angles stay as they were for this tick.
                Activate(Ccr.Arbiter.Choice(
                            XInputControllerPort.Get(new GetRequestType()),
                            OnGamepadGetSuccess,
                            delegate(Fault fault) { FaultHandler(fault, "XInputControllerPort.Get(new dssp.GetRequestType())"); Decrement(); }));
                Decrement();
            }
            
            
            /// <summary>
            /// Starts the wait on Timer0 after each successful beep; OnBeepWaitSuccess only
            /// releases its count, so the poll loop does not wait on it.
            /// </summary>
            private void OnBeepSuccess(DefaultSubmitResponseType response)
            {
                SetTimerRequest request = new SetTimerRequest();
                request.Interval = 1000;
                // increment for every message sent
                Increment();



                Activate(Ccr.Arbiter.Choice(
                            Timer0Port.Wait(request),
                            OnBeepWaitSuccess,
                            delegate(Fault fault) { FaultHandler(fault, "Timer0Port.Wait(request)"); Decrement(); }));
                // Releases the beep response consumed here, while the Increment above covers the
                // Timer0 wait.
                Decrement();
            }
            
            
            /// <summary>
            /// Each stick moves one joint at two speeds: beyond 0.8 in magnitude the angle changes
            /// by 0.025 per tick, above 0.1 up to 0.8 by 0.01, and within 0.1 of zero not at all;
            /// for example, RightX = 0.5 fails &gt; .8, passes &gt; .1, and WristRotate4 drops by
            /// 0.01.
            /// </summary>
            private void OnGamepadGetSuccess(XInputGamepadState response)
            {
                // Right stick X moves WristRotate4 against the stick's sign, and exactly 0.8 falls
                // into the slow band because the test is strict.
                if (response.Thumbsticks.RightX > .8)
                {
                    StateChanged = true;
                    State.WristRotate4 = FloatCast((State.WristRotate4 - 0.025));
                }
                else
                if (response.Thumbsticks.RightX < -.8)
                {
                    StateChanged = true;
                    State.WristRotate4 = FloatCast((State.WristRotate4 + 0.025));
                }
                else
                if (response.Thumbsticks.RightX > .1)
                {
                    StateChanged = true;
                    State.WristRotate4 = FloatCast((State.WristRotate4 - 0.01));
                }
                else
                if (response.Thumbsticks.RightX < -.1)
                {
                    StateChanged = true;
                    State.WristRotate4 = FloatCast((State.WristRotate4 + 0.01));
                }
                
            // Buttons work at a single step of 0.02 per tick; X is checked first, so with X and B
            // both held the gripper only decreases.
            if (response.Buttons.X)
            {
                    StateChanged = true;
                    State.Gripper5 = FloatCast((State.Gripper5 - 0.02));
            }
            else
            if (response.Buttons.B)
            {
                    StateChanged = true;
                    State.Gripper5 = FloatCast((State.Gripper5 + 0.02));
            }
            // Y raises Wrist3 and wins over A when both are held.
            if (response.Buttons.Y)
            {
                    StateChanged = true;
                    State.Wrist3 = FloatCast((State.Wrist3 + 0.02));
            }
            else
            if (response.Buttons.A)
            {
                    StateChanged = true;
                    State.Wrist3 = FloatCast((State.Wrist3 - 0.02));
            }
                
                // Right stick Y moves Elbow2 with the stick's sign.
                if (response.Thumbsticks.RightY > .8)
                {
                    StateChanged = true;
                    State.Elbow2 = FloatCast((State.Elbow2 + 0.025));
                }
                else
                if (response.Thumbsticks.RightY < -.8)
                {
                    StateChanged = true;
                    State.Elbow2 = FloatCast((State.Elbow2 - 0.025));
                }
                else
                if (response.Thumbsticks.RightY > .1)
                {
                    StateChanged = true;
                    State.Elbow2 = FloatCast((State.Elbow2 + 0.01));
                }
                else
                if (response.Thumbsticks.RightY < -.1)
                {
                    StateChanged = true;
                    State.Elbow2 = FloatCast((State.Elbow2 - 0.01));
                }
                
                // Left stick Y is inverted: a positive LeftY lowers Shoulder1.
                if (response.Thumbsticks.LeftY > .8)
                {
                    StateChanged = true;
                    State.Shoulder1 = FloatCast((State.Shoulder1 - 0.025));
                }
                else
                if (response.Thumbsticks.LeftY < -.8)
                {
                    StateChanged = true;
                    State.Shoulder1 = FloatCast((State.Shoulder1 + 0.025));
                }
                else
                if (response.Thumbsticks.LeftY > .1)
                {
                    StateChanged = true;
                    State.Shoulder1 = FloatCast((State.Shoulder1 - 0.01));
                }
                else
                if (response.Thumbsticks.LeftY < -.1)
                {
                    StateChanged = true;
                    State.Shoulder1 = FloatCast((State.Shoulder1 + 0.01));
                }
                
                // Left stick X moves Base0 with the stick's sign; no bound is applied in this
                // method, so for example full LeftX held for 40 ticks adds 1.0 to Base0.
                if (response.Thumbsticks.LeftX > .8)
                {
                    StateChanged = true;
                    State.Base0 = FloatCast((State.Base0 + 0.025));
                }
                else
                if (response.Thumbsticks.LeftX < -.8)
                {
                    StateChanged = true;
                    State.Base0 = FloatCast((State.Base0 - 0.025));
                }
                else
                if (response.Thumbsticks.LeftX > .1)
                {
                    StateChanged = true;
                    State.Base0 = FloatCast((State.Base0 + 0.01));
                }
                else
                if (response.Thumbsticks.LeftX < -.1)
                {
                    StateChanged = true;
                    State.Base0 = FloatCast((State.Base0 - 0.01));
                }
                // Releases the gamepad Get response; the new angles are sent by the next
                // _sendPoses message.
                Decrement();
            }
            
            
            /// <summary>
            /// Ends the post-beep wait by releasing its count.
            /// </summary>
            private void OnBeepWaitSuccess(DefaultSubmitResponseType response)
            {
        Decrement();
            }
            /// <summary>
            /// Each joint gets one request, a rotation about (1,0,0) by the joint's angle read from
            /// State at this moment with a position of (0,0,0); all six requests are started
            /// without waiting for one another, so their answers can arrive in any order.
            /// </summary>
            private void _sendPosesHandler(DefaultSubmitResponseType message)
            {
                VectorJoin Axis3 = new VectorJoin();
                Axis3.Z = 0;
                Axis3.Y = 0;
                Axis3.X = 1;
                AxisAngleJoin TargetOrientation3 = new AxisAngleJoin();
                TargetOrientation3.Angle = FloatCast(State.Gripper5);
                TargetOrientation3.Axis = Axis3;
                VectorJoin TargetPosition3 = new VectorJoin();
                TargetPosition3.Z = 0;
                TargetPosition3.Y = 0;
                TargetPosition3.X = 0;
                SetJointTargetPoseRequest gripperPose = new SetJointTargetPoseRequest();
                gripperPose.TargetOrientation = (AxisAngle)TargetOrientation3;
                gripperPose.TargetPosition = (Vector3)TargetPosition3;
                // The joint names are fixed strings, and each of the six requests in this method
                // targets a different joint.
                gripperPose.JointName = "Gripper-Joint5";
                
                // Each pose request holds one count, which its success or fault path releases.
                Increment();
        // A gripper fault is routed to _poseFault and ends in a beep; the wrist, elbow and
        // shoulder faults are only counted down.
        Activate(Ccr.Arbiter.Choice(
            LynxMotionLynx6ArmPort.SetJointTargetPose(gripperPose),
            delegate(DefaultUpdateResponseType e) { Decrement(); },
            OnGripperPoseFault));

                VectorJoin Axis = new VectorJoin();
                Axis.Z = 0;
                Axis.Y = 0;
                Axis.X = 1;
                AxisAngleJoin TargetOrientation = new AxisAngleJoin();
                TargetOrientation.Angle = FloatCast(State.WristRotate4);
                TargetOrientation.Axis = Axis;
                VectorJoin TargetPosition = new VectorJoin();
                TargetPosition.Z = 0;
                TargetPosition.Y = 0;
                TargetPosition.X = 0;
                SetJointTargetPoseRequest wristRotatePose = new SetJointTargetPoseRequest();
                wristRotatePose.TargetOrientation = (AxisAngle)TargetOrientation;
                wristRotatePose.TargetPosition = (Vector3)TargetPosition;
                wristRotatePose.JointName = "WristRotate-Joint4";
                
                // A wrist-rotate fault goes to OnWristRotatePoseFault, which only releases the
                // count, so no beep follows.
                Increment();
        Activate(Ccr.Arbiter.Choice(
            LynxMotionLynx6ArmPort.SetJointTargetPose(wristRotatePose),
            delegate(DefaultUpdateResponseType e) { Decrement(); },
            OnWristRotatePoseFault));

                VectorJoin Axis1 = new VectorJoin();
                Axis1.Z = 0;
                Axis1.Y = 0;
                Axis1.X = 1;
                AxisAngleJoin TargetOrientation1 = new AxisAngleJoin();
                TargetOrientation1.Angle = FloatCast(State.Wrist3);
                TargetOrientation1.Axis = Axis1;
                VectorJoin TargetPosition1 = new VectorJoin();
                TargetPosition1.Z = 0;
                TargetPosition1.Y = 0;
                TargetPosition1.X = 0;
                SetJointTargetPoseRequest wristPose = new SetJointTargetPoseRequest();
                wristPose.TargetOrientation = (AxisAngle)TargetOrientation1;
                wristPose.TargetPosition = (Vector3)TargetPosition1;
                wristPose.JointName = "Wrist-Joint3";
                
                // The wrist pose uses Wrist3 and, like the wrist-rotate pose, only releases its
                // count on a fault.
                Increment();
        Activate(Ccr.Arbiter.Choice(
            LynxMotionLynx6ArmPort.SetJointTargetPose(wristPose),
            delegate(DefaultUpdateResponseType e) { Decrement(); },
            OnWristPoseFault));

                VectorJoin Axis2 = new VectorJoin();
                Axis2.Z = 0;
                Axis2.Y = 0;
                Axis2.X = 1;
                AxisAngleJoin TargetOrientation2 = new AxisAngleJoin();
                TargetOrientation2.Angle = FloatCast(State.Elbow2);
                TargetOrientation2.Axis = Axis2;
                VectorJoin TargetPosition2 = new VectorJoin();
                TargetPosition2.Z = 0;
                TargetPosition2.Y = 0;
                TargetPosition2.X = 0;
                SetJointTargetPoseRequest elbowPose = new SetJointTargetPoseRequest();
                elbowPose.TargetOrientation = (AxisAngle)TargetOrientation2;
                elbowPose.TargetPosition = (Vector3)TargetPosition2;
                elbowPose.JointName = "Elbow-Joint2";
                
                // The elbow pose uses Elbow2; a fault only releases its count.
                Increment();
        Activate(Ccr.Arbiter.Choice(
            LynxMotionLynx6ArmPort.SetJointTargetPose(elbowPose),
            delegate(DefaultUpdateResponseType e) { Decrement(); },
            OnElbowPoseFault));

                VectorJoin Axis4 = new VectorJoin();
                Axis4.Z = 0;
                Axis4.Y = 0;
                Axis4.X = 1;
                AxisAngleJoin TargetOrientation4 = new AxisAngleJoin();
                TargetOrientation4.Angle = FloatCast(State.Shoulder1);
                TargetOrientation4.Axis = Axis4;
                VectorJoin TargetPosition4 = new VectorJoin();
                TargetPosition4.Z = 0;
                TargetPosition4.Y = 0;
                TargetPosition4.X = 0;
                SetJointTargetPoseRequest shoulderPose = new SetJointTargetPoseRequest();
                shoulderPose.TargetOrientation = (AxisAngle)TargetOrientation4;
                shoulderPose.TargetPosition = (Vector3)TargetPosition4;
                shoulderPose.JointName = "Shoulder-Joint1";
                
                Increment();
        // The shoulder uses a named success handler, OnShoulderPoseSuccess, which has the same
        // effect as the inline delegates: one Decrement.
        Activate(Ccr.Arbiter.Choice(
            LynxMotionLynx6ArmPort.SetJointTargetPose(shoulderPose),
            OnShoulderPoseSuccess,
            OnShoulderPoseFault));

                VectorJoin Axis5 = new VectorJoin();
                Axis5.Z = 0;
                Axis5.Y = 0;
                Axis5.X = 1;
                AxisAngleJoin TargetOrientation5 = new AxisAngleJoin();
                TargetOrientation5.Angle = FloatCast(State.Base0);
                TargetOrientation5.Axis = Axis5;
                VectorJoin TargetPosition5 = new VectorJoin();
                TargetPosition5.Z = 0;
                TargetPosition5.Y = 0;
                TargetPosition5.X = 0;
                SetJointTargetPoseRequest basePose = new SetJointTargetPoseRequest();
                basePose.TargetOrientation = (AxisAngle)TargetOrientation5;
                basePose.TargetPosition = (Vector3)TargetPosition5;
                basePose.JointName = "Base-Joint0";
                
                Increment();
        // Base faults take the same route as gripper faults, through _poseFault to a beep.
        Activate(Ccr.Arbiter.Choice(
            LynxMotionLynx6ArmPort.SetJointTargetPose(basePose),
            delegate(DefaultUpdateResponseType e) { Decrement(); },
            OnBasePoseFault));

                // This balances the Increment made when the pose message was posted to _sendPoses.
                Decrement();
            }
            
            
            /// <summary>
            /// The Increment covers the message posted to _poseFault, and the Decrement closes out
            /// the pose request that faulted.
            /// </summary>
            private void OnGripperPoseFault(Fault response)
            {
                Increment();
                _poseFault.Post(response);
                Decrement();
                
            }
            
            
            /// <summary>
            /// Nothing is logged here; a wrist-rotate fault only releases its count.
            /// </summary>
            private void OnWristRotatePoseFault(Fault response)
            {
        Decrement();
            }
            
            
            /// <summary>
            /// A wrist fault only releases its count.
            /// </summary>
            private void OnWristPoseFault(Fault response)
            {
        Decrement();
            }
            
            
            /// <summary>
            /// An elbow fault only releases its count.
            /// </summary>
            private void OnElbowPoseFault(Fault response)
            {
        Decrement();
            }
            
            
            /// <summary>
            /// Releases the count for a successful shoulder pose.
            /// </summary>
            private void OnShoulderPoseSuccess(DefaultUpdateResponseType response)
            {
        Decrement();
            }
            
            
            /// <summary>
            /// A shoulder fault only releases its count.
            /// </summary>
            private void OnShoulderPoseFault(Fault response)
            {
        Decrement();
            }
            
            
            private void OnBasePoseFault(Fault response)
            {
                // As in OnGripperPoseFault, this count covers the message posted to _poseFault,
                // and the Decrement below releases the base request that faulted.
                Increment();
                _poseFault.Post(response);
                Decrement();
                
            }
            
            /// <summary>
            /// This posts false (an asynchronous beep) as the item on the beep join's port, which
            /// starts the beep.
            /// </summary>
            private void _poseFaultHandler(Fault message)
            {
                // The Increment covers the item posted to the beep join, and the Decrement
                // releases the fault message just consumed, so each pose fault adds exactly one
                // pending beep.
                Increment();
                _beepJoinPorts[0].Post(false);
        
                Decrement();
            }
        }
    }
}
