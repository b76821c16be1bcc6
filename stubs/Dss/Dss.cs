// Stand-in for the DSS runtime (Microsoft.Dss.*, W3C.Soap): the attributes, operations, response types,
// the service base and the subscription manager, with only the members that the services call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.Services.SubscriptionManager;
using W3C.Soap;

namespace W3C.Soap
{
    public class Fault
    {
        public Fault(string reason)
        {
            Reason = reason;
        }

        /// <summary>
        /// Reason is a single string in this stub, while the SOAP fault type in DSS holds an array
        /// of reason texts beside a fault code and detail.
        /// </summary>
        public string Reason { get; private set; }

        public override string ToString()
        {
            return "Fault: " + Reason;
        }
    }
}

namespace Microsoft.Dss.Core.Attributes
{
    public enum PartnerCreationPolicy { UseExisting, UseExistingOrCreate, CreateAlways }

    /// <summary>
    /// This stub has no Teardown behavior, which DSS uses for handlers that end a service, such as
    /// the Drop handler; here a service stops taking messages only when the host sets Dropped.
    /// </summary>
    public enum ServiceHandlerBehavior { Concurrent, Exclusive }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContractAttribute : Attribute
    {
        public ContractAttribute(string identifier) { Identifier = identifier; }
        public string Identifier { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DataContractAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DataMemberAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InitialStatePartnerAttribute : Attribute
    {
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ServicePortAttribute : Attribute
    {
        public ServicePortAttribute(string path) { Path = path; }
        public string Path { get; private set; }
        public bool AllowMultipleInstances { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PartnerAttribute : Attribute
    {
        public PartnerAttribute(string name) { Name = name; }
        public string Name { get; private set; }
        public string Contract { get; set; }
        public PartnerCreationPolicy CreationPolicy { get; set; }
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServiceHandlerAttribute : Attribute
    {
        public ServiceHandlerAttribute(ServiceHandlerBehavior behavior) { Behavior = behavior; }
        public ServiceHandlerBehavior Behavior { get; private set; }
    }
}

namespace Microsoft.Dss.ServiceModel.Dssp
{
    public class DsspOperation
    {
        public object Body { get; set; }
    }

    /// <summary>An operation makes its body and its response port when it is built.</summary>
    public class DsspOperation<TBody, TResponse> : DsspOperation
        where TBody : new()
        where TResponse : new()
    {
        public DsspOperation()
        {
            Body = new TBody();
            ResponsePort = new TResponse();
        }

        public new TBody Body
        {
            get { return (TBody)base.Body; }
            set { base.Body = value; }
        }

        public TResponse ResponsePort { get; private set; }
    }

    public class Get<TBody, TResponse> : DsspOperation<TBody, TResponse> where TBody : new() where TResponse : new() { }
    public class Replace<TBody, TResponse> : DsspOperation<TBody, TResponse> where TBody : new() where TResponse : new() { }
    public class Update<TBody, TResponse> : DsspOperation<TBody, TResponse> where TBody : new() where TResponse : new() { }
    public class Submit<TBody, TResponse> : DsspOperation<TBody, TResponse> where TBody : new() where TResponse : new() { }

    public class Subscribe<TBody, TResponse> : DsspOperation<TBody, TResponse> where TBody : new() where TResponse : new()
    {
        private IPort _notificationPort;

        /// <summary>The port travels with the request, so that SubscribeHelper can record it.</summary>
        public IPort NotificationPort
        {
            get { return _notificationPort; }
            set
            {
                _notificationPort = value;
                SubscribeRequestType request = Body as SubscribeRequestType;
                if (request != null)
                {
                    request.NotificationPort = value;
                    if (request.Subscriber == null) request.Subscriber = Guid.NewGuid().ToString();
                }
            }
        }
    }

    internal static class Operations
    {
        /// <summary>Posts the operation with this body to the port, and returns its response port.</summary>
        internal static TResponse Send<TBody, TResponse>(PortSet port, DsspOperation<TBody, TResponse> operation, TBody body)
            where TBody : new()
            where TResponse : new()
        {
            operation.Body = body;
            port.PostUnknownType(operation);
            return operation.ResponsePort;
        }
    }

    public class DsspDefaultLookup : DsspOperation { }
    public class DsspDefaultDrop : DsspOperation { }

    public class DsspResponsePort<T> : PortSet<T, Fault> { }

    public class DsspServiceCreationPort { }

    [DataContract]
    public class GetRequestType { }

    [DataContract]
    public class SubscribeRequestType
    {
        [DataMember]
        public string Subscriber { get; set; }

        internal IPort NotificationPort { get; set; }
    }

    [DataContract]
    public class SubscribeResponseType { }

    [DataContract]
    public class DefaultReplaceResponseType
    {
        public static readonly DefaultReplaceResponseType Instance = new DefaultReplaceResponseType();
    }

    [DataContract]
    public class DefaultSubmitResponseType { }

    [DataContract]
    public class DefaultUpdateResponseType { }
}

namespace Microsoft.Dss.Core.DsspHttp
{
    public class HttpResponseType
    {
        public HttpResponseType(object item) { Item = item; }
        public object Item { get; private set; }
    }

    public class HttpGet : DsspOperation<GetRequestType, DsspResponsePort<HttpResponseType>> { }
}

namespace Microsoft.Dss.Services.SubscriptionManager
{
    public static class Contract
    {
        public const string Identifier = "http://schemas.microsoft.com/xw/2005/01/subscriptionmanager.html";
    }

    /// <summary>The subscribers of one service, each with the port its Subscribe carried.</summary>
    public class SubscriptionManagerPort
    {
        internal readonly ConcurrentDictionary<string, IPort> Subscribers = new ConcurrentDictionary<string, IPort>();
    }
}

namespace Microsoft.Dss.ServiceModel.DsspServiceBase
{
    public class ServiceEnvironment
    {
        private readonly DispatcherQueue _taskQueue = new DispatcherQueue();
        public DispatcherQueue TaskQueue { get { return _taskQueue; } }
    }

    public abstract class DsspServiceBase : CcrServiceBase
    {
        private readonly ServiceEnvironment _environment = new ServiceEnvironment();
        private readonly Interleave _interleave = new Interleave();
        internal volatile bool Dropped;

        protected DsspServiceBase(DsspServiceCreationPort creationPort) : base(null) { }

        protected ServiceEnvironment Environment { get { return _environment; } }

        internal FieldInfo MainPortField
        {
            get
            {
                foreach (FieldInfo portField in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    if (portField.IsDefined(typeof(ServicePortAttribute))) return portField;
                return null;
            }
        }

        internal PortSet MainPort { get { return (PortSet)MainPortField.GetValue(this); } }

        internal void StartService() { Start(); }

        /// <summary>
        /// Activates a persistent receiver on the main port for each [ServiceHandler] method. An
        /// exclusive handler runs alone until it has ended, across its yields.
        /// </summary>
        protected virtual void Start()
        {
            // Only methods marked [ServiceHandler] get a receiver. Unlike DSS, this base class
            // adds no default handlers, so a Lookup, Drop or HttpGet that the service does not
            // handle itself stays queued with no answer.
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                ServiceHandlerAttribute handler = method.GetCustomAttribute<ServiceHandlerAttribute>();
                if (handler == null) continue;
                bool exclusive = handler.Behavior == ServiceHandlerBehavior.Exclusive;
                ((IReceivable)MainPort[method.GetParameters()[0].ParameterType]).Listen(message =>
                {
                    if (!Dropped) _interleave.Run(exclusive, done => DispatcherQueue.Iterate((IEnumerator<ITask>)method.Invoke(this, new[] { message }), done));
                });
            }
        }

        /// <summary>Records the subscriber with its notification port and answers it.</summary>
        protected SuccessFailurePort SubscribeHelper(SubscriptionManagerPort subMgr, SubscribeRequestType request, DsspResponsePort<SubscribeResponseType> responsePort)
        {
            // The subscriber is kept in the port's own dictionary, keyed by its Subscriber string,
            // and is answered at once. DSS instead forwards the Subscribe to a separate
            // subscription manager service, which sends the answer and later relays notifications.
            subMgr.Subscribers[request.Subscriber] = request.NotificationPort;
            responsePort.Post(new SubscribeResponseType());
            SuccessFailurePort result = new SuccessFailurePort();
            result.Post(new SuccessResult());
            return result;
        }

        /// <summary>Posts a new T carrying the state (the notification, or its body) to every subscriber.</summary>
        public void SendNotification<T>(SubscriptionManagerPort subMgr, object notification) where T : DsspOperation, new()
        {
            foreach (IPort port in subMgr.Subscribers.Values) port.PostUnknownType(Notification<T>(notification));
        }

        public void SendNotification<T>(SubscriptionManagerPort subMgr, string subscriber, object notification) where T : DsspOperation, new()
        {
            IPort port;
            if (subscriber != null && subMgr.Subscribers.TryGetValue(subscriber, out port)) port.PostUnknownType(Notification<T>(notification));
        }

        private static T Notification<T>(object state) where T : DsspOperation, new()
        {
            DsspOperation operation = state as DsspOperation;
            T notification = new T();
            notification.Body = operation != null ? operation.Body : state;
            return notification;
        }

        public void LogError(XmlQualifiedName category, string message, Fault fault)
        {
            // The category is dropped and the message goes straight to standard error, where DSS
            // records it in its log under that category.
            LogError(message, fault);
        }

        public void LogError(string message, Fault fault)
        {
            Console.Error.WriteLine(GetType().Name + ": " + message + ": " + fault);
        }
    }
}

// Namespaces that the services import or alias without using a type of theirs. A namespace reaches
// another assembly only with a type in it, so each holds an internal marker.
namespace Microsoft.Dss.Core.DsspHttpUtilities { internal static class NamespaceMarker { } }
namespace Microsoft.Robotics.Services.Drive.Proxy { internal static class NamespaceMarker { } }
namespace Microsoft.Robotics.Services.XInputGamepad.Proxy { internal static class NamespaceMarker { } }
namespace Microsoft.Robotics.Services.Utility.Proxy { internal static class NamespaceMarker { } }
namespace Microsoft.Robotics.Services.WebCam.Proxy { internal static class NamespaceMarker { } }
