// Stand-in for the EQMOD ASCOM telescope driver (a Windows COM server that drives the mount): a
// mount that only keeps its position. It starts at RA EQMOD_RA (hours) and Dec EQMOD_DEC (degrees)
// from the environment, 0 when unset; slews and syncs set the position at once.
using System;
using System.Globalization;
using ASCOM.Interface;

namespace EQMOD
{
    public class Telescope : _Telescope
    {
        private double ra = Start("EQMOD_RA");
        private double dec = Start("EQMOD_DEC");
        private double azimuth;
        private double alt;

        public Telescope()
        {
            Tracking = true;
        }

        public virtual string Description { get { return "EQMOD ASCOM Telescope Driver (stand-in)"; } }
        public virtual string DriverInfo { get { return "EQMOD ASCOM Driver stand-in"; } }
        public string DriverVersion { get { return "1.0"; } }
        public EquatorialCoordinateType EquatorialSystem { get { return EquatorialCoordinateType.equLocalTopocentric; } }
        public bool Connected { get; set; }
        public bool Tracking { get; set; }
        public bool Slewing { get { return false; } }
        public bool CanSync { get { return true; } }
        public double RightAscension { get { return ra; } }
        public double Declination { get { return dec; } }
        public double Azimuth { get { return azimuth; } }
        public double altitude { get { return alt; } }

        public void SlewToCoordinates(double RightAscension, double Declination)
        {
            ra = RightAscension;
            dec = Declination;
        }

        public void SyncToCoordinates(double RightAscension, double Declination)
        {
            ra = RightAscension;
            dec = Declination;
        }

        public void SlewToAltAz(double Azimuth, double altitude)
        {
            azimuth = Azimuth;
            alt = altitude;
        }

        private static double Start(string variable)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
