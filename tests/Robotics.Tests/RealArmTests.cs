using System.Threading.Tasks;
using Microsoft.Dss.Hosting;
using Robotics.MoveArm_Sim2.ArmMover;
using Xunit;
using static Robotics.Tests.Services;

namespace Robotics.Tests
{
    /// <summary>Part 001, the real arm, wired as its start wires it.</summary>
    public class RealArmTests
    {
        [Fact]
        public async Task ArmMoverStateServicesAnswer()
        {
            int httpPort = FreePort();
            using (ServiceHost host = Robotics.Movearm_real2.Program.Wire(httpPort))
            {
                ArmMoverState replacement = new ArmMoverState();
                replacement.Y = 0.25f;
                await StateServicesAnswer<Get, Replace, Subscribe, ArmMoverState>(
                    host.PortOf<ArmMoverOperations>(), httpPort, "/Movearm_real2/ArmMover", replacement, "<Y>0.25</Y>");
            }
        }
    }
}
