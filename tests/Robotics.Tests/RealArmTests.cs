/*
 * Checks the real-arm program by wiring a fresh host on a free port in each test and disposing it
 * at the end. The tests drive the arm mover only through its ports and the stub services. Start
 * posts SetPollInterval, ReplaceAngles swaps in a state, and the gamepad stub's Apply feeds stick
 * input. Results are read from three places: the arm mover's state object for steps, the
 * articulated-arm stub's Targets for the angles sent to each joint, and the sound stub's Beeps for
 * faults.
 */
using System.Threading.Tasks;
using Microsoft.Dss.Hosting;
using Microsoft.Robotics.Services.ArticulatedArm;
using Microsoft.Robotics.Services.Sample.Sound;
using Microsoft.Robotics.Services.Sample.XInputGamepad;
using Robotics.MoveArm_Sim2.ArmMover;
using Xunit;
using static Robotics.Tests.Services;

namespace Robotics.Tests
{
    /// <summary>Part 001, the real arm, wired as its start wires it.</summary>
    public class RealArmTests
    {
        /// <summary>
        /// The seeded pose has angle 0, so CosA is cos 0 = 1 and SinA is sin 0 = 0. Both
        /// SetPollInterval calls must be answered, and the state then holds the later interval of
        /// 200.
        /// </summary>
        [Fact]
        public async Task StartSeedsThePoseAndAnswersSetPollInterval()
        {
            using (ServiceHost host = Robotics.Movearm_real2.Program.Wire(FreePort()))
            {
                ArmMoverState state = await Get<Get, ArmMoverState>(host.PortOf<ArmMoverOperations>());
                Assert.Equal(new[] { -0.2f, 0.15f, 0, 0, 1, 0 }, new[] { state.X, state.Y, state.Z, state.Angle, state.CosA, state.SinA });
                Assert.IsType<SetPollIntervalResponse>(await Answer(Start(host, 100)));
                Assert.IsType<SetPollIntervalResponse>(await Answer(Start(host, 200)));
                Assert.Equal(200, (await Get<Get, ArmMoverState>(host.PortOf<ArmMoverOperations>())).PollInterval);
            }
        }

        /// <summary>
        /// LeftX=0.5 lies past the 0.1 dead zone but under 0.8, so each tick adds 0.01 to Base0: 0,
        /// 0.01, 0.02, 0.03. Base0Values reads the same state object again and again, so the test
        /// relies on Get answering the object the service keeps updating. Releasing the pad stops
        /// Base0, and the arm's targets must then settle on that Base0 and on the other five angles
        /// set by ReplaceAngles.
        /// </summary>
        [Fact]
        public async Task EachTickSendsTheSixPosesAndMovesTheStateByOneStep()
        {
            using (ServiceHost host = Robotics.Movearm_real2.Program.Wire(FreePort()))
            {
                ArticulatedArmService arm = host.Service<ArticulatedArmService>();
                XInputGamepadService pad = host.Service<XInputGamepadService>();
                await ReplaceAngles(host, 0, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f);
                pad.Apply("LeftX=0.5");
                await Answer(Start(host, 100));
                ArmMoverState state = await Get<Get, ArmMoverState>(host.PortOf<ArmMoverOperations>());
                Assert.Equal(new[] { 0, 0.01, 0.02, 0.03 }, await Base0Values(state, 4));
                pad.Apply("");
                await Until(() => ArmAt(arm, state.Base0, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f), 1000);
            }
        }

        /// <summary>Dead zone 0.1, step 0.01 past it and 0.025 past 0.8; X beats B, Y beats A.</summary>
        [Fact]
        public async Task GamepadStepRules()
        {
            using (ServiceHost host = Robotics.Movearm_real2.Program.Wire(FreePort()))
            {
                await StepRules(host, new[] { 0.01, 0, -0.01, 0.02, -0.025, -0.02 }, new[] { -0.015, -0.01, 0.015, 0, -0.015, 0 });
            }
        }

        /// <summary>
        /// An elbow angle of 2 sends Base-Joint0 but no Elbow-Joint2 target, and half a second of
        /// 100 ms polls brings no beep. A gripper angle of 2 must beep. For the base angle of 2,
        /// the count is read only after a 300 ms pause, so any rise after that comes from the base
        /// fault itself and not from beeps left over from the gripper.
        /// </summary>
        [Fact]
        public async Task GripperAndBaseFaultsBeepAndElbowFaultsDoNot()
        {
            using (ServiceHost host = Robotics.Movearm_real2.Program.Wire(FreePort()))
            {
                ArticulatedArmService arm = host.Service<ArticulatedArmService>();
                SoundService sound = host.Service<SoundService>();
                await ReplaceAngles(host, 0, 0, 2, 0, 0, 0);
                await Answer(Start(host, 100));
                await Until(() => arm.Targets.ContainsKey("Base-Joint0"), 1000);
                await Task.Delay(500);
                Assert.Equal(0, sound.Beeps);
                Assert.False(arm.Targets.ContainsKey("Elbow-Joint2"));

                await ReplaceAngles(host, 0, 0, 0, 0, 0, 2);
                await Until(() => sound.Beeps > 0, 1000);

                await ReplaceAngles(host, 2, 0, 0, 0, 0, 0);
                await Task.Delay(300);
                int beeps = sound.Beeps;
                await Until(() => sound.Beeps > beeps, 1000);
            }
        }

        [Fact]
        public async Task ArmMoverStateServicesAnswer()
        {
            // The same port serves HTTP, and the ArmMover state is fetched at this path as XML
            // holding the replaced Y of 0.25.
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
