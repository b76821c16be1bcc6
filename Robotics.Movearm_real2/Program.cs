// The start of part 001: the same start as part 002's, with this part's arm mover.
using Microsoft.Dss.Hosting;
using Robotics.Movearm_real2.ArmMover;

namespace Robotics.Movearm_real2
{
    public static class Program
    {
        public static ServiceHost Wire(int httpPort)
        {
            return Robotics.MoveArm_Sim2.Program.Wire<ArmMoverService>(httpPort);
        }

        public static void Main(string[] args)
        {
            Robotics.MoveArm_Sim2.Program.Run<ArmMoverService>(args);
        }
    }
}
