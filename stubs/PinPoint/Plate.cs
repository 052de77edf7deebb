// Stand-in for PinPoint's Plate (a Windows COM library that plate-solves images against star
// catalogues). Solving is handed on to astrometry.net through AnsvrCygwin, image stars are
// counted with image2xy and catalogue stars with query-starkd in the Tycho-2 index, whatever
// Catalog and CatalogPath say; AllSkyDomain is only stored, nothing calls a network address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using BlindSolveSync;

namespace PinPoint
{
    /// <summary>
    /// Holds only a count, whereas PinPoint's Stars is a collection that also gives each star.
    /// </summary>
    public class Stars
    {
        public int Count { get; internal set; }
    }

    public class Plate
    {
        private string image;
        private int width;
        private int height;

        public Plate()
        {
            ImageStars = new Stars();
            CatalogStars = new Stars();
        }

        public double ArcsecPerPixelHoriz { get; set; }
        public double ArcsecPerPixelVert { get; set; }
        public CatalogType Catalog { get; set; }
        public string CatalogPath { get; set; }
        public bool AllSkyUseImage { get; set; }
        public string AllSkyDomain { get; set; }
        public int MaxSolveTime { get; set; }
        public double CatalogExpansion { get; set; }
        /// <summary>The plate's position (hours, degrees): the hint before a solve, the solution after.</summary>
        public double RightAscension { get; set; }
        public double Declination { get; set; }
        public double TargetRightAscension { get; private set; }
        public double TargetDeclination { get; private set; }
        public bool Solved { get; private set; }
        public bool WCSValid { get { return Solved; } }
        public double Equinox { get { return 2000; } }
        /// <summary>
        /// Always 0 here, whereas PinPoint reports the solved image's rotation.
        /// </summary>
        public double RollAngle { get { return 0; } }
        public Stars ImageStars { get; private set; }
        public Stars CatalogStars { get; private set; }

        public void AttachFITS(string path)
        {
            var header = AnsvrCygwin.ReadHeader(path);
            image = path;
            width = int.Parse(header["NAXIS1"]);
            height = int.Parse(header["NAXIS2"]);
            TargetRightAscension = RightAscension = Sexagesimal(header, "OBJCTRA");
            TargetDeclination = Declination = Sexagesimal(header, "OBJCTDEC");
        }

        public void DetachFITS()
        {
            image = null;
        }

        public void FindImageStars()
        {
            var xy = Path.GetTempFileName();
            ImageStars.Count = Found(AnsvrCygwin.Run("image2xy", "-O -o \"" + xy + "\" \"" + image + "\""), @"simplexy: found (\d+) sources");
            File.Delete(xy);
        }

        public void FindCatalogStars()
        {
            var index = Directory.GetFiles("/usr/share/astrometry", "index-tycho2-10*.fits")[0];
            CatalogStars.Count = Found(AnsvrCygwin.Run("query-starkd", string.Format(CultureInfo.InvariantCulture,
                "-r {0} -d {1} -R {2} \"{3}\"", RightAscension * 15, Declination, HalfSide(), index)), @"Got (\d+) results");
        }

        /// <summary>Searches around the plate's position, half the larger side widened by CatalogExpansion.</summary>
        public void Solve()
        {
            Solve(HalfSide() * (1 + CatalogExpansion));
            if (!Solved)
            {
                throw new COMException("No matching stars found");
            }
        }

        public void SolveAllSky()
        {
            Solve(180);
        }

        /// <summary>Writes the plate scale and, once solved, the centre into the image's header.</summary>
        public void UpdateFITS()
        {
            var keys = new Dictionary<string, double> { { "CDELT1", ArcsecPerPixelHoriz / 3600 }, { "CDELT2", ArcsecPerPixelVert / 3600 } };
            if (Solved)
            {
                keys["CRVAL1"] = RightAscension * 15;
                keys["CRVAL2"] = Declination;
            }
            var file = File.ReadAllBytes(image);
            var end = 0;
            while (Encoding.ASCII.GetString(file, end, 8).TrimEnd() != "END")
            {
                end += 80;
            }
            var header = new StringBuilder();
            for (var card = 0; card < end; card += 80)
            {
                if (!keys.ContainsKey(Encoding.ASCII.GetString(file, card, 8).Trim()))
                {
                    header.Append(Encoding.ASCII.GetString(file, card, 80));
                }
            }
            foreach (var key in keys)
            {
                header.Append(string.Format(CultureInfo.InvariantCulture, "{0,-8}= {1,20}", key.Key, key.Value.ToString("R", CultureInfo.InvariantCulture)).PadRight(80));
            }
            header.Append("END");
            var data = (end / 2880 + 1) * 2880;
            using (var stream = File.Create(image))
            {
                var bytes = Encoding.ASCII.GetBytes(header.ToString().PadRight((header.Length + 2879) / 2880 * 2880));
                stream.Write(bytes, 0, bytes.Length);
                stream.Write(file, data, file.Length - data);
            }
        }

        private void Solve(double radius)
        {
            var ansvr = new AnsvrCygwin();
            ansvr.Solve(image, RightAscension, Declination, ArcsecPerPixelHoriz * 0.9, ArcsecPerPixelHoriz * 1.1, radius, MaxSolveTime);
            Solved = ansvr.solved;
            if (Solved)
            {
                ansvr.ExtractWCS();
                RightAscension = ansvr.ra_result;
                Declination = ansvr.dec_result;
            }
        }

        private double HalfSide()
        {
            return Math.Max(width, height) * ArcsecPerPixelHoriz / 3600 / 2;
        }

        private static int Found(string output, string pattern)
        {
            var match = Regex.Match(output, pattern);
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        private static double Sexagesimal(Dictionary<string, string> header, string key)
        {
            string value;
            if (!header.TryGetValue(key, out value))
            {
                return 0;
            }
            var parts = value.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
            double result = 0;
            for (var i = parts.Length - 1; i >= 0; i--)
            {
                result = result / 60 + Math.Abs(double.Parse(parts[i], CultureInfo.InvariantCulture));
            }
            return value.StartsWith("-") ? -result : result;
        }
    }
}
