/*
 * Wraps an ASCOM telescope driver so callers can read position, slew and sync without knowing
 * which driver is live. The constructor reads the testmode setting, then creates and connects
 * either the EQMOD simulator or the real EQMOD driver. Only that one field is assigned, and every
 * property and method branches on the same flag to pick it. SlewTo blocks until the mount stops
 * slewing, while SlewToAzAlt returns as soon as the command is issued.
 */
using EQMOD;
using EQMOD_SIM;
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace BlindSolveSync
{
    class Mount
    {
        /// <summary>
        /// Set once from AppSettings and decides which of the two driver fields below is created.
        /// Every member relies on it keeping its constructor value, because the other field stays
        /// null.
        /// </summary>
        private bool testmode;
        private EQMOD.Telescope mnt;
        private EQMOD_SIM.Telescope mntsim;
        private readonly Logger _logger;
        
        public Mount()
        {
            testmode = false;
            // Must run before either driver is created, because it decides between them. On a
            // missing key or a parse error it only prints to the console, testmode stays false,
            // and the real driver is used.
            ReadSettings();
            _logger = Logger.GetLogger();

            if (testmode == true)
            {
                // Creates the simulator driver's COM class. This throws if that class is not
                // registered on the machine.
                mntsim = new EQMOD_SIM.Telescope();
                mntsim.Connected = true;
                _logger.WriteLine("Testmode: " + testmode);
                _logger.WriteLine("Connected to telescope: " + mntsim.Description);
                _logger.WriteLine("Connected to telescope: " + mntsim.DriverInfo.ToString().Substring(0,14));
                _logger.WriteLine("Connected to telescope: " + mntsim.DriverVersion);
                _logger.WriteLine("Connected to telescope: " + mntsim.EquatorialSystem);
            }

            if (false == testmode)
            {
                mnt = new EQMOD.Telescope();
                mnt.Connected = true;
                _logger.WriteLine("Testmode: " + testmode);
                _logger.WriteLine("Connected to telescope: " + mnt.Description);
                _logger.WriteLine("Connected to telescope: " + mnt.DriverInfo.ToString().Substring(0,14));
                _logger.WriteLine("Connected to telescope: " + mnt.DriverVersion);
                _logger.WriteLine("Connected to telescope: " + mnt.EquatorialSystem);
            }
        }

        ~Mount()
        {

        }

        /// <summary>
        /// RA, Dec, Az and Alt each read straight from the active driver on every access. Nothing
        /// is cached, so two reads can differ while the mount moves.
        /// </summary>
        public double RA
        {
            get
            {
                if (true == testmode)   { return mntsim.RightAscension; }
                    else                { return mnt.RightAscension; }
            }
        }

        public double Dec
        {
            get
            {
                if (true == testmode)   { return mntsim.Declination; }
                    else                { return mnt.Declination; }
            }
        }

        public double Az
        {
            get
            {
                if (true == testmode)   { return mntsim.Azimuth; }
                    else                { return mnt.Azimuth; }
            }
        }

        public double Alt
        {
            get
            {
                if (true==testmode) { return mntsim.altitude; }
                    else            { return mnt.altitude; }
            }
        }

        /// <summary>
        /// Issues the slew, then polls Slewing in an empty loop. The caller's thread is held and
        /// one CPU core stays busy until the driver reports the slew finished. A further 2 s sleep
        /// follows before the method returns.
        /// </summary>
        public void SlewTo(double ra, double dec)
        {
            if(true == testmode)
            {
                _logger.Write("\nSlewing...");

                mntsim.SlewToCoordinates(ra, dec);

                while (mntsim.Slewing)
                {
                }
                _logger.Write("\tDONE\n");
            }
            else
            {
                _logger.Write("\nSlewing...");

                mnt.SlewToCoordinates(ra, dec);

                while (mnt.Slewing)
                {
                }
                _logger.Write("\tDONE\n");
            }

            Thread.Sleep(2000);
        }

        public bool Tracking()
        {
            if (true==testmode)  { return mntsim.Tracking; }
            else                 { return mnt.Tracking; }
        }

        public bool Slewing()
        {
            if (true==testmode)  { return mntsim.Slewing; }
            else                 { return mnt.Slewing; }
        }

        /// <summary>
        /// Unlike SlewTo, this neither logs nor waits for the slew to end. Callers that need the
        /// mount at rest must poll Slewing themselves.
        /// </summary>
        public void SlewToAzAlt(double az, double alt)
        {
            if (true == testmode)
            {
                mntsim.SlewToAltAz(az, alt);
            }

            else
            {
                mnt.SlewToAltAz(az, alt);
            }
        }

        /// <summary>
        /// Calls SyncToCoordinates only when the driver is connected, tracking and reports CanSync.
        /// A mount that is not tracking is passed over after the "connected" line with no further
        /// message. Only IOException is caught; any other exception from the driver reaches the
        /// caller.
        /// </summary>
        public void SyncMount(double ra, double dec)
        {
            try
            {
                if (true==testmode)
                {
                    _logger.WriteLine("Sync mount.");

                    if (mntsim.Connected == true)
                    {
                        _logger.WriteLine("Mount is connected.");

                        if (true == mntsim.Tracking)
                        {
                            _logger.WriteLine("Mount is tracking.");
                            if (true == mntsim.CanSync)
                            {
                                _logger.WriteLine("Mount is syncing.");
                                mntsim.SyncToCoordinates(ra, dec);
                            }
                            else
                            {
                                _logger.WriteLine("Mount can not sync.");
                            }
                        }
                    }
                }

                else
                {
                    _logger.WriteLine("Sync mount.");
                    if (mnt.Connected == true)
                    {
                        _logger.WriteLine("Mount is connected.");

                        if (true == mnt.Tracking)
                        {
                            _logger.WriteLine("Mount is tracking.");
                            if (true == mnt.CanSync)
                            {
                                _logger.WriteLine("Mount is syncing.");
                                mnt.SyncToCoordinates(ra, dec);
                            }
                            else
                            {
                                _logger.WriteLine("Mount can not sync.");
                            }
                        }
                    }
                }
            }
            catch (IOException e)
            {
                _logger.WriteLine("There was error syncing the mount. " + e.Message);
            }
        }

        /// <summary>
        /// An empty section leaves testmode unchanged. A missing key or a value that bool.Parse
        /// rejects throws inside the try, is printed to the console, and also leaves testmode
        /// unchanged.
        /// </summary>
        public void ReadSettings()
        {
            try
            {
                var appSettings = ConfigurationManager.AppSettings;
                
                if (appSettings.Count == 0)
                {
                    Console.WriteLine("AppSettings is empty");
                }
                else
                {
                    testmode = bool.Parse(appSettings["testmode"]);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Error" + e.ToString());
            }

        }
    }
}
