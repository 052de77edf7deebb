using BlindSolveSync;
using MaxIm;
using System;
using System.Globalization;
using System.Linq;
using ASCOM.Astrometry.Transform;
using ASCOM.Utilities;
using System.Threading;


namespace BlindSolveSync
{
    /// <summary>
    /// Console entry point that escalates through local, spiral, all-sky and remote solving,
    /// syncing and reslewing each time a solve succeeds, until the pointing error drops below
    /// tolerance or the try count runs out.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Every failure inside is caught and logged to the console, so the process ends normally
        /// whether or not the target was reached.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // get parameters from AppSettings or hardcode them
                int tries = 10;                     // max searches that will be executed
                // Compared against the distance CloseEnough returns in arcseconds, so 0.1 means
                // one tenth of an arcsecond.
                double tolerance = 0.1;             // acceptable offset in blindsolve result (arcsec)
                // Each solver stage has an on/off switch and a "from" iteration; a stage runs only
                // when it is enabled and the loop number has reached its "from" value.
                bool spiralsearch = true;           // do we want to start a spiral search when iteration reaches spiralsearchfrom number
                int spiralsearchfrom = 3;           // at which loop number do we start with a spiral search
                bool localallskyastrometrynetsolve = true;  // do we want to do a local all sky blindsolve
                int localallskyastrometrynetsolvefrom = 4;  // at which loop number do we start with a all sky blindsolve
                bool novaremotesolve = true;        // do we want to do an Nova.Astrometry.Net remote blindsolve
                int novaremotesolvefrom = 5;        // at which loop number do we start with an Nova.Astrometry.Net remote blindsolve
                bool findnoclouds = true;           // do we want to slew to other positions to find a clear sky? 
                int findnocloudsfrom = 5;           // at which loop number do we start with findnoclouds routine

                // transform J2000 to local coordinates
                bool transformJ2000 = false;        // to test accuracy with a J2000 transform of local
                                                    // hipparcos catalog enter this value

                // we use a reference for the max deviation on the start position to avoid the finished boolean
                // being set to true when the position is accidentaly close to the target position, while it shouldn't be.
                // This can only be a problem when loop number is set low (like 3 or so) but we try to prevent this from happening.
                // We initialize this value with a high value that will be lowered when needed.
                double MaxDeviationRa = 23.999;
                // With these starting values the first CloseEnough check measures the offset to
                // (23.999, 89.999), which is far from any normal target, so iteration 1 never ends
                // early.
                double MaxDeviationDec = 89.999;

                // Read Appsettings to set parameters
                ReadSettings(ref tries, ref tolerance, ref spiralsearch, ref spiralsearchfrom, ref localallskyastrometrynetsolve
                    , ref localallskyastrometrynetsolvefrom, ref novaremotesolve, ref novaremotesolvefrom, ref findnoclouds, ref findnocloudsfrom
                    , ref transformJ2000);

                // Settings are read first so that every value below already reflects AppSettings
                // when that file has entries.
                CCDCamera cam; Mount mnt; PlateSolver plate;

                Logger log = Logger.GetLogger();
                // LocalPinpoint, LocalAstrometryNet and the other solvers all read this file, and
                // TakeImage is expected to overwrite it on every iteration.
                string image = @"C:\CCD Commander\AllSkyPlateSolve.FIT";
                double start_ra = 0, start_dec = 0;

                log.WriteLine(" ");
                log.WriteLine("##############################");
                log.WriteLine("Execute BlindSolveSync routine");
                log.WriteLine("##############################");
                cam = new CCDCamera();
                mnt = new Mount();
                plate = new PlateSolver();

                // If reading the mount fails, the exception is logged and rethrown, so the run
                // ends instead of aiming at RA 0h, Dec 0.
                GetStartCoordinatesFromMount(ref mnt, ref start_ra, ref start_dec);

