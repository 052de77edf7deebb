// Stand-in for CCD Commander (the Windows program that drives the camera): taking an image copies
// the sky image, SKY_IMAGE from the environment or else sky.fit beside the program, to the
// plate-solve image that BlindSolveSync reads (on Linux a file of that literal name in the
// working folder).
using System;
using System.IO;

namespace CCDCommander
{
    public static class Program
    {
        public static int expctr;
        public static bool expCancel;
        public static bool solveCancel;
    }

    public static class CameraController
    {
        public static string SkyImage
        {
            get { return Environment.GetEnvironmentVariable("SKY_IMAGE") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sky.fit"); }
        }

        public static short TaKeImage(double exposure, short binning, short filter, short frameType)
        {
            File.Copy(SkyImage, @"C:\CCD Commander\AllSkyPlateSolve.FIT", true);
            return 0;
        }
    }
}
