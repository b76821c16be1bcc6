using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Hosting;
using Microsoft.Dss.ServiceModel.Dssp;
using W3C.Soap;
using Xunit;

// The services run on timers and spinning loops: one test at a time keeps their timings apart.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Robotics.Tests
{
    internal static class Services
    {
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Task<object> Answer<T0, T1>(PortSet<T0, T1> port, int seconds = 10)
        {
            return ServiceHost.Answer(port).WaitAsync(TimeSpan.FromSeconds(seconds));
        }

        public static async Task Until(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "condition not met in time");
                await Task.Delay(10);
            }
        }

        public static async Task<TState> Get<TGet, TState>(PortSet service)
            where TGet : DsspOperation<GetRequestType, DsspResponsePort<TState>>, new()
            where TState : class, new()
        {
            TGet get = new TGet();
            service.PostUnknownType(get);
            return Assert.IsType<TState>(await Answer(get.ResponsePort));
        }

        /// <summary>
        /// Subscribe hands the current state at once; Get answers it; Replace changes it, answers and
        /// notifies; HttpGet over HTTP carries the state.
        /// </summary>
        public static async Task StateServicesAnswer<TGet, TReplace, TSubscribe, TState>(PortSet service, int httpPort, string path, TState replacement, string replacedXml)
            where TGet : DsspOperation<GetRequestType, DsspResponsePort<TState>>, new()
            where TReplace : DsspOperation<TState, DsspResponsePort<DefaultReplaceResponseType>>, new()
            where TSubscribe : Subscribe<SubscribeRequestType, DsspResponsePort<SubscribeResponseType>>, new()
            where TState : class, new()
        {
            PortSet<TReplace, Fault> notifications = new PortSet<TReplace, Fault>();
            TSubscribe subscribe = new TSubscribe();
            subscribe.NotificationPort = notifications;
            service.PostUnknownType(subscribe);
            Assert.IsType<SubscribeResponseType>(await Answer(subscribe.ResponsePort));
            TReplace current = Assert.IsType<TReplace>(await Answer(notifications));
            Assert.Same(await Get<TGet, TState>(service), current.Body);

            TReplace replace = new TReplace();
            replace.Body = replacement;
            service.PostUnknownType(replace);
            Assert.Same(DefaultReplaceResponseType.Instance, await Answer(replace.ResponsePort));
            Assert.Same(replacement, Assert.IsType<TReplace>(await Answer(notifications)).Body);
            Assert.Same(replacement, await Get<TGet, TState>(service));

            string xml = await new HttpClient().GetStringAsync("http://localhost:" + httpPort + path);
            Assert.Contains(replacedXml, xml);
        }
    }
}
