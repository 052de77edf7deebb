// Stand-in for the ASCOM Platform (a Windows COM library): the Transform and Util members this
// program calls. Precession between J2000 and the date (IAU 1976) and local sidereal time give
// az/el and back; refraction, nutation, aberration and parallax are left out. RA is in hours,
// other angles in degrees, azimuth from north through east, longitude east-positive.
using System;

namespace ASCOM.Utilities
{
    public class Util
    {
        public double JulianDate
        {
            get { return DateTime.UtcNow.ToOADate() + 2415018.5; }
        }
    }
}

namespace ASCOM.Astrometry.Transform
{
    public class Transform
    {
        private double ra2000, dec2000;

        public double SiteLatitude { get; set; }
        public double SiteLongitude { get; set; }
        public double SiteElevation { get; set; }
        public double SiteTemperature { get; set; }
        /// <summary>0 means now.</summary>
        public double JulianDateUTC { get; set; }

        public double RAJ2000 { get { return ra2000; } }
        public double DecJ2000 { get { return dec2000; } }

        public double AzimuthTopocentric { get { return Horizontal()[0]; } }
        public double ElevationTopocentric { get { return Horizontal()[1]; } }

        public void SetJ2000(double ra, double dec)
        {
            ra2000 = ra;
            dec2000 = dec;
        }

        public void SetApparent(double ra, double dec)
        {
            var j2000 = Precess(ra * 15, dec, -1);
            ra2000 = j2000[0] / 15;
            dec2000 = j2000[1];
        }

        public void SetAzimuthElevation(double azimuth, double elevation)
        {
            double lat = Rad(SiteLatitude), az = Rad(azimuth), el = Rad(elevation);
            var dec = Math.Asin(Math.Sin(lat) * Math.Sin(el) + Math.Cos(lat) * Math.Cos(el) * Math.Cos(az));
            var ha = Math.Atan2(-Math.Sin(az) * Math.Cos(el), Math.Sin(el) * Math.Cos(lat) - Math.Cos(el) * Math.Cos(az) * Math.Sin(lat));
            SetApparent(Range(LocalSiderealTime() - Deg(ha), 360) / 15, Deg(dec));
        }

        private double[] Horizontal()
        {
            var apparent = Precess(ra2000 * 15, dec2000, 1);
            double lat = Rad(SiteLatitude), dec = Rad(apparent[1]), ha = Rad(LocalSiderealTime() - apparent[0]);
            var el = Math.Asin(Math.Sin(lat) * Math.Sin(dec) + Math.Cos(lat) * Math.Cos(dec) * Math.Cos(ha));
            var az = Math.Atan2(-Math.Cos(dec) * Math.Sin(ha), Math.Sin(dec) * Math.Cos(lat) - Math.Cos(dec) * Math.Cos(ha) * Math.Sin(lat));
            return new[] { Range(Deg(az), 360), Deg(el) };
        }

        private double JulianDate()
        {
            return JulianDateUTC == 0 ? new ASCOM.Utilities.Util().JulianDate : JulianDateUTC;
        }

        private double LocalSiderealTime()
        {
            var d = JulianDate() - 2451545.0;
            var t = d / 36525;
            return Range(280.46061837 + 360.98564736629 * d + 0.000387933 * t * t - t * t * t / 38710000 + SiteLongitude, 360);
        }

        /// <summary>
        /// Precesses RA/Dec in degrees from J2000 to the date (direction 1) or back (direction -1).
        /// </summary>
        private double[] Precess(double ra, double dec, int direction)
        {
            var t = (JulianDate() - 2451545.0) / 36525;
            var zeta = Rad((2306.2181 + 0.30188 * t + 0.017998 * t * t) * t / 3600);
            var z = Rad((2306.2181 + 1.09468 * t + 0.018203 * t * t) * t / 3600);
            var theta = Rad((2004.3109 - 0.42665 * t - 0.041833 * t * t) * t / 3600);
            if (direction < 0)
            {
                // The way back is the same rotation with zeta and z swapped and every angle negated.
                var swap = zeta;
                zeta = -z;
                z = -swap;
                theta = -theta;
            }
            double a = Rad(ra) + zeta, d = Rad(dec);
            var x = Math.Cos(theta) * Math.Cos(d) * Math.Cos(a) - Math.Sin(theta) * Math.Sin(d);
            var result = Math.Atan2(Math.Cos(d) * Math.Sin(a), x) + z;
            return new[] { Range(Deg(result), 360), Deg(Math.Asin(Math.Sin(theta) * Math.Cos(d) * Math.Cos(a) + Math.Cos(theta) * Math.Sin(d))) };
        }

        private static double Rad(double degrees) { return degrees * Math.PI / 180; }
        private static double Deg(double radians) { return radians * 180 / Math.PI; }
        private static double Range(double value, double max) { return ((value % max) + max) % max; }
    }
}
