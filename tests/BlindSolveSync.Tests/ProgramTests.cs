/*
 * Runs the built program end to end through Sky.Run with edited settings and checks its log. The
 * cases are a solve-and-sync loop, a clouded sky that defeats each solver, a malformed setting,
 * and the J2000 transform. One test calls the private CloseEnough method directly by reflection.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace BlindSolveSync.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void TheLoopSyncsAndThenFindsThePointingAccurate()
        {
            // With two tries and a 10 arcsec tolerance, the first iteration must solve and sync.
            // The regex then requires "Pointing accurate enough" within two lines after the header
            // of iteration 2.
            var log = Sky.Run(Sky.Sample(), "tries=2", "tolerance=10");
            Assert.Contains("Taking picture...", log);
            Assert.Contains("Local Pinpoint succeeded.", log);
            Assert.Contains("Mount is syncing.", log);
            Assert.Contains("Slewing...\tDONE", log);
            Assert.Matches(new Regex("ITERATION: 2=+\n.*\n.*Pointing accurate enough"), log);
        }

        [Fact]
        public void UnderCloudsItSlewsElsewhereAndBackToTheTarget()
        {
            // The blank image never solves, and every later solver is enabled only from iteration
            // 5, which is also the last. The checks therefore look only at the text from that
            // iteration onward.
            var log = Sky.Run(Sky.Starless(), "tries=5", "spiralsearchfrom=5", "localallskyastrometrynetsolvefrom=5", "novaremotesolvefrom=5", "findnocloudsfrom=5");
            var last = log.Substring(log.IndexOf("ITERATION: 5"));
            // "Less than 5" must appear six times in the last iteration.
            Assert.Equal(6, Regex.Matches(last, "Less than 5").Count);
            Assert.Contains("Slewing to other location", last);
            // The final solve needs an image from where the mount now points.
            Assert.Contains("Taking picture...", last.Substring(last.IndexOf("Start new iteration on new position")));
            var azalt = Regex.Match(last, @"New coordinates \(Az/Alt\): (.*),(.*)");
            // The new position must fall within 10–260° of azimuth and 15–65° of altitude.
            Assert.InRange(double.Parse(azalt.Groups[1].Value, CultureInfo.InvariantCulture), 10, 260);
            Assert.InRange(double.Parse(azalt.Groups[2].Value, CultureInfo.InvariantCulture), 15, 65);
            Assert.Contains("This was last possible iteration, so reslew to original target position", last);
        }

        [Fact]
        public void CloseEnoughTurnsRaHoursIntoDegrees()
        {
            // CloseEnough is private and static, so it is invoked with a null target. Read as
            // degrees, the 0.001 RA gap would be only 3.6 arcsec and would pass the 10 arcsec
            // tolerance.
            var closeEnough = typeof(Program).GetMethod("CloseEnough", BindingFlags.NonPublic | BindingFlags.Static);
            // 0.001 h of RA is 54 arcsec.
            Assert.False((bool)closeEnough.Invoke(null, new object[] { 5.0, 0.0, 5.001, 0.0, 10.0 }));
        }

        [Fact]
        public void AMalformedSettingKeepsTheEarlierValuesAndTheDefaultsAfterIt()
        {
            // spiralsearch=maybe is malformed. The tolerance set before it must still show in the
            // log, while spiralsearchfrom=1 after it must have no effect, so the spiral solver is
            // never tried.
            var log = Sky.Run(Sky.Starless(), "tries=1", "tolerance=10", "spiralsearch=maybe", "spiralsearchfrom=1");
            Assert.DoesNotContain("ITERATION: 2", log);
            Assert.Contains("tolerance: 10arcsec", log);
            Assert.DoesNotContain("Trying the Spiral Pinpoint solver", log);
        }

        [Fact]
        public void TransformJ2000HandsLocalPinpointTheJ2000Position()
        {
            var log = Sky.Run(Sky.Sample(), "tries=1", "transformJ2000=true");
            var mount = double.Parse(Regex.Match(log, @"Target RA = (.*)").Groups[1].Value, CultureInfo.InvariantCulture);
            var j2000 = double.Parse(Regex.Match(log, @"RA estimated \(EQMOD\): (.*)").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.InRange((mount - j2000) * 60, 1, 2);
        }
    }
}
