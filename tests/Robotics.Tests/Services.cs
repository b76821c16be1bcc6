/*
 * Shared helpers for the arm tests: they post DSS operations to services on a ServiceHost, await
 * the replies with a time limit, and poll changing values until they match or a deadline fails the
 * test. Start and ReplaceAngles drive the arm mover. Base0Values and StepRules then watch the
 * state object that Get returns, which the service keeps changing under them. StateServicesAnswer
 * checks the common Subscribe, Get, Replace and HttpGet behaviour for any state type, given its
 * operation types as type arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Hosting;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Robotics.Services.ArticulatedArm;
using Microsoft.Robotics.Services.Sample.XInputGamepad;
using Robotics.MoveArm_Sim2.ArmMover;
using W3C.Soap;
using Xunit;

// The services run on timers and spinning loops: one test at a time keeps their timings apart.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Robotics.Tests
{
    internal static class Services
    {
        /// <summary>
        /// Port 0 lets the system choose an unused loopback port. The port is read from the bound
        /// endpoint, and the listener is then stopped to hand the port to the host.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// WaitAsync turns a missing reply into a TimeoutException after the given seconds (10 by
        /// default), so a silent service fails the test instead of hanging it. The answer may be
        /// either of the port's two message types.
        /// </summary>
        public static Task<object> Answer<T0, T1>(PortSet<T0, T1> port, int seconds = 10)
        {
            return ServiceHost.Answer(port).WaitAsync(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// The condition is checked before any delay, so one already true returns at once. The
        /// deadline is tested only after a false check, and rechecks come every 10 ms.
        /// CallerArgumentExpression puts the condition's source text into the failure message.
        /// </summary>
        public static async Task Until(Func<bool> condition, int milliseconds, [CallerArgumentExpression("condition")] string what = null)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "not in time: " + what);
                await Task.Delay(10);
            }
        }

        /// <summary>Sets the arm mover going, as the starts do.</summary>
        public static DsspResponsePort<SetPollIntervalResponse> Start(ServiceHost host, int pollInterval)
        {
            // Callers pass the returned port to Answer to wait for the SetPollIntervalResponse.
            SetPollIntervalRequest request = new SetPollIntervalRequest();
            request.PollInterval = pollInterval;
            return host.PortOf<ArmMoverOperations>().SetPollInterval(request);
        }

        /// <summary>Replaces the arm mover's state with one at these angles, polling every 100 ms.</summary>
        public static Task<object> ReplaceAngles(ServiceHost host, float base0, float shoulder1, float elbow2, float wrist3, float wristRotate4, float gripper5)
        {
            // Replace carries a whole state, so every field not set here keeps the default of a
            // new ArmMoverState.
            Replace replace = new Replace();
            replace.Body.PollInterval = 100;
            replace.Body.Base0 = base0;
            replace.Body.Shoulder1 = shoulder1;
            replace.Body.Elbow2 = elbow2;
            replace.Body.Wrist3 = wrist3;
            replace.Body.WristRotate4 = wristRotate4;
            replace.Body.Gripper5 = gripper5;
            host.PortOf<ArmMoverOperations>().Post(replace);
            // The reply comes back on the Replace message's own ResponsePort, and it is awaited
            // with the usual time limit.
            return Answer(replace.ResponsePort);
        }

        public static bool ArmAt(ArticulatedArmService arm, float base0, float shoulder1, float elbow2, float wrist3, float wristRotate4, float gripper5)
        {
            // A joint with no target yet reads as NaN. NaN equals nothing, so ArmAt stays false
            // until all six joints have targets equal to the given angles, compared exactly.
            float[] targets = new[] { "Base-Joint0", "Shoulder-Joint1", "Elbow-Joint2", "Wrist-Joint3", "WristRotate-Joint4", "Gripper-Joint5" }
                .Select(joint => arm.Targets.TryGetValue(joint, out float angle) ? angle : float.NaN).ToArray();
            return targets.SequenceEqual(new[] { base0, shoulder1, elbow2, wrist3, wristRotate4, gripper5 });
        }

        /// <summary>The first values that Base0 takes, from 0 on, rounded.</summary>
        public static async Task<List<double>> Base0Values(ArmMoverState state, int count)
        {
            // The list starts at 0 because the state starts there, so the first entry added is the
            // first step. Polling every 5 ms adds a value only when it differs from the last one
            // kept.
            List<double> seen = new List<double> { 0 };
            while (seen.Count < count)
            {
                // Rounding to four places hides float error: 0.02f widens to about 0.0199999996
                // and rounds to 0.02.
                double angle = Math.Round(state.Base0, 4);
                if (angle != seen[seen.Count - 1]) seen.Add(angle);
                await Task.Delay(5);
            }
            return seen;
        }

        /// <summary>
        /// Two polls 500 ms apart, each with one pad line that takes every stick through its dead zone,
        /// slow or fast step, and both buttons of each pair; checks Base0, Shoulder1, Elbow2, Wrist3,
        /// WristRotate4 and Gripper5 after each.
        /// </summary>
        public static async Task StepRules(ServiceHost host, double[] afterFirst, double[] afterSecond)
        {
            XInputGamepadService pad = host.Service<XInputGamepadService>();
            // The first line is applied before the 500 ms poll starts, so the first poll reads it.
            pad.Apply("LeftX=0.5 RightX=0.9 LeftY=0.05 RightY=-0.5 X B Y A");
            await Answer(Start(host, 500));
            ArmMoverState state = await Get<Get, ArmMoverState>(host.PortOf<ArmMoverOperations>());
            // The first change in Base0 marks the first poll. The second line is applied right
            // after it, leaving about 500 ms before the next poll reads it.
            await Until(() => state.Base0 != 0, 2000);
            pad.Apply("LeftX=-0.9 RightX=-0.5 LeftY=0.5 RightY=0.9 B A");
            AssertJoints(state, afterFirst);
            // Base0 is kept so the next change can be seen, and that change marks the second poll.
            float first = state.Base0;
            await Until(() => state.Base0 != first, 2000);
            AssertJoints(state, afterSecond);
        }

        private static void AssertJoints(ArmMoverState state, double[] expected)
        {
            // Values are rounded to four places so float sums compare equal to decimal literals
            // such as -0.015.
            Assert.Equal(expected, new double[] { state.Base0, state.Shoulder1, state.Elbow2, state.Wrist3, state.WristRotate4, state.Gripper5 }.Select(angle => Math.Round(angle, 4)));
        }

        public static async Task<TState> Get<TGet, TState>(PortSet service)
            where TGet : DsspOperation<GetRequestType, DsspResponsePort<TState>>, new()
            where TState : class, new()
        {
            TGet get = new TGet();
            // PostUnknownType picks the port of the service's port set by the message's runtime
            // type. IsType then both checks and casts the answer, so a Fault reply fails the test.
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
            // The port accepts either Replace notifications or Faults.
            PortSet<TReplace, Fault> notifications = new PortSet<TReplace, Fault>();
            TSubscribe subscribe = new TSubscribe();
            subscribe.NotificationPort = notifications;
            service.PostUnknownType(subscribe);
            Assert.IsType<SubscribeResponseType>(await Answer(subscribe.ResponsePort));
            // The first notification carries the current state, sent on subscribing. Assert.Same
            // then requires Get to answer that very object, not a copy.
            TReplace current = Assert.IsType<TReplace>(await Answer(notifications));
            Assert.Same(await Get<TGet, TState>(service), current.Body);

            TReplace replace = new TReplace();
            replace.Body = replacement;
            service.PostUnknownType(replace);
            // Replace must answer the shared DefaultReplaceResponseType.Instance. Its notification
            // and later Gets must carry the replacement object itself.
            Assert.Same(DefaultReplaceResponseType.Instance, await Answer(replace.ResponsePort));
            Assert.Same(replacement, Assert.IsType<TReplace>(await Answer(notifications)).Body);
            Assert.Same(replacement, await Get<TGet, TState>(service));

            // The state is fetched over plain HTTP at the service path, and the test only looks
            // for a fragment of its XML.
            string xml = await new HttpClient().GetStringAsync("http://localhost:" + httpPort + path);
            Assert.Contains(replacedXml, xml);
        }
    }
}