                log.WriteLine("Mount " + Sexagesimal(start_ra, start_dec));
                if (transformJ2000)
                {
                    // Transformation for Hipparcos catalog NOW J2000
                    // transform mount coordinate to target coordinate
                    Transform apparentcoord = new Transform();
                    // Treats the mount's reading as apparent coordinates and converts it to J2000,
                    // so that the later comparisons and slews use catalog coordinates.
                    apparentcoord.SetApparent(start_ra, start_dec);
                    start_ra = apparentcoord.RAJ2000;
                    start_dec = apparentcoord.DecJ2000;
                    log.WriteLine("J2000 " + Sexagesimal(start_ra, start_dec));
                }
                // Loop numbers start at 1 because every "from" threshold and the spiral step count
                // are compared with this 1-based value.
                for (int loopnr = 1; loopnr <= tries; loopnr++)
                {
                    log.WriteLine("===========ITERATION: " + loopnr + "===========");
                    // The mount's intended target is compared with the last solved position; the
                    // distance is in degrees, and CloseEnough multiplies it by 3600.
                    bool finished = CloseEnough(start_ra, start_dec, MaxDeviationRa, MaxDeviationDec, tolerance);
                    if (!finished)
                    {
                        if (loopnr == 1)
                        {
                            // Extra delay before the first exposure only.
                            Thread.Sleep(2000);
                        }
                        //take the picture
                        cam.TakeImage();

                        // see if local pinpoint has a match
                        Tuple<bool, double, double> pinpointresult = plate.LocalPinpoint(image, start_ra, start_dec, loopnr);
                        // Every solver returns (matched, RA, Dec), and every success follows the
                        // same steps: sync to the solved position, store it for the next
                        // CloseEnough check, then slew back to the target.
                        if (pinpointresult.Item1.Equals(true))
                        {
                            // blindsolve matched with a position, so sync mount and slew
                            mnt.SyncMount(pinpointresult.Item2, pinpointresult.Item3);
                            // The solved position replaces the deviation reference, so the next
                            // iteration measures the real error instead of the initial sentinel.
                            MaxDeviationRa = pinpointresult.Item2;
                            MaxDeviationDec = pinpointresult.Item3;
                            mnt.SlewTo(start_ra, start_dec);
                        }
                        else
                        {
                            // see if local allsky blindsolve has a match
                            Tuple<bool, double, double> allskyresult = plate.LocalAstrometryNet(image, loopnr);
                            if (allskyresult.Item1.Equals(true))
                            {
                                // blindsolve matched with a position, so sync mount and slew
                                mnt.SyncMount(allskyresult.Item2, allskyresult.Item3);
                                MaxDeviationRa = allskyresult.Item2;
                                MaxDeviationDec = allskyresult.Item3;
                                mnt.SlewTo(start_ra, start_dec);
                            }
                            else
                            {
                                // Spiral search starts only when the local solvers fail; the
                                // solvers after it are nested under its failure branch, so
                                // disabling spiral search also disables them.
                                if (spiralsearch && loopnr >= spiralsearchfrom)
                                {
                                    // allsky did not return a match, so start a spiral search
                                    // width & height = camera FOV, so we make next picture next to this one
                                    // but we don't have to recalc start_ra & start_dec in this routine

                                    // get FOV 
                                    double width = cam.cam.NumX * plate.pixelsize / 3600;
                                    // Field of view in degrees: pixel count times pixelsize
                                    // (arcsec per pixel) divided by 3600; for example, 1000 px at
                                    // 2 arcsec/px gives 0.556 degrees.
                                    double height = cam.cam.NumY * plate.pixelsize / 3600;

                                    // start spiral search
                                    int spiral_q = loopnr - spiralsearchfrom + 1;
                                    Tuple<bool, double, double> spiralresult = plate.SpiralSearch(width, height, spiral_q, image, start_ra, start_dec);
                                    if (spiralresult.Item1.Equals(true))
                                    {
                                        // blindsolve matched with a position, so sync mount and slew
                                        mnt.SyncMount(spiralresult.Item2, spiralresult.Item3);
                                        MaxDeviationRa = spiralresult.Item2;
                                        MaxDeviationDec = spiralresult.Item3;
                                        mnt.SlewTo(start_ra, start_dec);
                                    }
                                    else
                                    {
                                        // see if local allsky blindsolve has a match
                                        if (localallskyastrometrynetsolve && loopnr >= localallskyastrometrynetsolvefrom)
                                        {
                                            Tuple<bool, double, double> blindsolveresult = plate.LocalBlindSolve(image, loopnr);
                                            if (blindsolveresult.Item1.Equals(true))
                                            {
                                                // blindsolve matched with a position, so sync mount and slew
                                                mnt.SyncMount(blindsolveresult.Item2, blindsolveresult.Item3);
                                                MaxDeviationRa = blindsolveresult.Item2;
                                                MaxDeviationDec = blindsolveresult.Item3;
                                                mnt.SlewTo(start_ra, start_dec);
                                            }
                                            else
                                            {
                                                // try Nova.Astrometry.NET solve
                                                if (novaremotesolve && loopnr >= novaremotesolvefrom)
                                                {
                                                    Tuple<bool, double, double> remoteblindsolveresult = plate.RemoteBlindSolve(image, loopnr);
                                                    if (remoteblindsolveresult.Item1.Equals(true))
                                                    {
                                                        // blindsolve matched with a position, so sync mount and slew
                                                        mnt.SyncMount(remoteblindsolveresult.Item2, remoteblindsolveresult.Item3);
                                                        MaxDeviationRa = remoteblindsolveresult.Item2;
                                                        MaxDeviationDec = remoteblindsolveresult.Item3;
                                                        mnt.SlewTo(start_ra, start_dec);
                                                    }
                                                    else
                                                    {
                                                        // try other spot to get away from '(maybe) too many cirrus clouds here'
                                                        if (findnoclouds && loopnr >= findnocloudsfrom)
                                                        {
                                                            log.WriteLine("Slewing to other location (in order to find clear sky)...");
                                                            log.WriteLine("*********************************************************");
                                                            // The result tuple holds (success, az, alt, RA
                                                            // J2000, Dec J2000); only the RA/Dec pair is used
                                                            // for the slew.
                                                            Tuple<bool, double, double, double, double> noclouds = FindNoCloudsRoutine(loopnr, start_ra, start_dec);
                                                            if (noclouds.Item1)
                                                            {
                                                                log.WriteLine("New coordinates (Az/Alt): " + noclouds.Item2 + "," + noclouds.Item3);
                                                                log.WriteLine("New coordinates (RA/DEC): " + noclouds.Item4 + "," + noclouds.Item5);
                                                                log.WriteLine("Now slew to new coordinates");
                                                                // now slew to new coordinates
                                                                mnt.SlewTo(noclouds.Item4, noclouds.Item5);
                                                                log.WriteLine("Start new iteration on new position");
                                                            }
                                                            else
                                                            {
                                                                log.WriteLine("ERROR: No new location found");
                                                            }

                                                            // On the final iteration, a new image is taken and one
                                                            // more local all-sky solve is tried from wherever the
                                                            // mount now points.
                                                            if (loopnr == tries)
                                                            {
                                                                // do a final check with allsky blindsolve, just for the run...
                                                                log.WriteLine("This is last possible iteration, so we try to find position with Local Allsky Blindsolve");
                                                                cam.TakeImage();
                                                                Tuple<bool, double, double> finalallskyresult = plate.LocalAstrometryNet(image, loopnr);
                                                                if (finalallskyresult.Item1.Equals(true))
                                                                {
                                                                    // blindsolve matched with a position, so sync mount and slew
                                                                    mnt.SyncMount(finalallskyresult.Item2, finalallskyresult.Item3);
                                                                    MaxDeviationRa = finalallskyresult.Item2;
                                                                    MaxDeviationDec = finalallskyresult.Item3;
                                                                    mnt.SlewTo(start_ra, start_dec);
                                                                }
                                                                else
                                                                {
                                                                    // if still no luck, slew back to original position for a second 'hope for the best'
                                                                    mnt.SlewTo(start_ra, start_dec);
                                                                    log.WriteLine("This was last possible iteration, so reslew to original target position and hope for the best...");
                                                                    log.WriteLine("Exiting...");
                                                                    Thread.Sleep(5000);
                                                                }

                                                            }
                                                            else
                                                            {
                                                                log.WriteLine("Now try find position here with next iteration...");
                                                            }
                                                        }

                                                    }

                                                }
                                            }

                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(2000);
                        log.WriteLine("Ending sleep - exiting program");
                        break;
                    }
                    // slew back to starting position, to make next series of pictures
                    if (loopnr == tries)
                    {
                        log.WriteLine("Slewing back to begin position...");
                        mnt.SlewTo(start_ra, start_dec);
                        // sleep a moment to make sure mount is ready for the new series of pictures
                        Thread.Sleep(2000);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: BlindSolveSync failed: ");
                Console.WriteLine("ERROR: message: " + ex.Message);
                Console.WriteLine("ERROR: stacktrace: " + ex.StackTrace);
                Thread.Sleep(5000);
            }
        }

        // Logic

        private static bool CloseEnough(double target_ra, double target_dec, double actual_ra, double actual_dec, double tolerance)
        {
            try
            {
                Logger logger = Logger.GetLogger();

                // raw distance in degrees; RA is in hours, so its difference is multiplied by 15
                double rawdistance = Math.Sqrt(Math.Pow(Math.Abs(target_ra - actual_ra) * 15, 2) + Math.Pow(Math.Abs(target_dec - actual_dec), 2));
                double distance = rawdistance * 3600;

                logger.WriteLine("Error: " + Math.Round(distance, 1) + " arcsec");
                if (distance < tolerance)
                {
                    logger.WriteLine("Pointing accurate enough - tolerance: " + tolerance + "arcsec");
                    return true;
                }
                else
                {
                    logger.WriteLine("Pointing not accurate enough - tolerance: " + tolerance + "arcsec");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: Error in CloseEnough routine.");
                Console.WriteLine("Message: " + ex.Message);
                Console.WriteLine("Stacktrace: " + ex.StackTrace);
                // Any failure counts as not close enough, so the loop keeps trying.
                return false;
            }
        }

        /// <summary>
        /// RA (hours) and Dec (degrees) as "RA:5h30m0s - DEC:-5d24m0s".
        /// </summary>
        private static string Sexagesimal(double ra, double dec)
        {
            // RA in hours becomes a TimeSpan, so its Minutes and Seconds give sexagesimal
            // parts; for example, 5.5 h gives 5h30m0s.
            var rats = TimeSpan.FromHours(ra);
            // Declination's size is pushed through TimeSpan.FromHours only to split degrees
            // into minutes and seconds; its sign is written in front.
            var dects = TimeSpan.FromHours(Math.Abs(dec));
            return "RA:" + Math.Floor(ra) + "h" + rats.Minutes + "m" + rats.Seconds + "s - DEC:" + (dec < 0 ? "-" : "") + Math.Floor(Math.Abs(dec)) + "d" + dects.Minutes + "m" + dects.Seconds + "s";
        }

        /// <summary>
        /// The mount is passed by ref, but the method never reassigns it.
        /// </summary>
        private static void GetStartCoordinatesFromMount(ref Mount mnt, ref double ra, ref double dec)
        {
            try
            {
                Logger logger = Logger.GetLogger();

                logger.WriteLine("Get start coordinates from mount");
                ra = mnt.RA;
                dec = mnt.Dec;
                logger.WriteLine("Target RA = " + ra);
                logger.WriteLine("Target DEC= " + dec);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: Error in GetStartCoordinatesFromMount routine.");
                Console.WriteLine("Message: " + ex.Message);
                Console.WriteLine("Stacktrace: " + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Missing keys make Parse throw; the catch then keeps the values assigned before the
        /// failing key and the defaults for the rest.
        /// </summary>
        private static void ReadSettings(ref int tries, ref double tolerance, ref bool spiralsearch, ref int spiralsearchfrom
            , ref bool localallskyastrometrynetsolve, ref int localallskyastrometrynetsolvefrom, ref bool novaremotesolve
            , ref int novaremotesolvefrom, ref bool findnoclouds, ref int findnocloudsfrom, ref bool transformJ2000)
        {
            try
            {
                var appSettings = System.Configuration.ConfigurationManager.AppSettings;

                // An empty AppSettings keeps every hardcoded default.
                if (appSettings.Count == 0)
                {
                    Console.WriteLine("INFO: AppSettings is empty. Using hardcoded parameters.");
                }
                else
                {
                    Console.WriteLine("Setting parameters from AppSettings...");
                    tries = int.Parse(appSettings["tries"]);
                    tolerance = double.Parse(appSettings["tolerance"], CultureInfo.InvariantCulture);
                    spiralsearch = bool.Parse(appSettings["spiralsearch"]);
                    spiralsearchfrom = int.Parse(appSettings["spiralsearchfrom"]);
                    localallskyastrometrynetsolve = bool.Parse(appSettings["localallskyastrometrynetsolve"]);
                    localallskyastrometrynetsolvefrom = int.Parse(appSettings["localallskyastrometrynetsolvefrom"]);
                    novaremotesolve = bool.Parse(appSettings["novaremotesolve"]);
                    novaremotesolvefrom = int.Parse(appSettings["novaremotesolvefrom"]);
                    findnoclouds = bool.Parse(appSettings["findnoclouds"]);
                    findnocloudsfrom = int.Parse(appSettings["findnocloudsfrom"]);
                    transformJ2000 = bool.Parse(appSettings["transformJ2000"]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: reading in data from Appsettings.  " + ex.ToString());
                Console.WriteLine("Message: " + ex.Message);
                Console.WriteLine("Stacktrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Picks a point in horizontal coordinates near one of six fixed reference points and
        /// returns it as J2000 RA/Dec for a slew away from a possibly clouded area.
        /// </summary>
        private static Tuple<bool, double, double, double, double> FindNoCloudsRoutine(int loopnr, double target_ra, double target_dec)
        {
            try
            {
                // determine postion of target position
                Transform apparentcoord_target = new Transform();
                // The site is fixed at latitude 50, longitude 4, elevation 50 and temperature 20,
                // so the az/alt here describe only that site.
                apparentcoord_target.SiteLatitude = 50;
                apparentcoord_target.SiteLongitude = 4;
                apparentcoord_target.SiteElevation = 50;
                apparentcoord_target.SiteTemperature = 20;
                Util astrotime1 = new Util();
                apparentcoord_target.JulianDateUTC = astrotime1.JulianDate;
                apparentcoord_target.SetJ2000(target_ra, target_dec);
                // AzimuthTopocentric and ElevationTopocentric
                double target_az = apparentcoord_target.AzimuthTopocentric;
                double target_alt = apparentcoord_target.ElevationTopocentric;

                Console.WriteLine("INFO: az: " + target_az + " - alt: " + target_alt);

                // illumination shows to be high at:
                // *az 25 - alt 20 -
                // *az 80 - alt 60
                // *az 120 - alt 50
                // *az 160 - alt 30
                // *az 210 - alt 50
                // *az  250 - alt 20
                // by setting different reference points with their distance from the target position, it can do a "cron job"
                // manner, starting from a defined reference point and doing this for all reference points.

                double[,] refpoints = {   { 25, 20 }, 
                                          { 80, 60 }, 
                                          { 120, 50 },
                                          { 160, 30 }, 
                                          { 210, 50 },                         
                                          { 250, 20 }};
                // Az/alt distance from the target to each reference point; wraparound at 0/360
                // degrees is ignored.
                double[] distances = new double[refpoints.GetLength(0)];

                for (int x = 0; x < refpoints.GetLength(0); x++)
                {
                    double curr_loc_az = refpoints[x, 0];
                    double curr_loc_alt = refpoints[x, 1];
                    distances[x] = Math.Sqrt((curr_loc_az - target_az) * (curr_loc_az - target_az) + (curr_loc_alt - target_alt) * (curr_loc_alt - target_alt));
                    Console.WriteLine("INFO: " + x + " - " + distances[x]);
                }

                // The reference point cycles with the loop number; for example, loop 5 with 6
                // points uses index 5, which is (250, 20).
                double az_ref = refpoints[loopnr % refpoints.GetLength(0), 0];
                double alt_ref = refpoints[loopnr % refpoints.GetLength(0), 1];
                Console.WriteLine("INFO az_ref: " + az_ref + " - alt_ref: " + alt_ref);

                // One Random serves every draw below, since instances created in quick succession
                // can share a time-based seed and produce the same sequence.
                Random rand = new Random();

                // calculate az parameters
                double az_hoogste = Math.Max(target_az, az_ref);
                double az_laagste = Math.Min(target_az, az_ref);
                double az_diff_ref = az_hoogste - az_laagste;
                double currentdistance = distances[loopnr % refpoints.GetLength(0)];
                // Divides by the distance to the reference point; if the target sits exactly on
                // it, this gives NaN (0/0).
                double az_multiplier = az_diff_ref / currentdistance;
                double target_az2 = az_laagste + az_multiplier * az_diff_ref * rand.NextDouble();

                Console.WriteLine("INFO: " + "az_hoogste: " + az_hoogste + " - az_laagste: " + az_laagste + " - ");

                // calculate alt paramters
                double alt_hoogste = Math.Max(alt_ref, target_alt);
                double alt_laagste = Math.Min(alt_ref, target_alt);
                double alt_diff_ref = (alt_hoogste - alt_laagste);
                double target_alt2 = (alt_hoogste - (alt_diff_ref) * rand.NextDouble() * 2);

                Console.WriteLine("INFO " + "alt_hoogste: " + alt_hoogste + " - alt_laagste: " + alt_laagste + " - ");

                // add some randomness around target
                int maxvalue = 10;
                // Adds uniform jitter of -5 to +5 degrees; maxvalue / 2 is integer division, which
                // gives 5.
                target_az2 = target_az2 - maxvalue / 2 + maxvalue * rand.NextDouble();
                target_alt2 = target_alt2 - maxvalue / 2 + maxvalue * rand.NextDouble();

                // check limits, do not want to be too low or high in sky or looking over 360/0 degrees line
                target_az2 = CheckAzLimits(CheckAz(target_az2));
                target_alt2 = CheckAltLimits(CheckAlt(target_alt2));

                // now calculate coordinates of new point
                Transform apparentcoord = new Transform();
                apparentcoord.SiteLatitude = 50;
                apparentcoord.SiteLongitude = 4;
                apparentcoord.SiteElevation = 50;
                apparentcoord.SiteTemperature = 20;
                Util astrotime = new Util();
                apparentcoord.JulianDateUTC = astrotime.JulianDate;
                apparentcoord.SetAzimuthElevation(target_az2, target_alt2);
                double new_target_ra = apparentcoord.RAJ2000;
                double new_target_dec = apparentcoord.DecJ2000;

                return new Tuple<bool, double, double, double, double>(true, target_az2, target_alt2, new_target_ra, new_target_dec);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: Error in FindsNoClouds routine.");
                Console.WriteLine("Message: " + ex.Message);
                Console.WriteLine("Stacktrace: " + ex.StackTrace);
                return new Tuple<bool, double, double, double, double>(false, 0, 0, 0, 0);
            }
        }

        private static double CheckAlt(double Alt)
        {
            if (Alt >= 90)
            {
                return 90;
            }
            else
            if (Alt <= 0)
            {
                return 0;
            }
            else
            {
                return Alt;
            }
        }

        private static double CheckAz(double Az)
        {
            if (Az < 0)
            {
                // For a single wrap only; for example, -30 becomes 330, but -400 stays negative.
                return 360 - Math.Abs(Az);
            }
            else
            if (Az >= 360)
            {
                // Also a single wrap; for example, 370 becomes 10.
                return Az - 360;
            }
            else
            {
                return Az;
            }
        }

        private static double CheckAltLimits(double Alt)
        {
            if (Alt >= 65)
            {
                return 65;
            }
            else
            if (Alt <= 15)
            {
                return 15;
            }
            else
            {
                return Alt;
            }
        }

        private static double CheckAzLimits(double Az)
        {
            if (Az < 10)
            {
                return 10;
            }
            else
            if (Az >= 260)
            {
                return 260;
            }
            else
            {
                return Az;
            }
        }

    }

}
