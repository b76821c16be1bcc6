using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Dss.Hosting;
using Microsoft.Robotics.Services.ArticulatedArm;
using Microsoft.Robotics.Services.Sample.Sound;
using Microsoft.Robotics.Services.Sample.XInputGamepad;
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
        private static Microsoft.Dss.ServiceModel.Dssp.DsspResponsePort<SetPollIntervalResponse> Start(ServiceHost host, int pollInterval)
        {
            SetPollIntervalRequest request = new SetPollIntervalRequest();
            request.PollInterval = pollInterval;
            return host.PortOf<ArmMoverOperations>().SetPollInterval(request);
        }

        [Fact]
        public async Task StartCreatesMoveJointAndAnswersSetPollInterval()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                Assert.NotNull(host.PortOf<moveJoint.MoveJointOperations>());
                Assert.IsType<SetPollIntervalResponse>(await Answer(Start(host, 100)));
                Assert.Equal(100, (await Get<Get, ArmMoverState>(host.PortOf<ArmMoverOperations>())).PollInterval);
            }
        }

        [Fact]
        public async Task EachPollMovesTheStateByOneStep()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                host.Service<XInputGamepadService>().Apply("LeftX=0.5");
                await Answer(Start(host, 100));
                ArmMoverState state = await Get<Get, ArmMoverState>(host.PortOf<ArmMoverOperations>());
                List<float> seen = new List<float> { 0 };
                while (seen.Count < 4)
                {
                    if (state.Base0 != seen[seen.Count - 1]) seen.Add(state.Base0);
                    await Task.Delay(5);
                }
                Assert.Equal(new[] { 0, 0.02, 0.04, 0.06 }, seen.Select(angle => System.Math.Round(angle, 4)));
            }
        }

        /// <summary>Dead zone 0.1, step 0.02 past it and 0.05 past 0.8; X beats B, Y beats A.</summary>
        [Fact]
        public async Task GamepadStepRules()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                XInputGamepadService pad = host.Service<XInputGamepadService>();
                pad.Apply("LeftX=0.5 RightX=0.9 LeftY=0.05 RightY=-0.5 X B Y A");
                await Answer(Start(host, 500));
                ArmMoverState state = await Get<Get, ArmMoverState>(host.PortOf<ArmMoverOperations>());
                await Until(() => state.Base0 != 0, 2000);
                pad.Apply("LeftX=-0.9 RightX=-0.5 LeftY=0.5 RightY=0.9 B A");
                AssertJoints(state, 0.02, 0, -0.02, 0.05, -0.05, -0.2);
                await Until(() => System.Math.Abs(state.Base0 - 0.02) > 0.001, 2000);
                AssertJoints(state, -0.03, -0.02, 0.03, 0, -0.03, 0);
            }
        }

        private static void AssertJoints(ArmMoverState state, double base0, double shoulder1, double elbow2, double wrist3, double wristRotate4, double gripper5)
        {
            Assert.Equal(new[] { base0, shoulder1, elbow2, wrist3, wristRotate4, gripper5 },
                new double[] { state.Base0, state.Shoulder1, state.Elbow2, state.Wrist3, state.WristRotate4, state.Gripper5 }.Select(angle => System.Math.Round(angle, 4)));
        }

        [Fact]
        public async Task JointLoopsStartAfterFiveSecondsAndFollowTheState()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                ArticulatedArmService arm = host.Service<ArticulatedArmService>();
                Stopwatch clock = Stopwatch.StartNew();
                await Answer(Start(host, 100));
                await Task.Delay(4500 - (int)clock.ElapsedMilliseconds);
                Assert.Empty(arm.Targets);
                await Until(() => arm.Targets.Count == 6, 2500);

                ArmMoverState moved = new ArmMoverState();
                moved.PollInterval = 100;
                moved.Base0 = 0.1f;
                moved.Shoulder1 = 0.2f;
                moved.Elbow2 = 0.3f;
                moved.Wrist3 = 0.4f;
                moved.WristRotate4 = 0.5f;
                moved.Gripper5 = 0.6f;
                Replace replace = new Replace();
                replace.Body = moved;
                host.PortOf<ArmMoverOperations>().Post(replace);
                await Until(() => arm.Targets["Base-Joint0"] == 0.1f && arm.Targets["Shoulder-Joint1"] == 0.2f && arm.Targets["Elbow-Joint2"] == 0.3f
                    && arm.Targets["Wrist-Joint3"] == 0.4f && arm.Targets["WristRotate-Joint4"] == 0.5f && arm.Targets["Gripper-Joint5"] == 0.6f, 1000);
            }
        }

        [Fact]
        public async Task MoveJointMovesTheJointAndBeepsAndWaitsWhenTheArmFaults()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                moveJoint.MoveJointOperations joints = host.PortOf<moveJoint.MoveJointOperations>();
                moveJoint.JointParamsRequest request = new moveJoint.JointParamsRequest();
                request.JointName = "Elbow-Joint2";
                request.Angle = 0.5f;
                Assert.IsType<moveJoint.JointParamsResponse>(await Answer(joints.JointParams(request)));
                Assert.Equal(0.5f, host.Service<ArticulatedArmService>().Targets["Elbow-Joint2"]);
                Assert.Equal(0, host.Service<SoundService>().Beeps);

                request.Angle = 2;
                Stopwatch clock = Stopwatch.StartNew();
                Assert.IsType<moveJoint.JointParamsResponse>(await Answer(joints.JointParams(request)));
                Assert.InRange(clock.ElapsedMilliseconds, 900, 5000);
                Assert.Equal(1, host.Service<SoundService>().Beeps);
                Assert.Equal(0.5f, host.Service<ArticulatedArmService>().Targets["Elbow-Joint2"]);
            }
        }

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
