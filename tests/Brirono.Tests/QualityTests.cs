/*
 * Checks the image scores of UFScanner: fingerprint quality, liveness score and result, and the
 * text for status codes. Full-contrast finger images from StandIn are compared with blank, uniform
 * or low-contrast images.
 */
using System.Drawing;
using Xunit;

namespace Brirono.Tests
{
    public class QualityTests
    {
        [Fact]
        public void QualityIsHigherForAFingerThanForABlankImage()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner();
                int finger, blank;
                Assert.Equal(UFS_STATUS.OK, scanner.GetFPQuality(StandIn.Finger(1), StandIn.W, StandIn.H, out finger));
                // An all-zero image of the same size is the baseline that the finger must beat.
                Assert.Equal(UFS_STATUS.OK, scanner.GetFPQuality(new byte[StandIn.W * StandIn.H], StandIn.W, StandIn.H, out blank));
                Assert.True(finger > blank, finger + " > " + blank);
            }
        }

        [Fact]
        public void LivenessTellsALowContrastCopyFromAFinger()
        {
            using (StandIn standIn = new StandIn())
            {
                // The first image is finger 1 at contrast 110, with ridge values from 18 to 238.
                // The second is a copy at contrast 8, whose ridges stay within 120 to 136.
                UFScanner scanner = standIn.Scanner(1, -1);
                scanner.DetectFake = 1;
                int live, copy, fake, blank;

                scanner.CaptureSingleImage();
                Assert.Equal(UFS_STATUS.OK, scanner.GetLFDScore(Frame(scanner), out live));
                Assert.Equal(UFS_STATUS.OK, scanner.GetLFDResult(out fake));
                Assert.Equal(0, fake);

                scanner.CaptureSingleImage();
                scanner.GetLFDScore(Frame(scanner), out copy);
                Assert.True(live > copy, live + " > " + copy);
                scanner.GetLFDResult(out fake);
                Assert.Equal(1, fake);
                // With detection off the result reads 0, even though the last capture was the
                // copy.
                scanner.DetectFake = 0;
                scanner.GetLFDResult(out fake);
                Assert.Equal(0, fake);

                Assert.Equal(UFS_STATUS.OK, scanner.GetLFDScore(StandIn.Uniform(66, 64, 200), out blank));
                // A uniform image scores 0.
                Assert.Equal(0, blank);
            }
        }

        static Bitmap Frame(UFScanner scanner)
        {
            Bitmap frame;
            int resolution;
            Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBuffer(out frame, out resolution));
            return frame;
        }

        [Fact]
        public void ErrorStringsNameEachStatus()
        {
            string timeout, notGood, unknown;
            Assert.Equal(UFS_STATUS.OK, UFScanner.GetErrorString(UFS_STATUS.ERR_CAPTURE_TIMEOUT, out timeout));
            Assert.Equal(UFS_STATUS.OK, UFScanner.GetErrorString(UFS_STATUS.ERR_NOT_GOOD_IMAGE, out notGood));
            Assert.NotEqual(timeout, notGood);
            // An undefined status is refused, yet the output is still set to "Unknown error".
            Assert.Equal(UFS_STATUS.ERR_INVALID_PARAMETERS, UFScanner.GetErrorString((UFS_STATUS)12345, out unknown));
            Assert.Equal("Unknown error", unknown);
        }
    }
}
