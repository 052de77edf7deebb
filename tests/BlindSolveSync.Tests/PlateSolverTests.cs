/*
 * Exercises PlateSolver's solvers, either on a fresh copy of the sample sky, which must solve to
 * within an arcminute of its centre, or on Sky's blank image, which must not solve. The spiral
 * search is checked through the log lines of each probe, and the RA and Dec range helpers through
 * plain values. The loop number passed to a solver sets the solve time and catalog expansion it
 * writes to the log.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace BlindSolveSync.Tests
{
    public class PlateSolverTests
    {
        [Fact]
        public void LocalPinpointSolvesFromTheMountPosition()
        {
            // The hint is the sample's own centre, so this should succeed on the first try with
            // loop number 1.
            Sky.AssertAtSample(new PlateSolver().LocalPinpoint(Sky.Sample(), Sky.RA, Sky.Dec, 1));
        }

        [Fact]
        public void LocalAstrometryNetSolvesWithTheHeaderHint()
        {
            // No position is passed here, so the solve has only what the image file itself carries
            // to start from.
            Sky.AssertAtSample(new PlateSolver().LocalAstrometryNet(Sky.Sample(), 1));
        }

        /// <summary>A ring-1 spiral search from the given start, with the field size Main hands it.</summary>
        static string Spiral(double ra, double dec)
        {
            // CCDCamera.cam's interface is embedded in the program, so the test reaches it by reflection.
            var cam = (MaxIm.CCDCamera)typeof(CCDCamera).GetField("cam").GetValue(new CCDCamera());
            var plate = new PlateSolver();
            // Pixel count times arcsec per pixel, divided by 3600, gives each side of the field in
            // degrees.
            double width = (double)cam.NumX * plate.pixelsize / 3600, height = (double)cam.NumY * plate.pixelsize / 3600;
            Tuple<bool, double, double> result = null;
            // The result is assigned inside the action so that both it and the log the search
            // wrote come back.
            var log = Sky.Log(() => result = plate.SpiralSearch(width, height, 1, Sky.Sample(), ra, dec));
            Sky.AssertAtSample(result);
            return log;
        }

        [Fact]
        public void SpiralSearchSolvesAtALaterProbe()
        {
            // The start is 0.45° south of the centre. The probe logged as Ct must fail, and a
            // later probe logged as Y+ must solve.
            var log = Spiral(Sky.RA, Sky.Dec - 0.45);
            Assert.Matches(new Regex(@"Ct: .*\nSolving...\tFAILED"), log);
            Assert.Matches(new Regex(@"Y\+: .*\nSolving...\tSOLVED"), log);
        }

        [Fact]
        public void SpiralSearchStepsRaInHours()
        {
            // 0.04 h is 0.6° of RA. The solve is expected at the probe logged as 2 X-, which
            // depends on RA steps being in hours rather than degrees.
            Assert.Matches(new Regex(@"2 X-: .*\nSolving...\tSOLVED"), Spiral(Sky.RA + 0.04, Sky.Dec));
        }

        /// <summary>
        /// 24.5 h wraps to 0.5, -0.5 wraps to 23.5, and 5 stays as it is.
        /// </summary>
        [Theory]
        [InlineData(24.5, 0.5)]
        [InlineData(-0.5, 23.5)]
        [InlineData(5.0, 5.0)]
        public void CheckRaWrapsAroundTheDay(double ra, double expected)
        {
            Assert.Equal(expected, new PlateSolver().CheckRA(ra));
        }

        [Fact]
        public void LocalBlindSolveSolvesTheWholeSky()
        {
            Sky.AssertAtSample(new PlateSolver().LocalBlindSolve(Sky.Sample(), 1));
        }

        [Fact]
        public void RemoteBlindSolveSolvesTheWholeSky()
        {
            Sky.AssertAtSample(new PlateSolver().RemoteBlindSolve(Sky.Sample(), 1));
        }

        [Fact]
        public void TooFewStarsStopsLocalPinpointWithoutThrowing()
        {
            Tuple<bool, double, double> result = null;
            // The blank image gives no stars, so LocalPinpoint must return a false result and log
            // the message rather than throw.
            var log = Sky.Log(() => result = new PlateSolver().LocalPinpoint(Sky.Starless(), Sky.RA, Sky.Dec, 1));
            Assert.False(result.Item1);
            Assert.Contains("Less than 5 stars detected", log);
        }

        /// <summary>
        /// Loop 6 must give 60 s and loop 7 must give 90 s; both keep an expansion of 0.8.
        /// </summary>
        [Theory]
        [InlineData(6, "Max solvetime: 60s", "Catalogexpansion: 0.8")]
        [InlineData(7, "Max solvetime: 90s", "Catalogexpansion: 0.8")]
        public void LocalPinpointLimitsFollowTheLoopNumber(int loopnr, string time, string expansion)
        {
            var log = Sky.Log(() => new PlateSolver().LocalPinpoint(Sky.Starless(), Sky.RA, Sky.Dec, loopnr));
            Assert.Contains(time, log);
            Assert.Contains(expansion, log);
        }

        /// <summary>
        /// Loop 5 must give 480 s and loop 6 must give 600 s of solve time.
        /// </summary>
        [Theory]
        [InlineData(5, "Max solvetime: 480s")]
        [InlineData(6, "Max solvetime: 600s")]
        public void LocalBlindSolveTimeFollowsTheLoopNumber(int loopnr, string time)
        {
            Assert.Contains(time, Sky.Log(() => new PlateSolver().LocalBlindSolve(Sky.Starless(), loopnr)));
        }

        /// <summary>
        /// Values beyond ±90 clamp to the pole, and values in range such as -5.4 pass through
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData(95, 90)]
        [InlineData(-95, -90)]
        [InlineData(-5.4, -5.4)]
        public void CheckDecClampsToThePoles(double dec, double expected)
        {
            Assert.Equal(expected, new PlateSolver().CheckDEC(dec));
        }
    }
}
