using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace BlindSolveSync
{
    /// <summary>
    /// Runs astrometry.net's solve-field (ANSVR's Cygwin install on Windows, the system package
    /// elsewhere; it must be on the PATH) on an image and reads back its solution. RA is in hours
    /// on both sides, as PinPoint and the mount give it; solve-field itself works in degrees.
    /// </summary>
    public class AnsvrCygwin
    {
        public bool solved;
        public double ra_result;
        public double dec_result;
        private string image;

        /// <summary>
        /// Waits for solve-field; radius is in degrees and timeout in CPU seconds. solved is true
        /// when solve-field left its .solved file beside the image.
        /// </summary>
        public void Solve(string pathfilename, double ra, double dec, double scalelow, double scalehigh, double radius, int timeout)
        {
            image = pathfilename;
            Run("solve-field", string.Format(CultureInfo.InvariantCulture,
                "--overwrite --no-plots --crpix-center --scale-units arcsecperpix --scale-low {0} --scale-high {1} --ra {2} --dec {3} --radius {4} --cpulimit {5} \"{6}\"",
                scalelow, scalehigh, ra * 15.0, dec, radius, timeout, pathfilename));
            solved = File.Exists(Path.ChangeExtension(pathfilename, ".solved"));
        }

        /// <summary>
        /// Reads the solved centre from the .wcs file beside the image.
        /// </summary>
        public void ExtractWCS()
        {
            var wcs = ReadHeader(Path.ChangeExtension(image, ".wcs"));
            ra_result = double.Parse(wcs["CRVAL1"], CultureInfo.InvariantCulture) / 15.0;
            dec_result = double.Parse(wcs["CRVAL2"], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs a program to its end and returns what it printed.
        /// </summary>
        internal static string Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// The keyword values of a FITS header, strings without their quotes and comments left out.
        /// </summary>
        internal static Dictionary<string, string> ReadHeader(string path)
        {
            var header = new Dictionary<string, string>();
            using (var reader = new StreamReader(path, Encoding.ASCII))
            {
                var card = new char[80];
                while (reader.ReadBlock(card, 0, 80) == 80)
                {
                    var text = new string(card);
                    var key = text.Substring(0, 8).Trim();
                    if (key == "END")
                    {
                        break;
                    }
                    if (text.Substring(8, 2) == "= ")
                    {
                        var value = text.Substring(10).Trim();
                        header[key] = value.StartsWith("'")
                            ? value.Substring(1, value.IndexOf('\'', 1) - 1).Trim()
                            : value.Split('/')[0].Trim();
                    }
                }
            }
            return header;
        }
    }
}
