/*
 * Turns a FITS image into sky coordinates using five solving strategies that share the same
 * settings and return shape. Each method attaches the file to a PinPoint Plate, sets the plate
 * scale to pixelsize times bin and detects image stars. It gives up unless more than minimagestars
 * stars were found. A loopnr argument picks longer time limits, larger search radii or wider
 * catalog expansion on later attempts. Results come back as a tuple of success, RA and Dec, with
 * 0, 0 on failure. SpiralSearch calls SimplePinpoint over a square grid of guesses around a
 * target, and CheckRA and CheckDEC keep those guesses in range.
 */
using ASCOM.Astrometry;
using PinPoint;
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace BlindSolveSync
{
    class PlateSolver
    {
        /// <summary>
        /// Created per call by LocalAstrometryNet and reset to null by it and by LocalBlindSolve;
        /// no other method reads it.
        /// </summary>
        private AnsvrCygwin ansvr;
        /// <summary>
        /// Public and overwritten by ReadSettings. Multiplied by bin to give the
        /// arcseconds-per-pixel value set on every plate; with the defaults, 1.54 × 3.0 = 4.62.
        /// </summary>
        public double pixelsize = 1.54;
        private readonly Logger _logger;
        private double bin = 3.0;
        /// <summary>
        /// Relative tolerance on the plate scale, used only by LocalAstrometryNet. Half of it is
        /// applied on each side of the scale, so 0.15 gives ±7.5 %.
        /// </summary>
        private double arcsecpixelerror = 0.15;
        /// <summary>
        /// GSC folder used by RemoteBlindSolve and LocalPinpoint; the UCAC4 folder below is used by
        /// SimplePinpoint. ReadSettings changes neither.
        /// </summary>
        private string catalogpath = "D:\\GSC11";
        private string catalogpathucac4 = "D:\\UCAC4";
        /// <summary>
        /// A solve is attempted only when strictly more stars than this are detected, so the
        /// default of 5 needs at least 6.
        /// </summary>
        private int minimagestars = 5;

        public PlateSolver()
        {
            // Settings are read before the logger is fetched. ReadSettings reports its own
            // problems on the console, not through the logger.
            ReadSettings();
            _logger = Logger.GetLogger();
        }

        ~PlateSolver()
        {
        }

        /// <summary>
        /// Runs a PinPoint all-sky solve with AllSkyUseImage true and the GSC catalog path. loopnr
        /// sets the time limit: 1→60, 2→120, 3→180, 4→240, 5→300, 6→500 and 7→600 s, anything else
        /// 480 s. The plate is written back into the FITS file after the solve, whether it
        /// succeeded or not.
        /// </summary>
        public Tuple<bool, double, double> RemoteBlindSolve(string pathfilename, int loopnr)
        {
            _logger.WriteLine("Trying the Remote All-Sky NovaAstrometry Platesolver.");
            _logger.WriteLine("-----------------------------------------------------");

            var plate =
                new Plate();

            try
            {
                plate.AttachFITS(pathfilename);
                plate.ArcsecPerPixelHoriz = pixelsize * bin;
                plate.ArcsecPerPixelVert = pixelsize * bin;
                //Catalogpath to local GSC11
                plate.CatalogPath = @catalogpath;
                plate.AllSkyUseImage = true;
                plate.FindImageStars();
                // Overwritten by every branch of the switch below, so this value never reaches the
                // solve.
                plate.MaxSolveTime = 180;

                switch (loopnr)
                {
                    case 1:
                        plate.MaxSolveTime = 60;
                        break;

                    case 2:
                        plate.MaxSolveTime = 120;
                        break;

                    case 3:
                        plate.MaxSolveTime = 180;
                        break;

                    case 4:
                        plate.MaxSolveTime = 240;
                        break;

                    case 5:
                        plate.MaxSolveTime = 300;
                        break;

                    case 6:
                        plate.MaxSolveTime = 500;
                        break;

                    case 7:
                        plate.MaxSolveTime = 600;
                        break;

                    default:
                        plate.MaxSolveTime = 480;
                        break;
                }

                _logger.WriteLine("Sending the whole image to NovaAstrometry...  \t\t(this can take a while)");
                plate.AllSkyUseImage = true;

                if (plate.ImageStars.Count > minimagestars) //there need to be more than minimagestars stars detected
                {
                    plate.SolveAllSky();
                    plate.UpdateFITS();

                    if (plate.Solved)
                    {
                        var ra = plate.RightAscension;
                        var dec = plate.Declination;

                        //Remote All-Sky Blindsolve SOLVED !!!
                        _logger.WriteLine("Remote All-Sky NovaAstrometry succeeded.  :-)");
                        _logger.WriteLine("Actual RA = " + ra);
                        _logger.WriteLine("Actual DEC= " + dec);
                        return new Tuple<bool, double, double>(true, ra, dec);
                    }
                    else
                    {
                        //Remote All-Sky Blindsolve failed
                        _logger.WriteLine("Remote All-Sky NovaAstrometry failed.  :-(");
                        return new Tuple<bool, double, double>(false, 0.0, 0.0);
                    }
                }
                else
                {
                    _logger.WriteLine("Less than " + minimagestars + " stars detected.  Stopping.");
                    return new Tuple<bool, double, double>(false, 0.0, 0.0);
                }
            }

            catch (IOException e)
            {
                _logger.WriteLine("DEBUG: ioexception: " + e.Message);
                return new Tuple<bool, double, double>(false, 0.0, 0.0);
            }

            catch (COMException e)
            {
                _logger.WriteLine("DEBUG: comexception: " + e);
                return new Tuple<bool, double, double>(false, 0.0, 0.0);
            }
            finally
            {
                // Runs after any return or exception. Exception types other than the two caught
                // still propagate, but only after the file is detached.
                plate.DetachFITS();
                plate = null;
            }
        }

        /// <summary>
        /// Reads the target position from the attached plate and counts image stars. It then
        /// detaches the file and hands its path to an external ANSVR solver, with a scale window
        /// and a search region around that target. loopnr picks radius and timeout: 1→5/30 s,
        /// 2→5/60, 3→10/90, 4→10/120, 5→15/120, 6→20/180, 7→30/240, anything else 10/480.
        /// </summary>
        public Tuple<bool, double, double> LocalAstrometryNet(string pathfilename, int loopnr)
        {
            _logger.WriteLine("Trying the Local Ansvr astrometry.net.");
            _logger.WriteLine("--------------------------------------");

            var plate =
                new Plate();
            try
            {
                plate.AttachFITS(pathfilename);

                // Captured while the file is still attached; they are the only position hint
                // passed to ansvr.
                var targetra = plate.TargetRightAscension;
                var targetdec = plate.TargetDeclination;
                plate.ArcsecPerPixelHoriz = pixelsize * bin;
                plate.ArcsecPerPixelVert = pixelsize * bin;

                plate.FindImageStars();


                //-------------------------------
                //Detach COM-object plate:
                plate.DetachFITS();
                //-------------------------------


                //Get region radius for solver:
                ansvr = new AnsvrCygwin();

                // Both initial values are replaced in every switch branch below.
                var timeout = 10;
                var regionradius = 15;

                switch (loopnr)
                {
                    case 1:
                        regionradius = 5;
                        timeout = 30;
                        break;

                    case 2:
                        regionradius = 5;
                        timeout = 60;
                        break;

                    case 3:
                        regionradius = 10;
                        timeout = 90;
                        break;

                    case 4:
                        regionradius = 10;
                        timeout = 120;
                        break;

                    case 5:
                        regionradius = 15;
                        timeout = 120;
                        break;

                    case 6:
                        regionradius = 20;
                        timeout = 180;
                        break;

                    case 7:
                        regionradius = 30;
                        timeout = 240;
                        break;

                    default:
                        regionradius = 10;
                        timeout = 480;
                        break;
                }

                _logger.WriteLine("Trying ANSVR with Radius=" + regionradius + " and Timeout=" + timeout + "s");


                // Scale window around pixelsize × bin. With 1.54, 3.0 and 0.15, the scale 4.62 is
                // widened by 4.62 × 0.075 = 0.3465 on each side, giving 4.2735 to 4.9665.
                var scalelow = bin * pixelsize - (bin * pixelsize * (arcsecpixelerror / 2.0));
                var scalehigh = bin * pixelsize + (bin * pixelsize * (arcsecpixelerror / 2.0));

                if (plate.ImageStars.Count > minimagestars) //there need to be more than minimagestars stars detected
                {
                    // Clearing the reference tells the finally block not to call DetachFITS again.
                    plate = null;
                    ansvr.Solve(pathfilename, targetra, targetdec, scalelow, scalehigh, regionradius, timeout);

                    if (ansvr.solved)
                    {
                        ansvr.ExtractWCS();

                        double ra = ansvr.ra_result;
                        double dec = ansvr.dec_result;

                        //Local All-Sky Blindsolve SOLVED !!!
                        _logger.WriteLine("Local All-Sky astrometry.net succeeded.  :-)");
                        _logger.WriteLine("Actual RA = " + ra);
                        _logger.WriteLine("Actual DEC= " + dec);
                        ansvr = null;
                        return new Tuple<bool, double, double>(true, ra, dec);
                    }
                    else
                    {
                        //Local All-Sky Blindsolve failed
                        _logger.WriteLine("Local All-Sky astrometry.net failed.  :-(");
                        ansvr = null;
                        return new Tuple<bool, double, double>(false, 0.0, 0.0);
                    }
                }
                else
                {
                    plate = null;
                    _logger.WriteLine("Less than " + minimagestars + " stars detected.  Stopping.");
                    return new Tuple<bool, double, double>(false, 0.0, 0.0);
                }
            }

            catch (IOException e)
            {
                _logger.WriteLine("DEBUG: ioexception: " + e.Message);
                _logger.WriteLine("DEBUG: stacktrace: " + e.StackTrace);
                return new Tuple<bool, double, double>(false, 0.0, 0.0);
            }
            catch (COMException e)
            {
                _logger.WriteLine("DEBUG: comexception: " + e.Message);
                _logger.WriteLine("DEBUG: stacktrace: " + e.StackTrace);
                return new Tuple<bool, double, double>(false, 0.0, 0.0);
            }
            finally
            {
                // plate is null once the code above is done with it; an exception before that may
                // leave the file attached.
                if (plate != null)
                {
                    plate.DetachFITS();
                }
                ansvr = null;
            }
        }

        public Tuple<bool, double, double> LocalBlindSolve(string pathfilename, int loopnr)
        {
            _logger.WriteLine("Trying the Local All-Sky astrometry.net.");
            _logger.WriteLine("----------------------------------------");

            var plate =
                new Plate();
            try
            {
                plate.AttachFITS(pathfilename);
                plate.ArcsecPerPixelHoriz = pixelsize * bin;
                plate.ArcsecPerPixelVert = pixelsize * bin;
                plate.AllSkyDomain = "127.0.0.1:8080";


                // Runs before SolveAllSky, so the Solved status logged next is read before this
                // call has solved anything.
                plate.UpdateFITS();
                _logger.WriteLine("status solved: " + plate.Solved);


                switch (loopnr)
                {
                    case 1:
                        plate.MaxSolveTime = 30;
                        break;
                    case 2:
                        plate.MaxSolveTime = 60;
                        break;
                    case 3:
                        plate.MaxSolveTime = 120;
                        break;
                    case 4:
                        plate.MaxSolveTime = 240;
                        break;
                    case 5:
                        plate.MaxSolveTime = 480;
                        break;
                    case 6:
                        plate.MaxSolveTime = 600;
                        break;
                    default:
                        plate.MaxSolveTime = 600;
                        break;
                }


                plate.FindImageStars();
                _logger.WriteLine("Number of ImageStars: " + plate.ImageStars.Count);

                _logger.WriteLine("Max solvetime: " + plate.MaxSolveTime + "s");

                plate.AllSkyUseImage = false;

                if (plate.ImageStars.Count > minimagestars) //there need to be more than minimagestars stars detected
                {
                    _logger.WriteLine("Blindsolving... \t\t(this can take a while)");
                    plate.SolveAllSky();
                    plate.UpdateFITS();
                    // The file is detached right after the solve; Solved, RightAscension and
                    // Declination are then read from the plate object.
                    plate.DetachFITS();

                    if (plate.Solved)
                    {
                        var ra = plate.RightAscension;
                        var dec = plate.Declination;

                        //Local All-Sky Blindsolve SOLVED !!!
                        _logger.WriteLine("Local All-Sky Blindsolve succeeded.  :-)");
                        _logger.WriteLine("Actual RA = " + ra);
                        _logger.WriteLine("Actual DEC= " + dec);
                        return new Tuple<bool, double, double>(true, ra, dec);
                    }
                    else
                    {
                        //Local All-Sky Blindsolve failed
                        _logger.WriteLine("Local All-Sky Blindsolve failed.  :-(");
                        return new Tuple<bool, double, double>(false, 0.0, 0.0);
                    }
                }
                else
                {
                    plate.DetachFITS();
                    _logger.WriteLine("Less than " + minimagestars + " stars detected.  Stopping.");
                    return new Tuple<bool, double, double>(false, 0.0, 0.0);
                }
            }
            catch (IOException e)
            {
                _logger.WriteLine("DEBUG: ioexception: " + e.Message);
                _logger.WriteLine("DEBUG: stacktrace: " + e.StackTrace);
                return new Tuple<bool, double, double>(false, 0.0, 0.0);
            }
            catch (COMException e)
            {
                _logger.WriteLine("DEBUG: comexception: " + e.Message);
                _logger.WriteLine("DEBUG: stacktrace: " + e.StackTrace);
                return new Tuple<bool, double, double>(false, 0.0, 0.0);
            }
            finally
            {
                plate.DetachFITS();
                plate = null;
                // Clears the shared ansvr field even though this method never assigns it.
                ansvr = null;
            }
        }

        /// <summary>
        /// Solves near a known position with PinPoint's GSC catalog. The caller's targetra and
        /// targetdec are set on the plate as the starting estimate and written into the file before
        /// stars are searched. For loopnr 1 to 6, the time limit is 10 × loopnr seconds and the
        /// catalog expansion is 0.2 + 0.1 × loopnr; loopnr 3, for example, gives 30 s and 0.5.
        /// Anything else gives 90 s and 0.8.
        /// </summary>
        public Tuple<bool, double, double> LocalPinpoint(string pathfilename, double targetra, double targetdec, int loopnr)
        {
            _logger.WriteLine("Trying the Local Pinpoint solver.");
            _logger.WriteLine("---------------------------------");

            var plate =
                new Plate();
            try
            {
                plate.AttachFITS(pathfilename);
                plate.ArcsecPerPixelHoriz = pixelsize * bin;
                plate.ArcsecPerPixelVert = pixelsize * bin;
                plate.Catalog = CatalogType.ppGSC_ACT;
                plate.CatalogPath = @catalogpath;
                // Overwritten by the switch below.
                plate.MaxSolveTime = 30;
                plate.AllSkyUseImage = false;
                plate.RightAscension = targetra;
                plate.Declination = targetdec;
                // Writes the caller's estimate into the FITS file before the log lines below read
                // the plate back.
                plate.UpdateFITS();
                
                
                _logger.WriteLine("WCSValid: " + plate.WCSValid);
                _logger.WriteLine("RA estimated (EQMOD): " + plate.RightAscension);
                _logger.WriteLine("Dec estimated (EQMOD): " + plate.Declination);
                _logger.WriteLine("Pixhor: " + plate.ArcsecPerPixelHoriz);
                _logger.WriteLine("Pixver: " + plate.ArcsecPerPixelVert);
                _logger.WriteLine("Roll: " + plate.RollAngle);
                _logger.WriteLine("Eq: " + plate.Equinox);
                
                plate.FindImageStars();
                plate.FindCatalogStars();
                _logger.WriteLine("Number of ImageStars: " + plate.ImageStars.Count);
                _logger.WriteLine("Number of CatalogStars: " + plate.CatalogStars.Count);

                switch (loopnr)
                {
                    case 1:
                        plate.MaxSolveTime = 10;
                        plate.CatalogExpansion = 0.3;
                        break;
                    case 2:
                        plate.MaxSolveTime = 20;
                        plate.CatalogExpansion = 0.4;
                        break;
                    case 3:
                        plate.MaxSolveTime = 30;
                        plate.CatalogExpansion = 0.5;
                        break;
                    case 4:
                        plate.MaxSolveTime = 40;
                        plate.CatalogExpansion = 0.6;
                        break;
                    case 5:
                        plate.MaxSolveTime = 50;
                        plate.CatalogExpansion = 0.7;
                        break;
                    case 6:
                        plate.MaxSolveTime = 60;
                        plate.CatalogExpansion = 0.8;
                        break;
                    default:
                        plate.MaxSolveTime = 90;
                        plate.CatalogExpansion = 0.8;
                        break;
                }

                _logger.WriteLine("Max solvetime: " + plate.MaxSolveTime + "s");
                _logger.WriteLine("Catalogexpansion: " + plate.CatalogExpansion);

                if (plate.ImageStars.Count > minimagestars) //there need to be more than minimagestars stars detected
                {
                    plate.Solve();
                    plate.UpdateFITS();

                    if (plate.Solved)
                    {
                        var ra = plate.RightAscension;
                        var dec = plate.Declination;

                        //Local Pinpoint SOLVED !!!
                        _logger.WriteLine("Local Pinpoint succeeded.  :-)");
                        _logger.WriteLine("Actual RA = " + ra);
                        _logger.WriteLine("Actual DEC= " + dec);
                        return new Tuple<bool, double, double>(true, ra, dec);
                    }
                    else
                    {
                        //Local Pinpoint failed
                        _logger.WriteLine("Local Pinpoint failed.  :-(");
                        return new Tuple<bool, double, double>(false, 0.0, 0.0);
                    }
                }
                else
                {
                    _logger.WriteLine("Less than " + minimagestars + " stars detected.  Stopping.");
                    return new Tuple<bool, double, double>(false, 0.0, 0.0);
                }
            }
            catch (IOException e)
            {
                _logger.WriteLine("DEBUG: ioexception. " +e.Message);
                return new Tuple<bool, double, double>(false, 0.0, 0.0);
            }
            catch (COMException e)
            {
                // A COMException whose text contains "No matching stars found" is logged as an
                // ordinary failure; any other is logged in full. Both return (false, 0, 0).
                if (e.ToString().Contains("No matching stars found"))
                {
                    _logger.WriteLine("Solve failed");
                }
                else
                {
                    _logger.WriteLine("DEBUG: comexception: " + e);
                }
                return new Tuple<bool, double, double>(false, 0.0, 0.0);
            }
            finally
            {
                plate.DetachFITS();
                plate = null;
            }
        }

        /// <summary>
        /// Works like LocalPinpoint but uses the UCAC4 catalog, writes nothing back to the file,
        /// and adds a fourth tuple item that SpiralSearch uses to decide whether to continue. Item4
        /// is true when a solve was attempted (solved, unsolved or a COMException). It is false
        /// when too few stars were found or an IOException occurred. loopnr gives 20 s for 1–4 and
        /// 30 s otherwise, with catalog expansion 0.2 + 0.1 × loopnr, up to 0.8.
        /// </summary>
        public Tuple<bool, double, double, bool> SimplePinpoint(string pathfilename, double targetra,
            double targetdec, int loopnr, string info)

        {
            var plate =
                new Plate();
            try
            {
                plate.AttachFITS(pathfilename);
                plate.ArcsecPerPixelHoriz = pixelsize * bin;
                plate.ArcsecPerPixelVert = pixelsize * bin;
                plate.Catalog = CatalogType.ppUCAC4;
                plate.CatalogPath = @catalogpathucac4;
                plate.AllSkyUseImage = false;
                plate.RightAscension = targetra;
                plate.Declination = targetdec;


                plate.FindImageStars();
                plate.FindCatalogStars();

                switch (loopnr)
                {
                    case 1:
                        plate.MaxSolveTime = 20;
                        plate.CatalogExpansion = 0.3;
                        break;
                    case 2:
                        plate.MaxSolveTime = 20;
                        plate.CatalogExpansion = 0.4;
                        break;
                    case 3:
                        plate.MaxSolveTime = 20;
                        plate.CatalogExpansion = 0.5;
                        break;
                    case 4:
                        plate.MaxSolveTime = 20;
                        plate.CatalogExpansion = 0.6;
                        break;
                    case 5:
                        plate.MaxSolveTime = 30;
                        plate.CatalogExpansion = 0.7;
                        break;
                    case 6:
                        plate.MaxSolveTime = 30;
                        plate.CatalogExpansion = 0.8;
                        break;
                    default:
                        plate.MaxSolveTime = 30;
                        plate.CatalogExpansion = 0.8;
                        break;
                }

                if (plate.ImageStars.Count > minimagestars) //there need to be more than minimagestars stars detected
                {
                    // info is a prefix supplied by the caller; SpiralSearch passes the attempt
                    // number and direction, e.g. "3 Y+: ".
                    _logger.WriteLine(info + "Coordinates: RA(plate):" + plate.RightAscension + ";Dec(plate):" +
                                      plate.Declination);
                    _logger.Write("Solving...");
                    plate.Solve();

                    if (plate.Solved)
                    {
                        var ra = plate.RightAscension;
                        var dec = plate.Declination;
                        //Local Pinpoint SOLVED !!!
                        _logger.Write("\tSOLVED !!\n");
                        _logger.WriteLine("Local Pinpoint succeeded.  :-)");
                        _logger.WriteLine("Actual RA = " + ra);
                        _logger.WriteLine("Actual DEC= " + dec);
                        return new Tuple<bool, double, double, bool>(true, ra, dec, true);
                    }
                    else
                    {
                        _logger.Write("\tNOT SOLVED !!\n");
                        //Local Pinpoint failed
                        return new Tuple<bool, double, double, bool>(false, 0.0, 0.0, true);
                    }
                }
                else
                {
                    _logger.WriteLine("Less than " + minimagestars + " detected.  Stopping.");
                    return new Tuple<bool, double, double, bool>(false, 0.0, 0.0, false);
                }
            }
            catch (IOException e)
            {
                _logger.WriteLine("DEBUG: ioexception. " + e.Message);
                return new Tuple<bool, double, double, bool>(false, 0.0, 0.0, false);
            }
            catch (COMException e)
            {
                if (e.ToString().Contains("No matching stars found"))
                {
                    _logger.Write("\tFAILED  :-(\n");
                }
                else
                {
                    _logger.WriteLine("DEBUG: comexception: " + e);
                }
                // Item4 stays true here, so a failed match does not stop SpiralSearch; only the
                // paths above that return false do.
                return new Tuple<bool, double, double, bool>(false, 0.0, 0.0, true);
            }
            finally
            {
                plate.DetachFITS();
                plate = null;
            }
        }

        /// <summary>
        /// Reads pixelsize, bin, minimagestars and arcsecpixelerror from the keys pixelsize,
        /// binning, minimagestars and arcsecpixelerror. Doubles are parsed with the invariant
        /// culture, so "1.54" parses whatever the system locale; minimagestars uses the current
        /// culture. Values are assigned in order. If one key is missing or malformed, the values
        /// before it keep their new settings, the rest keep their defaults, and the error is only
        /// printed to the console.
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
                    pixelsize = double.Parse(appSettings["pixelsize"], CultureInfo.InvariantCulture);
                    bin = double.Parse(appSettings["binning"], CultureInfo.InvariantCulture);
                    minimagestars = int.Parse(appSettings["minimagestars"]);
                    arcsecpixelerror = double.Parse(appSettings["arcsecpixelerror"], CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR reading Appsettings: " + e.ToString());
            }
        }

        /// <summary>
        /// First solves at the target, then spirals outward in rings until a solve succeeds, the
        /// ring number passes step, or an image turns out to be unsolvable. Xdegrees is turned
        /// into hours before it is added to RA, which CheckRA keeps within 0–24. Ydegrees is
        /// added to Dec.
        /// </summary>
        public Tuple<bool, double, double> SpiralSearch(double Xdegrees, double Ydegrees,
            int step, string pathfilename, double targetra, double targetdec)
        {
            _logger.WriteLine("Trying the Spiral Pinpoint solver.");
            _logger.WriteLine("----------------------------------");
            //We don't want the whole fieldofview but just a little bit, because the searchcones are circular and not square
            //Slewdistance is to narrow too:

            var returnra = 0.0;
            var returndec = 0.0;
            // ra and dec hold the current guess and move one step at a time. returnra and
            // returndec change only when a solve succeeds, so they hold the plate solution, not
            // the guess.
            var ra = CheckRA(targetra);
            var dec = CheckDEC(targetdec);
            var solved = false;
            var loops = 0;
            // Serves as both the current ring number and the loopnr handed to SimplePinpoint, so
            // later rings get longer time limits and wider catalog expansion.
            var radius = 1;
            // Cleared when SimplePinpoint reports too few stars or an IOException. Every attempt
            // uses the same image, so one such result ends the whole search.
            var solvabletest = true;

            _logger.WriteLine("Radius: " + step);

            // Tries the unshifted target once before any ring; with the initial values this branch
            // always runs.
            if (true == solvabletest & false == solved)
            {
                loops += 1;

                var tcenter = SimplePinpoint(pathfilename, ra, dec, radius,
                    loops + " Ct: ");

                solvabletest = tcenter.Item4;
                if (tcenter.Item1.Equals(true))
                {
                    solved = true;
                    returnra = tcenter.Item2;
                    returndec = tcenter.Item3;
                }
            }

            // Each pass walks ring r as left 2r−1, up 2r−1, right 2r and down 2r steps, giving
            // 8r−2 guesses. From the centre (0,0) in step units, ring 1 visits (−1,0), (−1,1),
            // (0,1), (1,1), (1,0), (1,−1) and ends at (1,−1), where ring 2 starts. Because this is
            // a do-while, ring 1 runs even when step is below 1.
            do
            {
                if (true == solvabletest & false == solved)
                {
                    // Dividing by 15 turns degrees into hours of RA; Xdegrees 1.5, for example,
                    // moves RA by 0.1 h. The guess moves on every iteration, but SimplePinpoint is
                    // only called while the search is still live.
                    for (var i = 0; i < (2*radius) - 1; i++) // : 1 3 5 7 9 11 .. tot aan volgende marge
                    {
                        //Stepsize left
                        ra = CheckRA(ra - Xdegrees / 15);
                        if (true == solvabletest & false == solved)
                        {
                            loops += 1;


                            var t1 = SimplePinpoint(pathfilename, ra, dec,
                                radius, loops + " X-: ");


                            solvabletest = t1.Item4;
                            if (t1.Item1.Equals(true))
                            {
                                solved = true;
                                returnra = t1.Item2;
                                returndec = t1.Item3;
                            }
                        }
                    }
                    // CheckDEC clamps instead of wrapping. Near a pole, several up steps can land
                    // on the same Dec of 90; for example, 89.5 + 1 gives 90.
                    for (var i = 0; i < (2*radius) - 1; i++) // : 1 3 5 7 9 11 .. tot aan volgende marge
                    {
                        //Stepsize up
                        dec = CheckDEC(dec + Ydegrees);
                        if (true == solvabletest & false == solved)
                        {
                            loops += 1;

                            var t2 = SimplePinpoint(pathfilename, ra, dec,
                                radius, loops + " Y+: ");


                            solvabletest = t2.Item4;
                            if (t2.Item1.Equals(true))
                            {
                                solved = true;
                                returnra = t2.Item2;
                                returndec = t2.Item3;
                            }
                        }
                    }
                    for (var i = 0; i < 2*radius; i++) // : 2 4 6 8 .. tot aan volgende marge
                    {
                        //stepsize right
                        ra = CheckRA(ra + Xdegrees / 15);
                        if (true == solvabletest & false == solved)
                        {
                            loops += 1;

                            var t3 = SimplePinpoint(pathfilename, ra, dec,
                                radius, loops + " X+: ");

                            solvabletest = t3.Item4;
                            if (t3.Item1.Equals(true))
                            {
                                solved = true;
                                returnra = t3.Item2;
                                returndec = t3.Item3;
                            }
                        }
                    }
                    for (var i = 0; i < 2*radius; i++) // : 2 4 6 8 .. tot aan volgende marge
                    {
                        //stepsize down
                        dec = CheckDEC(dec - Ydegrees);

                        if (true == solvabletest & false == solved)
                        {
                            loops += 1;


                            var t4 = SimplePinpoint(pathfilename, ra, dec,
                                radius, loops + " Y-: ");


                            solvabletest = t4.Item4;
                            if (t4.Item1.Equals(true))
                            {
                                solved = true;
                                returnra = t4.Item2;
                                returndec = t4.Item3;
                            }
                        }
                    }
                }


                // Each ring leaves the row below it short by 2r cells. On the last ring, these 2r
                // left steps fill that gap, so the guesses cover a full (2·step+1)² grid; step 2,
                // for example, gives 1 + 6 + 14 + 4 = 25 guesses.
                if (radius == step) //start location for extra through X by one
                    for (var i = 1; i <= 2*radius; i++) // :1 3 5 7 9 11 .. tot aan volgende marge.
                    {
                        //Stepsize left
                        ra = CheckRA(ra - Xdegrees / 15);
                        if (true == solvabletest & false == solved)
                        {
                            loops += 1;


                            var t5 = SimplePinpoint(pathfilename, ra, dec,
                                radius, loops + " X-: ");


                            solvabletest = t5.Item4;
                            if (t5.Item1.Equals(true))
                            {
                                solved = true;
                                returnra = t5.Item2;
                                returndec = t5.Item3;
                            }
                        }
                    }

                radius += 1;
            } while (!solved && (radius <= step) && solvabletest);

			// When nothing solved, this returns (false, 0, 0).
			return new Tuple<bool, double, double>(solved, returnra, returndec);
        }

		/// <summary>
		/// Wraps RA around 0 h / 24 h, e.g. -0.5 becomes 23.5 and 24.5 becomes 0.5.
		/// </summary>
		public double CheckRA(double RA)
        {
            // Only one wrap is applied, so the input must lie within 24 h of the range. Exactly 0
            // becomes 24, and exactly 24 becomes 0.
            if (RA >= 24.0)
            {
                //go past 24 then:
                return (RA - 24);
            }
            else if (RA <= 0.0)
            {
                //go past zero then:
                return (RA + 24);
            }
            return RA;
        }

        public double CheckDEC(double DEC)
        {
            // Clamps rather than wraps: a Dec past a pole is held at ±90 instead of folding back
            // over it.
            if (DEC >= 90.0)
            {
                return 90;
            }
            else if (DEC <= -90.0)
            {
                return -90;
            }
            return DEC;
        }
    }
}
