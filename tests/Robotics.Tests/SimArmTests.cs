using System.Threading.Tasks;
using Microsoft.Dss.Hosting;
using Robotics.MoveArm_Sim2;
using Robotics.MoveArm_Sim2.ArmMover;
using Xunit;
using static Robotics.Tests.Services;
using moveJoint = Robotics.MoveArm_Sim2.MoveJoint;

namespace Robotics.Tests
{
    /// <summary>Part 002, the simulated arm, wired as its start wires it.</summary>
    public class SimArmTests
    {
        [Fact]
        public async Task ArmMoverStateServicesAnswer()
        {
            int httpPort = FreePort();
            using (ServiceHost host = Program.Wire<ArmMoverService>(httpPort))
            {
                ArmMoverState replacement = new ArmMoverState();
                replacement.Elbow2 = 0.5f;
                await StateServicesAnswer<Get, Replace, Subscribe, ArmMoverState>(
                    host.PortOf<ArmMoverOperations>(), httpPort, "/MoveArm_Sim2/ArmMover", replacement, "<Elbow2>0.5</Elbow2>");
            }
        }

        [Fact]
        public async Task MoveJointStateServicesAnswer()
        {
            int httpPort = FreePort();
            using (ServiceHost host = Program.Wire<ArmMoverService>(httpPort))
            {
                await StateServicesAnswer<moveJoint.Get, moveJoint.Replace, moveJoint.Subscribe, moveJoint.MoveJointState>(
                    host.PortOf<moveJoint.MoveJointOperations>(), httpPort, "/MoveArm_Sim2/MoveJoint", new moveJoint.MoveJointState(), "<MoveJointState");
            }
        }
    }
}
