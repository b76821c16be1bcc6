// Stand-in for the DSS host: creates services from their classes, fills their [Partner] fields, starts
// them, and answers HTTP GET on http://localhost:<port>/<service path> with the service's state as XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Microsoft.Dss.Services.SubscriptionManager;

namespace Microsoft.Dss.Hosting
{
    public sealed class ServiceHost : IDisposable
    {
        private readonly List<DsspServiceBase> _services = new List<DsspServiceBase>();
        private readonly HttpListener _http = new HttpListener();

        public ServiceHost(int httpPort)
        {
            _http.Prefixes.Add("http://localhost:" + httpPort + "/");
            _http.Start();
            Task.Run(Serve);
        }

        public T Create<T>() where T : DsspServiceBase
        {
            return (T)Create(typeof(T));
        }

        /// <summary>The running service of type T.</summary>
        public T Service<T>() where T : DsspServiceBase
        {
            lock (_services) return _services.OfType<T>().FirstOrDefault();
        }

        /// <summary>The main port of the running service whose main port is a TPort.</summary>
        public TPort PortOf<TPort>() where TPort : PortSet
        {
            lock (_services) return _services.Select(service => service.MainPort).OfType<TPort>().FirstOrDefault();
        }

        /// <summary>The first answer on a response port: the response, or the Fault.</summary>
        public static Task<object> Answer<T0, T1>(PortSet<T0, T1> responsePort)
        {
            TaskCompletionSource<object> answer = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            Receiver.Start(Arbiter.Choice(responsePort, item => answer.SetResult(item), item => answer.SetResult(item)));
            return answer.Task;
        }

        private DsspServiceBase Create(Type type)
        {
            DsspServiceBase service = (DsspServiceBase)Activator.CreateInstance(type, new DsspServiceCreationPort());
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                PartnerAttribute partner = field.GetCustomAttribute<PartnerAttribute>();
                if (partner == null) continue;
                DsspServiceBase existing = Find(partner.Contract);
                // A partner made here must be a type in the same assembly as the service that
                // names it, and First throws if no type there carries that contract. DSS finds
                // contracts across all loaded assemblies through its contract directory. A
                // subscription manager partner gets a plain SubscriptionManagerPort rather than a
                // service of its own.
                if (partner.Contract == Contract.Identifier)
                    field.SetValue(service, new SubscriptionManagerPort());
                else if (partner.CreationPolicy == PartnerCreationPolicy.CreateAlways || (existing == null && partner.CreationPolicy == PartnerCreationPolicy.UseExistingOrCreate))
                    field.SetValue(service, Create(type.Assembly.GetTypes().First(t => ContractOf(t) == partner.Contract)).MainPort);
                else if (existing != null)
                    field.SetValue(service, existing.MainPort);
                else if (!partner.Optional)
                    throw new InvalidOperationException(type.Name + " needs a running " + partner.Name + " service (" + partner.Contract + ")");
            }
            lock (_services) _services.Add(service);
            service.StartService();
            return service;
        }

        private DsspServiceBase Find(string contract)
        {
            lock (_services) return _services.FirstOrDefault(service => ContractOf(service.GetType()) == contract);
        }

        private static string ContractOf(Type type)
        {
            ContractAttribute contract = type.GetCustomAttribute<ContractAttribute>();
            return contract == null ? null : contract.Identifier;
        }

        private async Task Serve()
        {
            while (_http.IsListening)
            {
                HttpListenerContext context;
                try { context = await _http.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Respond(context);
            }
        }

        private async Task Respond(HttpListenerContext context)
        {
            DsspServiceBase service;
            // The request path must equal the [ServicePort] path, ignoring case.
            // AllowMultipleInstances is not read, whereas DSS appends a unique suffix to the path
            // of a service that allows multiple instances.
            lock (_services) service = _services.FirstOrDefault(s => s.MainPortField.GetCustomAttribute<ServicePortAttribute>().Path.Equals(context.Request.Url.AbsolutePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            HttpResponseType response = null;
            if (service != null && context.Request.HttpMethod == "GET")
            {
                HttpGet get = new HttpGet();
                service.MainPort.PostUnknownType(get);
                response = await Answer(get.ResponsePort) as HttpResponseType;
            }
            if (response == null)
                context.Response.StatusCode = service == null ? 404 : 500;
            else
            {
                context.Response.ContentType = "text/xml";
                new XmlSerializer(response.Item.GetType()).Serialize(context.Response.OutputStream, response.Item);
            }
            context.Response.Close();
        }

        /// <summary>Drops every service (they take no more messages) and stops answering HTTP.</summary>
        public void Dispose()
        {
            lock (_services) _services.ForEach(service => service.Dropped = true);
            _http.Close();
        }
    }
}
