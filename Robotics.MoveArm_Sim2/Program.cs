// The start of part 002: plays the host's part, as a manifest and a first request would.
using System;
using Microsoft.Dss.Hosting;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Microsoft.Robotics.Services.ArticulatedArm;
using Microsoft.Robotics.Services.Sample.Sound;
using Microsoft.Robotics.Services.Sample.Timer;
using Microsoft.Robotics.Services.Sample.XInputGamepad;
using Robotics.MoveArm_Sim2.ArmMover;

namespace Robotics.MoveArm_Sim2
{
    public static class Program
    {
        /// <summary>Starts the host and creates the timer, sound, gamepad and arm, then the arm mover TMover.</summary>
        public static ServiceHost Wire<TMover>(int httpPort) where TMover : DsspServiceBase
        {
            ServiceHost host = new ServiceHost(httpPort);
            host.Create<TimerService>();
            host.Create<SoundService>();
            host.Create<XInputGamepadService>();
            host.Create<ArticulatedArmService>();
            host.Create<TMover>();
            return host;
        }

        /// <summary>
        /// Arguments: the poll interval in milliseconds (100) and the HTTP port (50000). Sets the mover
        /// going, prints its answer, then sets the gamepad from each line of standard input until it ends.
        /// </summary>
        public static void Run<TMover>(string[] args) where TMover : DsspServiceBase
        {
            int interval = args.Length > 0 ? int.Parse(args[0]) : 100;
            using (ServiceHost host = Wire<TMover>(args.Length > 1 ? int.Parse(args[1]) : 50000))
            {
                SetPollIntervalRequest request = new SetPollIntervalRequest();
                request.PollInterval = interval;
                Console.WriteLine(ServiceHost.Answer(host.PortOf<ArmMoverOperations>().SetPollInterval(request)).Result);
                host.Service<XInputGamepadService>().Feed(Console.In);
            }
        }

        public static void Main(string[] args)
        {
            Run<ArmMoverService>(args);
        }
    }
}
