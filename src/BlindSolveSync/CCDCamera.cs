using MaxIm;
using System;

namespace BlindSolveSync
{
    /// <summary>
    /// Wraps image capture; cam is the MaxIm camera CCD Commander drives, and Main reads cam.NumX
    /// and cam.NumY from it for the field of view.
    /// </summary>
    public class CCDCamera
    {
        public ICCDCamera cam = new MaxIm.CCDCamera();
        Logger log = Logger.GetLogger();
        
        public void TakeImage()
        {
            try
            {
                log.WriteLine("Taking picture...");

                // don't initialize when using CCD Command...probably initialized at startup...
                log.WriteLine("Avoid deadlock with CCDCommander by trying to shutdown CCDCommander solving and capturing routines, following vars are set");
                log.WriteLine("expCancel = true and solveCancel = true");
                CCDCommander.Program.expCancel = true;
                CCDCommander.Program.solveCancel = true;
                int counter = 0;
                // Resets expctr five times in a row.
                while (counter<5)
                {
                CCDCommander.Program.expctr = 0;
                    log.WriteLine("expCancel = " + CCDCommander.Program.expCancel);
                    log.WriteLine("solveCancel = " + CCDCommander.Program.solveCancel);
                    log.WriteLine("loopctr = " + counter);
                    counter++;
                }

                // Returns a status code from the CCDCommander camera controller; the result is
                // only logged.
                short result = CCDCommander.CameraController.TaKeImage(5, 1, 1, 2);
                log.WriteLine("Result = " + result);

                log.WriteLine("...DONE");
            }
            catch (Exception ex)
            {
                log.WriteLine("ERROR: Error taking picture.");
                log.WriteLine("Message: " + ex.Message);
                log.WriteLine("Stacktrace: " + ex.StackTrace);
            }
                   
        }
    }

}
