/*
 * Checks that taking an image through CCDCamera sets both of CCD Commander's cancel flags, for
 * exposure and for solving.
 */
using Xunit;

namespace BlindSolveSync.Tests
{
    public class CCDCameraTests
    {
        [Fact]
        public void TakeImageCancelsCcdCommandersCaptureAndSolving()
        {
            new CCDCamera().TakeImage();
            Assert.True(CCDCommander.Program.expCancel);
            Assert.True(CCDCommander.Program.solveCancel);
        }
    }
}
