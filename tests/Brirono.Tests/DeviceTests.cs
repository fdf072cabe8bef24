/*
 * Checks the on-device operations of UFScanner against the host-side ones, on scanner folders that
 * StandIn writes. It covers capture and template extraction on the device, verification of a
 * template sent to it, device image encodings and the secure data mode. Most checks compare a
 * device result with the host result for the same finger, so host and device must produce
 * identical bytes. DeviceTemplate and DeviceImage wrap the device reads that several tests share.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace Brirono.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Extracts on the device into a 1024-byte buffer and trims it to the reported size, so
        /// templates compare by content.
        /// </summary>
        static byte[] DeviceTemplate(UFScanner scanner)
        {
            byte[] template = new byte[1024];
            int size, quality;
            Assert.Equal(UFS_STATUS.OK, scanner.ExtractOnDevice(template, out size, out quality));
            return template.Take(size).ToArray();
        }

        static byte[] DeviceImage(UFScanner scanner)
        {
            Bitmap frame;
            byte[] raw;
            Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferFromDevice(out frame));
            // Its status is left unchecked; callers check the returned bytes.
            scanner.GetRawBuffer(frame, out raw);
            return raw;
        }

        [Fact]
        public void DeviceCapturesAndExtractsLikeTheHost()
        {
            using (StandIn standIn = new StandIn())
            {
                // The folder holds finger 1 twice and then finger 2, the order in which the images
                // are served.
                UFScanner scanner = standIn.Scanner(1, 1, 2);
                byte[] template = new byte[1024];
                int size, quality;
                // No image has been captured on the device yet, so extraction fails.
                Assert.Equal(UFS_STATUS.ERR_NOT_GOOD_IMAGE, scanner.ExtractOnDevice(template, out size, out quality));

                byte[] host = TemplateTests.Extract(scanner);
                Assert.Equal(UFS_STATUS.OK, scanner.CaptureSingleImageOnDevice());
                Assert.Equal(StandIn.Finger(1), DeviceImage(scanner));
                Assert.Equal(host, DeviceTemplate(scanner));

                byte[] second = StandIn.Finger(2);
                Assert.Equal(UFS_STATUS.OK, scanner.SendImageToDevice(second, StandIn.W, StandIn.H, 0, second.Length));
                Assert.Equal(UFS_STATUS.OK, scanner.ExtractBySendedDataOnDevice());
                Assert.Equal(TemplateTests.Extract(scanner), DeviceTemplate(scanner));
                scanner.DeviceTemplateType = 1;
                // Bytes 4 and 5 are read as a little-endian 16-bit value; for example 0xD2 | 0x07
                // << 8 = 210 + 1792 = 2002.
                Assert.Equal(2002, DeviceTemplate(scanner)[4] | DeviceTemplate(scanner)[5] << 8);
                // Only 0 is accepted in this argument; 1 is refused.
                Assert.Equal(UFS_STATUS.ERR_NOT_SUPPORTED, scanner.SendImageToDevice(second, StandIn.W, StandIn.H, 1, second.Length));
            }
        }

        [Fact]
        public void DeviceVerifiesTheStoredTemplateAgainstTheNextFinger()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner(1, 1, 2);
                int succeeded, deviceScore, score;
                // Nothing has been sent to the device yet, so verification reports no data.
                Assert.Equal(UFS_STATUS.ERR_NO_DATA, scanner.VerifyWithCaptureOnDevice(out succeeded));

                byte[] template = TemplateTests.Extract(scanner);
                Assert.Equal(UFS_STATUS.OK, scanner.SendTemplateToDevice(template, template.Length, 0));
                // The next finger served is finger 1 again, matching the template that was sent.
                Assert.Equal(UFS_STATUS.OK, scanner.VerifyWithCaptureOnDevice(out succeeded));
                Assert.Equal(1, succeeded);
                Assert.Equal(UFS_STATUS.OK, scanner.GetLFDLastScoreFromDevice(out deviceScore));
                Bitmap frame;
                scanner.GetCaptureImageBufferFromDevice(out frame);
                scanner.GetLFDScore(frame, out score);
                // The device's last liveness score must equal the host score computed on the
                // device's frame.
                Assert.Equal(score, deviceScore);

                // The third image is finger 2, so the match fails while the call itself still
                // returns OK.
                Assert.Equal(UFS_STATUS.OK, scanner.VerifyWithCaptureOnDevice(out succeeded));
                Assert.Equal(0, succeeded);
            }
        }

        [Fact]
        public void DeviceImagesMatchTheHostFormats()
        {
            using (StandIn standIn = new StandIn())
            {
                // Two copies of finger 1: the host capture and the device capture each take one,
                // so the encodings below start from the same pixels.
                UFScanner scanner = standIn.Scanner(1, 1);
                scanner.CaptureSingleImage();
                scanner.CaptureSingleImageOnDevice();
                // 40000 bytes hold a 128 × 128 image of 16384 bytes plus any format header.
                byte[] host = new byte[40000], device = new byte[40000];
                int hostLength, deviceLength;

                Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferToBMPImageBufferFromDevice(device, out deviceLength));
                scanner.GetCaptureImageBufferToBMPImageBuffer(host, out hostLength);
                Assert.Equal(host.Take(hostLength), device.Take(deviceLength));
                Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferTo19794_4ImageBufferFromDevice(device, out deviceLength));
                scanner.GetCaptureImageBufferTo19794_4ImageBuffer(host, out hostLength);
                Assert.Equal(host.Take(hostLength), device.Take(deviceLength));
                // The device call takes the compression ratio first and the host call takes it
                // last; both use 0.75.
                Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferToWSQImageBufferFromDevice(0.75f, device, out deviceLength));
                scanner.GetCaptureImageBufferToWSQImageBuffer(host, out hostLength, 0.75f);
                Assert.Equal(host.Take(hostLength), device.Take(deviceLength));
            }
        }

        [Fact]
        public void SecureDataModeEncryptsTheDeviceImage()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner(1);
                // The key is 32 bytes: 1, 4, 7 and so on up to 94.
                byte[] image = StandIn.Finger(1), key = Enumerable.Range(0, 32).Select(i => (byte)(i * 3 + 1)).ToArray();
                int mode, size;
                scanner.CaptureSingleImageOnDevice();

                Assert.Equal(UFS_STATUS.OK, scanner.SetSecureDataMode(key, 1));
                Assert.Equal(UFS_STATUS.OK, scanner.GetSecureDataMode(out mode));
                Assert.Equal(1, mode);
                // With the mode set, the image read from the device must differ from the finger.
                byte[] encrypted = DeviceImage(scanner), output = new byte[image.Length];
                Assert.NotEqual(image, encrypted);
                Assert.Equal(UFS_STATUS.OK, scanner.DecryptImage(encrypted, encrypted.Length, output, out size));
                Assert.Equal(image, output);
                // Host encryption with the same key must reproduce the device's bytes exactly and
                // report the image's length, so the transform is deterministic and keeps the
                // length.
                Assert.Equal(UFS_STATUS.OK, scanner.EncryptImage(image, image.Length, output, out size));
                Assert.Equal(encrypted, output);
                Assert.Equal(image.Length, size);
            }
        }
    }
}
