// Stand-in for MaxIm DL's camera (a Windows COM server): the size of the sky image that the
// CCD Commander stand-in delivers. Members nothing calls throw NotImplementedException.
using System;
using BlindSolveSync;

namespace MaxIm
{
    public class CCDCamera : ICCDCamera
    {
        public short NumX { get { return Size("NAXIS1"); } set { throw new NotImplementedException(); } }
        public short NumY { get { return Size("NAXIS2"); } set { throw new NotImplementedException(); } }
        public short BinX { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public short BinY { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool LinkEnabled { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool ImageReady { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool SaveImage(object FilePath) { throw new NotImplementedException(); }
        public bool Expose(double Duration, short Light, object Filter) { throw new NotImplementedException(); }
        public void Calibrate() { throw new NotImplementedException(); }

        private static short Size(string key)
        {
            return short.Parse(AnsvrCygwin.ReadHeader(CCDCommander.CameraController.SkyImage)[key]);
        }
    }
}
