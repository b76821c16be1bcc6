/*
 * Checks the simulated-arm program by wiring a fresh host with ArmMoverService on a free port in
 * each test. The host also exposes a MoveJoint service, which forwards one joint angle to the
 * articulated-arm stub. The tests drive the arm mover with the shared Start and ReplaceAngles
 * helpers and the gamepad stub's Apply. They then watch the state's steps, the arm's Targets, the
 * sound stub's Beeps, and how long a faulting MoveJoint request takes to be answered.
 */
using System.Diagnostics;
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
        [Fact]
        public async Task StartCreatesMoveJointAndAnswersSetPollInterval()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                // Wiring alone must already register the MoveJoint operations port. The two
                // SetPollInterval calls leave the later interval of 200 in the state.
                Assert.NotNull(host.PortOf<moveJoint.MoveJointOperations>());
                Assert.IsType<SetPollIntervalResponse>(await Answer(Start(host, 100)));
                Assert.IsType<SetPollIntervalResponse>(await Answer(Start(host, 200)));
                Assert.Equal(200, (await Get<Get, ArmMoverState>(host.PortOf<ArmMoverOperations>())).PollInterval);
            }
        }

        /// <summary>
        /// Here a stick at 0.5 steps 0.02 per poll, twice the real arm's step, so Base0 goes 0,
        /// 0.02, 0.04, 0.06.
        /// </summary>
        [Fact]
        public async Task EachPollMovesTheStateByOneStep()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                host.Service<XInputGamepadService>().Apply("LeftX=0.5");
                await Answer(Start(host, 100));
                ArmMoverState state = await Get<Get, ArmMoverState>(host.PortOf<ArmMoverOperations>());
                Assert.Equal(new[] { 0, 0.02, 0.04, 0.06 }, await Base0Values(state, 4));
            }
        }

        /// <summary>Dead zone 0.1, step 0.02 past it and 0.05 past 0.8; X beats B, Y beats A.</summary>
        [Fact]
        public async Task GamepadStepRules()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                await StepRules(host, new[] { 0.02, 0, -0.02, 0.05, -0.05, -0.2 }, new[] { -0.03, -0.02, 0.03, 0, -0.03, 0 });
            }
        }

        [Fact]
        public async Task JointLoopsStartAfterFiveSecondsAndFollowTheState()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                ArticulatedArmService arm = host.Service<ArticulatedArmService>();
                // The clock starts before Start, so the 4.5 s check is measured from before the
                // poll begins. No joint may have a target by then, but all six must have one by
                // about 7 s.
                Stopwatch clock = Stopwatch.StartNew();
                await Answer(Start(host, 100));
                await Task.Delay(4500 - (int)clock.ElapsedMilliseconds);
                Assert.Empty(arm.Targets);
                await Until(() => arm.Targets.Count == 6, 2500);

                // Once the joint loops run, a replaced state must reach all six targets within a
                // second.
                await ReplaceAngles(host, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f);
                await Until(() => ArmAt(arm, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f), 1000);
            }
        }

        [Fact]
        public async Task MoveJointMovesTheJointAndBeepsAndWaitsWhenTheArmFaults()
        {
            using (ServiceHost host = Program.Wire<ArmMoverService>(FreePort()))
            {
                // An angle of 0.5 is passed on to Elbow-Joint2 at once and sounds nothing.
                moveJoint.MoveJointOperations joints = host.PortOf<moveJoint.MoveJointOperations>();
                moveJoint.JointParamsRequest request = new moveJoint.JointParamsRequest();
                request.JointName = "Elbow-Joint2";
                request.Angle = 0.5f;
                Assert.IsType<moveJoint.JointParamsResponse>(await Answer(joints.JointParams(request)));
                Assert.Equal(0.5f, host.Service<ArticulatedArmService>().Targets["Elbow-Joint2"]);
                Assert.Equal(0, host.Service<SoundService>().Beeps);

                // An angle of 2 makes the arm fault. The reply then takes between 0.9 and 5
                // seconds, sounds exactly one beep, and leaves the elbow target at the earlier
                // 0.5.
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
                // A fresh MoveJointState replaces the current one. Only the opening of its XML
                // element is matched, since the tag may carry attributes.
                await StateServicesAnswer<moveJoint.Get, moveJoint.Replace, moveJoint.Subscribe, moveJoint.MoveJointState>(
                    host.PortOf<moveJoint.MoveJointOperations>(), httpPort, "/MoveArm_Sim2/MoveJoint", new moveJoint.MoveJointState(), "<MoveJointState");
            }
        }
    }
}
