using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

// The tests share the log file and the machine's two cores, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlindSolveSync.Tests
{
    /// <summary>
    /// Images, program runs and checks the tests share. The sample sky is stubs/sky.fit, centred
    /// on RA 5.5867 h, Dec -5.4.
    /// </summary>
    static class Sky
    {
        public const double RA = 5.5867, Dec = -5.4;
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public static string Folder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bss-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>A copy of the sample sky, since solving writes into the image and beside it.</summary>
        public static string Sample()
        {
            var path = Path.Combine(Folder(), "sky.fit");
            File.Copy(Path.Combine(Bin, "sky.fit"), path);
            return path;
        }

        /// <summary>A clouded sky: a 100x100 FITS image of zeros.</summary>
        public static string Starless()
        {
            var header = string.Concat(new[] { "SIMPLE  =                    T", "BITPIX  =                   16", "NAXIS   =                    2",
                "NAXIS1  =                  100", "NAXIS2  =                  100", "END" }.Select(card => card.PadRight(80)));
            var path = Path.Combine(Folder(), "starless.fit");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(header.PadRight(2880)).Concat(new byte[20160]).ToArray());
            return path;
        }

        /// <summary>What the program's logger wrote while the action ran in this process.</summary>
        public static string Log(Action action)
        {
            var path = Path.Combine(Directory.GetCurrentDirectory(), "BlindSolveSyncLog.txt");
            var before = File.Exists(path) ? File.ReadAllText(path).Length : 0;
            action();
            return File.ReadAllText(path).Substring(before);
        }

        /// <summary>
        /// Runs the built program with mono in a new working folder, with the mount at the sample
        /// sky, the camera seeing the given image and the program's own settings changed as given
        /// ("key=value"); returns its log.
        /// </summary>
        public static string Run(string image, params string[] settings)
        {
            var folder = Folder();
            var exe = Path.Combine(folder, "BlindSolveSync.exe");
            File.Copy(Path.Combine(Bin, "BlindSolveSync.exe"), exe);
            var config = XDocument.Load(Path.Combine(Bin, "BlindSolveSync.exe.config"));
            foreach (var setting in settings.Select(s => s.Split('=')))
            {
                config.Descendants("add").Single(add => (string)add.Attribute("key") == setting[0]).SetAttributeValue("value", setting[1]);
            }
            config.Save(exe + ".config");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["EQMOD_RA"] = RA.ToString(System.Globalization.CultureInfo.InvariantCulture);
            start.EnvironmentVariables["EQMOD_DEC"] = Dec.ToString(System.Globalization.CultureInfo.InvariantCulture);
            start.EnvironmentVariables["SKY_IMAGE"] = image;
            using (var program = Process.Start(start))
            {
                program.StandardOutput.ReadToEnd();
                program.WaitForExit();
            }
            return File.ReadAllText(Path.Combine(folder, "BlindSolveSyncLog.txt"));
        }

        /// <summary>Solved, and within one arcminute of the sample's centre.</summary>
        public static void AssertAtSample(Tuple<bool, double, double> result)
        {
            Assert.True(result.Item1);
            Assert.InRange((result.Item2 - RA) * 15 * 60 * Math.Cos(Dec * Math.PI / 180), -1, 1);
            Assert.InRange((result.Item3 - Dec) * 60, -1, 1);
        }
    }
}
