/*
 * Checks the record and compression formats that UFScanner writes for a captured 128 × 128 finger:
 * 19794-4 and 38104 records and WSQ data, each as a file and as a buffer. Each file is compared
 * byte for byte with its buffer form, and then the content is checked against the source image.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Brirono.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// 128 × 128 = 16384 pixel bytes.
        /// </summary>
        const int Pixels = StandIn.W * StandIn.H;

        [Fact]
        public void IsoAndAnsiRecordsCarryTheImage()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner(1);
                scanner.CaptureSingleImage();
                string isoFile = Path.Combine(standIn.Root, "f.iso"), ansiFile = Path.Combine(standIn.Root, "f.ansi");
                // There are only 100 spare bytes, so the record header must fit in 100 bytes.
                byte[] buffer = new byte[Pixels + 100];
                int length;

                Assert.Equal(UFS_STATUS.OK, scanner.SaveCaptureImageBufferTo19794_4(isoFile));
                Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferTo19794_4ImageBuffer(buffer, out length));
                byte[] iso = File.ReadAllBytes(isoFile);
                Assert.Equal(iso, buffer.Take(length));
                Assert.Equal(UFS_STATUS.OK, scanner.SaveCaptureImageBufferTo38104(ansiFile));
                byte[] ansi = File.ReadAllBytes(ansiFile);
                foreach (byte[] record in new[] { iso, ansi })
                {
                    Assert.Equal("FIR", System.Text.Encoding.ASCII.GetString(record, 0, 3));
                    // Both records end with the raw, uncompressed pixels.
                    Assert.Equal(StandIn.Finger(1), record.Skip(record.Length - Pixels));
                    // Just before the pixels is one byte, and before that come width and height as
                    // 16-bit big-endian values: 0, 128, 0, 128.
                    Assert.Equal(new byte[] { 0, StandIn.W, 0, StandIn.H }, record.Skip(record.Length - Pixels - 5).Take(4));
                }
                // For the same image, the 38104 record is exactly 4 bytes longer than the 19794-4
                // one.
                Assert.Equal(iso.Length + 4, ansi.Length);

                byte[] raw = StandIn.Finger(2);
                // The Ex form encodes a buffer the caller passes in, here finger 2, instead of the
                // captured image.
                Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferTo19794_4ImageBufferEx(raw, Pixels, StandIn.W, StandIn.H, 3, 0, 0, buffer, out length));
                Assert.Equal(raw, buffer.Skip(length - Pixels).Take(Pixels));
                // The 3 passed to the Ex call is expected 10 bytes before the pixel data.
                Assert.Equal(3, buffer[length - Pixels - 10]);
                // A 1 in the sixth argument is refused.
                Assert.Equal(UFS_STATUS.ERR_NOT_SUPPORTED, scanner.GetCaptureImageBufferTo19794_4ImageBufferEx(raw, Pixels, StandIn.W, StandIn.H, 3, 1, 0, buffer, out length));
            }
        }

        [Fact]
        public void WsqFilesAndBuffersDecompressToTheImage()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner(1);
                scanner.CaptureSingleImage();
                string wsqFile = Path.Combine(standIn.Root, "f.wsq"), bmpFile = Path.Combine(standIn.Root, "f.bmp");
                // Twice the pixel count leaves room for the WSQ data and for a decoded BMP with
                // its headers.
                byte[] wsq = new byte[Pixels * 2], bmp = new byte[Pixels * 2];
                int wsqLength, bmpLength, smallLength;

                Assert.Equal(UFS_STATUS.OK, scanner.SaveCaptureImageBufferToWSQ(wsqFile, 0.75f));
                Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferToWSQImageBuffer(wsq, out wsqLength, 0.75f));
                Assert.Equal(File.ReadAllBytes(wsqFile), wsq.Take(wsqLength));
                // FF A0 and FF A1 are the WSQ start-of-image and end-of-image markers.
                Assert.Equal(new byte[] { 0xFF, 0xA0 }, wsq.Take(2));
                Assert.Equal(new byte[] { 0xFF, 0xA1 }, wsq.Skip(wsqLength - 2).Take(2));
                scanner.GetCaptureImageBufferToWSQImageBuffer(new byte[Pixels * 2], out smallLength, 0.2f);
                // The lower ratio, 0.2 against 0.75, must give shorter data.
                Assert.True(smallLength < wsqLength);

                Assert.Equal(UFS_STATUS.OK, scanner.DecompressWSQBMP(wsqFile, bmpFile));
                Assert.Equal(UFS_STATUS.OK, scanner.DecompressWSQBMPMem(wsq, wsqLength, bmp, out bmpLength));
                Assert.Equal(File.ReadAllBytes(bmpFile), bmp.Take(bmpLength));
                byte[] image = StandIn.Finger(1);
                using (Bitmap decoded = new Bitmap(bmpFile))
                {
                    Assert.Equal(new Size(StandIn.W, StandIn.H), decoded.Size);
                    // WSQ is lossy, so each sampled pixel may differ from the source by up to 3
                    // levels.
                    for (int y = 0; y < StandIn.H; y += 3)
                        for (int x = 0; x < StandIn.W; x += 3)
                            Assert.InRange(decoded.GetPixel(x, y).R - image[y * StandIn.W + x], -3, 3);
                }
                // BMP data passed to the WSQ decoder is refused.
                Assert.Equal(UFS_STATUS.ERR_INVALID_PARAMETERS, scanner.DecompressWSQBMPMem(bmp, bmpLength, wsq, out wsqLength));

                // The Var forms scale the image, so the decoded BMP comes back at the width and
                // height requested.
                Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferToWSQImageBufferVar(wsq, out wsqLength, 0.75f, 64, 48));
                scanner.DecompressWSQBMPMem(wsq, wsqLength, bmp, out bmpLength);
                using (Bitmap decoded = new Bitmap(new MemoryStream(bmp, 0, bmpLength)))
                    Assert.Equal(new Size(64, 48), decoded.Size);
                Assert.Equal(UFS_STATUS.OK, scanner.SaveCaptureImageBufferToWSQVar(wsqFile, 0.75f, 40, 30));
                scanner.DecompressWSQBMP(wsqFile, bmpFile);
                using (Bitmap decoded = new Bitmap(bmpFile))
                    Assert.Equal(new Size(40, 30), decoded.Size);
            }
        }
    }
}
