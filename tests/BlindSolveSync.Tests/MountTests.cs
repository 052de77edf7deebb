using System.Reflection;
using Xunit;

namespace BlindSolveSync.Tests
{
    public class MountTests
    {
        [Fact]
        public void SyncMovesTheMountOnlyWhileTracking()
        {
            var mount = new Mount();
            mount.SyncMount(6.0, 10.0);
            Assert.Equal(6.0, mount.RA);
            Assert.Equal(10.0, mount.Dec);

            // testmode is true in the tests' settings, so the simulator is the driver in use.
            var simulator = (EQMOD_SIM.Telescope)typeof(Mount).GetField("mntsim", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mount);
            // With tracking off, the second sync must leave the position set by the first, 6 h and
            // 10°.
            simulator.Tracking = false;
            mount.SyncMount(7.0, 11.0);
            Assert.Equal(6.0, mount.RA);
            Assert.Equal(10.0, mount.Dec);
        }

        [Fact]
        public void TestmodeFalseDrivesTheEqmodDriver()
        {
            var log = Sky.Run(Sky.Sample(), "testmode=false", "tries=1");
            Assert.Contains("Testmode: False", log);
            Assert.Contains("Connected to telescope: EQMOD ASCOM Telescope Driver", log);
            Assert.Contains("Mount is syncing.", log);
        }
    }
}
