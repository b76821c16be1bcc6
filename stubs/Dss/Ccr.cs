// Stand-in for the CCR (Microsoft.Ccr.Core): ports, port sets, arbiters and the dispatcher, with only
// the members that the services call. Handlers run on the .NET thread pool; an iterator resumes once
// the handler of the task it yielded has run, and no thread blocks while it waits.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Ccr.Core
{
    public delegate void Handler<T>(T item);
    public delegate IEnumerator<ITask> IteratorHandler();
    public delegate IEnumerator<ITask> IteratorHandler<T0, T1>(T0 parameter0, T1 parameter1);

    /// <summary>A receiver made by the Arbiter, to be activated or yielded by an iterator.</summary>
    public interface ITask
    {
    }

    public interface IPort
    {
        void PostUnknownType(object item);
    }

    /// <summary>Lets a service take the messages of a port whose item type it knows only at run time.</summary>
    internal interface IReceivable
    {
        void Listen(Action<object> handler);
    }

    public sealed class EmptyValue
    {
        public static readonly EmptyValue SharedInstance = new EmptyValue();
    }

    public sealed class SuccessResult
    {
    }

    public sealed class DispatcherQueue
    {
        /// <summary>All ports share one lock, so a receiver can take from several ports at once.</summary>
        internal static readonly object Gate = new object();

        internal static void Run(Action action)
        {
            ThreadPool.UnsafeQueueUserWorkItem(delegate
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine("unhandled exception in a handler: " + e); }
            }, null);
        }

        /// <summary>
        /// Runs the iterator up to its next yielded task and resumes it when that task has fired;
        /// done runs once the iterator has ended or thrown.
        /// </summary>
        internal static void Iterate(IEnumerator<ITask> iterator, Action done = null)
        {
            bool more = false;
            try { more = iterator.MoveNext(); }
            finally { if (!more && done != null) done(); }
            if (more) Receiver.Start(iterator.Current, () => Iterate(iterator, done));
        }
    }

    /// <summary>
    /// The interleave of a service's handlers: an exclusive handler runs alone and concurrent ones
    /// together, each held from its first step to its end, across its yields. Handlers start in the
    /// order they came, so a waiting exclusive handler goes before concurrent ones that came later.
    /// </summary>
    internal sealed class Interleave
    {
        private readonly Queue<KeyValuePair<bool, Action<Action>>> _waiting = new Queue<KeyValuePair<bool, Action<Action>>>();
        private int _running;
        private bool _exclusive;

        /// <summary>Starts handler, which calls the action it is given when it has ended.</summary>
        internal void Run(bool exclusive, Action<Action> handler)
        {
            lock (_waiting) _waiting.Enqueue(new KeyValuePair<bool, Action<Action>>(exclusive, handler));
            Pump();
        }

        private void Leave()
        {
            lock (_waiting)
            {
                _running--;
                _exclusive = false;
            }
            Pump();
        }

        private void Pump()
        {
            List<Action<Action>> ready = new List<Action<Action>>();
            lock (_waiting)
            {
                while (_waiting.Count > 0 && !_exclusive && (!_waiting.Peek().Key || _running == 0))
                {
                    KeyValuePair<bool, Action<Action>> next = _waiting.Dequeue();
                    _running++;
                    _exclusive = next.Key;
                    ready.Add(next.Value);
                }
            }
            foreach (Action<Action> handler in ready) DispatcherQueue.Run(() => handler(Leave));
        }
    }

    internal abstract class Receiver : ITask
    {
        internal Action Then;

        /// <summary>Takes what it can from its ports; called under the gate.</summary>
        internal abstract void Offer();

        internal abstract IEnumerable<IList<Receiver>> Lists { get; }

        internal static void Start(ITask task, Action then = null)
        {
            Receiver receiver = (Receiver)task;
            receiver.Then = then;
            lock (DispatcherQueue.Gate)
            {
                foreach (IList<Receiver> list in receiver.Lists) list.Add(receiver);
                receiver.Offer();
            }
        }

        protected void Fire(Action handler, bool last)
        {
            if (last)
                foreach (IList<Receiver> list in Lists) list.Remove(this);
            Action then = Then;
            DispatcherQueue.Run(() => { handler(); if (then != null) then(); });
        }
    }

    public class Port<T> : IPort, IReceivable
    {
        internal readonly Queue<T> Items = new Queue<T>();
        internal readonly List<Receiver> Receivers = new List<Receiver>();

        /// <summary>Items posted and not yet taken by a receiver.</summary>
        public int ItemCount
        {
            get { lock (DispatcherQueue.Gate) return Items.Count; }
        }

        public void Post(T item)
        {
            lock (DispatcherQueue.Gate)
            {
                Items.Enqueue(item);
                foreach (Receiver receiver in Receivers.ToArray()) receiver.Offer();
            }
        }

        public void PostUnknownType(object item)
        {
            Post((T)item);
        }

        void IReceivable.Listen(Action<object> handler)
        {
            Receiver.Start(Arbiter.Receive(true, this, item => handler(item)));
        }
    }

    public class PortSet : IPort
    {
        private readonly Type[] _types;
        private readonly IPort[] _ports;

        public PortSet(params Type[] types)
        {
            _types = types;
            _ports = Array.ConvertAll(types, type => (IPort)Activator.CreateInstance(typeof(Port<>).MakeGenericType(type)));
        }

        public IPort this[Type type]
        {
            get { return _ports[Array.IndexOf(_types, type)]; }
        }

        /// <summary>Posts to the port of the item's own type, else to the first that takes it.</summary>
        public void PostUnknownType(object item)
        {
            int index = Array.IndexOf(_types, item.GetType());
            if (index < 0) index = Array.FindIndex(_types, type => type.IsInstanceOfType(item));
            if (index < 0) throw new InvalidOperationException(item.GetType() + " has no port in " + GetType());
            _ports[index].PostUnknownType(item);
        }
    }

    public class PortSet<T0, T1> : PortSet
    {
        public PortSet() : base(typeof(T0), typeof(T1)) { }
        internal Port<T0> P0 { get { return (Port<T0>)this[typeof(T0)]; } }
        internal Port<T1> P1 { get { return (Port<T1>)this[typeof(T1)]; } }
        public void Post(T0 item) { P0.Post(item); }
        public void Post(T1 item) { P1.Post(item); }
    }

    public class PortSet<T0, T1, T2, T3, T4, T5, T6> : PortSet
    {
        public PortSet() : base(typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6)) { }
        public void Post(T0 item) { PostUnknownType(item); }
        public void Post(T1 item) { PostUnknownType(item); }
        public void Post(T2 item) { PostUnknownType(item); }
        public void Post(T3 item) { PostUnknownType(item); }
        public void Post(T4 item) { PostUnknownType(item); }
        public void Post(T5 item) { PostUnknownType(item); }
        public void Post(T6 item) { PostUnknownType(item); }
    }

    public class SuccessFailurePort : PortSet<SuccessResult, Exception>
    {
    }

    public static class Arbiter
    {
        /// <summary>Takes each item (persistent) or the first one only.</summary>
        public static ITask Receive<T>(bool persist, Port<T> port, Handler<T> handler)
        {
            return new Receive<T>(persist, port, handler);
        }

        /// <summary>Takes the first item on either port of the set, once.</summary>
        public static ITask Choice<T0, T1>(PortSet<T0, T1> resultPort, Handler<T0> handler0, Handler<T1> handler1)
        {
            return new Choice<T0, T1>(resultPort.P0, resultPort.P1, handler0, handler1);
        }

        /// <summary>Fires when every port holds an item, taking one from each.</summary>
        public static ITask MultiplePortReceive<T>(bool persist, Port<T>[] ports, Handler<T[]> handler)
        {
            return new Join<T>(persist, ports, handler);
        }
    }

    internal sealed class Receive<T> : Receiver
    {
        private readonly bool _persist;
        private readonly Port<T> _port;
        private readonly Handler<T> _handler;
        private bool _done;

        internal Receive(bool persist, Port<T> port, Handler<T> handler)
        {
            _persist = persist;
            _port = port;
            _handler = handler;
        }

        internal override IEnumerable<IList<Receiver>> Lists
        {
            get { yield return _port.Receivers; }
        }

        internal override void Offer()
        {
            while (!_done && _port.Items.Count > 0)
            {
                T item = _port.Items.Dequeue();
                _done = !_persist;
                Fire(() => _handler(item), _done);
            }
        }
    }

    internal sealed class Choice<T0, T1> : Receiver
    {
        private readonly Port<T0> _port0;
        private readonly Port<T1> _port1;
        private readonly Handler<T0> _handler0;
        private readonly Handler<T1> _handler1;
        private bool _done;

        internal Choice(Port<T0> port0, Port<T1> port1, Handler<T0> handler0, Handler<T1> handler1)
        {
            _port0 = port0;
            _port1 = port1;
            _handler0 = handler0;
            _handler1 = handler1;
        }

        internal override IEnumerable<IList<Receiver>> Lists
        {
            get { yield return _port0.Receivers; yield return _port1.Receivers; }
        }

        internal override void Offer()
        {
            if (_done) return;
            if (_port0.Items.Count > 0)
            {
                T0 item = _port0.Items.Dequeue();
                _done = true;
                Fire(() => _handler0(item), true);
            }
            else if (_port1.Items.Count > 0)
            {
                T1 item = _port1.Items.Dequeue();
                _done = true;
                Fire(() => _handler1(item), true);
            }
        }
    }

    internal sealed class Join<T> : Receiver
    {
        private readonly bool _persist;
        private readonly Port<T>[] _ports;
        private readonly Handler<T[]> _handler;
        private bool _done;

        internal Join(bool persist, Port<T>[] ports, Handler<T[]> handler)
        {
            _persist = persist;
            _ports = ports;
            _handler = handler;
        }

        internal override IEnumerable<IList<Receiver>> Lists
        {
            get { foreach (Port<T> port in _ports) yield return port.Receivers; }
        }

        internal override void Offer()
        {
            while (!_done && Array.TrueForAll(_ports, port => port.Items.Count > 0))
            {
                T[] items = Array.ConvertAll(_ports, port => port.Items.Dequeue());
                _done = !_persist;
                Fire(() => _handler(items), _done);
            }
        }
    }

    public class CcrServiceBase
    {
        public CcrServiceBase(DispatcherQueue queue)
        {
        }

        public static void EmptyHandler<T>(T item)
        {
        }

        protected void Activate(params ITask[] tasks)
        {
            foreach (ITask task in tasks) Receiver.Start(task);
        }

        protected void SpawnIterator(IteratorHandler handler)
        {
            DispatcherQueue.Run(() => DispatcherQueue.Iterate(handler()));
        }

        protected void SpawnIterator<T0, T1>(T0 parameter0, T1 parameter1, IteratorHandler<T0, T1> handler)
        {
            DispatcherQueue.Run(() => DispatcherQueue.Iterate(handler(parameter0, parameter1)));
        }
    }
}
