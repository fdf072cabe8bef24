/*
 * Tests the UI-driven calls: enrollment into list and flat-buffer outputs, verification against
 * enrolled templates, and single captures returned as a Bitmap, raw bytes or BMP file bytes. Each
 * test queues finger images on StandIn scanners. It then checks the results against StandIn.Finger
 * images or against templates enrolled earlier in the same test. Scanners b and c receive the same
 * queue, so their enrollments are expected to equal each other.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Brirono.Tests
{
    public class UiTests
    {
        [Fact]
        public void EnrollmentFillsOneSlotPerTemplateInEachOverload()
        {
            using (StandIn standIn = new StandIn())
            {
                // Scanners a, b and c queue enough images for two fingers twice each. Scanner d
                // queues one image only.
                standIn.AddScanner("a", 1, -1, 1, 2, 2);
                standIn.AddScanner("b", 1, 1, 2, 2);
                standIn.AddScanner("c", 1, 1, 2, 2);
                standIn.AddScanner("d", 1);
                standIn.Start();
                UFScanner a = standIn.Manager.Scanners["a"];
                int options;
                // Packs level 4, quality 10, two fingers and two templates per finger. Unpacking
                // must return these four values unchanged.
                a.PackOptions(4, 10, 2, 2, out options);
                int level, quality, fingers, perFinger;
                Assert.Equal(UFS_STATUS.OK, a.UnPackOptions(options, out level, out quality, out fingers, out perFinger));
                Assert.Equal(new[] { 4, 10, 2, 2 }, new[] { level, quality, fingers, perFinger });
                string dir = Path.Combine(standIn.Root, "enrolled");
                Directory.CreateDirectory(dir);
                List<byte[]> templates, isoTemplates, images, otherTemplates, otherIsoTemplates;

                Assert.Equal(UFS_STATUS.OK, a.EnrollUI(0, options, out templates, out isoTemplates, dir, out images));
                // The result always has 20 slots. Only the first fingers * perFinger = 4 are
                // filled; the rest stay null.
                Assert.Equal(20, templates.Count);
                Assert.Equal(4, templates.Count(t => t != null));
                Assert.Equal(4, isoTemplates.Count(t => t != null));
                Assert.Equal(4, Directory.GetFiles(dir, "*.bmp").Length);
                // Saved images are expected to be fingers 1, 1, 2, 2, so the -1 queued on a does
                // not appear among them.
                Assert.Equal(new[] { 1, 1, 2, 2 }.Select(f => StandIn.Finger(f)), images.Take(4));
                Assert.All(images.Skip(4), image => Assert.Null(image));

                Assert.Equal(UFS_STATUS.OK, standIn.Manager.Scanners["b"].EnrollUI(0, options, out otherTemplates, out otherIsoTemplates));
                // The same queued fingers are expected to give the same templates on another
                // scanner.
                Assert.Equal(templates, otherTemplates);
                Assert.Equal(isoTemplates, otherIsoTemplates);
                // The flat overload writes templates back to back. The 40960-byte buffers leave
                // 2048 bytes for each of the 20 slots, and the size arrays give each template's
                // length.
                byte[] buffer = new byte[40960], isoBuffer = new byte[40960];
                int[] sizes = new int[20], isoSizes = new int[20];
                Assert.Equal(UFS_STATUS.OK, standIn.Manager.Scanners["c"].EnrollUI(0, options, buffer, sizes, isoBuffer, isoSizes, null));
                Assert.Equal(templates.Take(4).SelectMany(t => t), buffer.Take(sizes.Sum()));
                Assert.Equal(isoTemplates.Take(4).SelectMany(t => t), isoBuffer.Take(isoSizes.Sum()));

                // Scanner d runs out of images after one capture. Enrollment times out with one
                // template already stored.
                Assert.Equal(UFS_STATUS.ERR_CAPTURE_TIMEOUT, standIn.Manager.Scanners["d"].EnrollUI(0, options, out otherTemplates, out otherIsoTemplates));
                Assert.Equal(1, otherTemplates.Count(t => t != null));
            }
        }

        [Fact]
        public void VerificationFindsTheEnrolledFingerCapturedNext()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner(1, 2, 2, 3);
                int options, index;
                // Enrolls two fingers once each, so slot 0 holds finger 1 and slot 1 holds finger
                // 2.
                scanner.PackOptions(4, 0, 2, 1, out options);
                List<byte[]> templates, isoTemplates;
                scanner.EnrollUI(0, options, out templates, out isoTemplates);

                // The next capture is finger 2, so it matches slot 1. Giving a folder also saves
                // the capture there as verify.bmp.
                Assert.Equal(UFS_STATUS.OK, scanner.VerifyUI(0, 0, 2001, templates, standIn.Root, out index));
                Assert.Equal(1, index);
                Assert.True(File.Exists(Path.Combine(standIn.Root, "verify.bmp")));
                // The next capture is finger 3, which was never enrolled, so the call reports no
                // match and the index is -1.
                Assert.Equal(UFS_STATUS.ERR_NO_MATCH_FOUND, scanner.VerifyUI(0, 0, 2001, templates, null, out index));
                Assert.Equal(-1, index);
                // An empty template list gives ERROR rather than no match.
                Assert.Equal(UFS_STATUS.ERROR, scanner.VerifyUI(0, 0, 2001, new List<byte[]>(), null, out index));
            }
        }

        [Fact]
        public void UiCaptureGivesTheNextImageRawAndAsBmp()
        {
            using (StandIn standIn = new StandIn())
            {
                // Queues finger 1 three times, once for each of the three capture overloads below.
                UFScanner scanner = standIn.Scanner(1, 1, 1);
                byte[] image = StandIn.Finger(1), raw;
                string file = Path.Combine(standIn.Root, "ui.bmp");
                Bitmap captured;
                int quality, width, height;

                Assert.Equal(UFS_STATUS.OK, scanner.CaptureSingleUI(0, 0, out captured, file, out quality));
                // The raw pixel bytes of the returned Bitmap must equal the queued image exactly.
                scanner.GetRawBuffer(captured, out raw);
                Assert.Equal(image, raw);
                Assert.InRange(quality, 1, 100);
                using (Bitmap saved = new Bitmap(file))
                    Assert.Equal(captured.Size, saved.Size);

                byte[] buffer = new byte[image.Length];
                Assert.Equal(UFS_STATUS.OK, scanner.CaptureSingleUI(0, 0, buffer, out width, out height, null, out quality));
                Assert.Equal(image, buffer);
                // The BMP bytes are larger than the pixels alone. The extra 2000 bytes give room
                // for headers, and length[0] returns the bytes actually written.
                byte[] bmp = new byte[image.Length + 2000];
                int[] length = new int[1];
                Assert.Equal(UFS_STATUS.OK, scanner.CaptureSingleUIEx(0, 0, bmp, length, out quality));
                // Pixel byte i sits at column i % W and row i / W. For example, i = W + 3 reads
                // (3, 1). Its red channel must equal the queued gray value.
                using (Bitmap fromBmp = new Bitmap(new MemoryStream(bmp, 0, length[0])))
                    Assert.Equal(image, Enumerable.Range(0, image.Length).Select(i => fromBmp.GetPixel(i % StandIn.W, i / StandIn.W).R));
            }
        }
    }
}
