/*
 * Exercises the capture path of UFScanner against scanner folders that StandIn writes, where each
 * .pgm file is served as one captured image in turn. Each test builds a StandIn, starts its
 * manager and captures, then reads the result back as a bitmap, a raw byte buffer, a saved file,
 * capture events or drawing on a Graphics. Raw and Pattern allow byte-exact comparisons, and
 * WaitUntilStopped and CountEvents poll background capture until it ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Brirono.Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// Row-major greyscale image where pixel (x, y) holds x × seed + y × 3, wrapped to a byte.
        /// With seed 5 and width 130, index 131 is (1, 1) and holds 8, and index 60 (x 60, y 0)
        /// holds 300 wrapped to 44.
        /// </summary>
        static byte[] Pattern(int seed, int width, int height)
        {
            byte[] image = new byte[width * height];
            for (int i = 0; i < image.Length; i++) image[i] = (byte)((i % width) * seed + (i / width) * 3);
            return image;
        }

        /// <summary>
        /// Unpacks a bitmap through GetRawBuffer and fails the test unless that returns OK, so
        /// callers only ever get bytes.
        /// </summary>
        static byte[] Raw(UFScanner scanner, Bitmap bitmap)
        {
            byte[] raw;
            Assert.Equal(UFS_STATUS.OK, scanner.GetRawBuffer(bitmap, out raw));
            return raw;
        }

        [Fact]
        public void SingleCaptureFillsTheBufferWithEachImageInTurn()
        {
            using (StandIn standIn = new StandIn())
            {
                string dir = standIn.AddScanner("s");
                // Width 130 is not a multiple of four, so the checks below can see how each row is
                // padded; the two seeds make the images differ.
                byte[][] images = { Pattern(5, 130, 60), Pattern(9, 130, 60) };
                StandIn.WritePgm(Path.Combine(dir, "1.pgm"), images[0], 130, 60);
                StandIn.WritePgm(Path.Combine(dir, "2.pgm"), images[1], 130, 60);
                standIn.Start();
                UFScanner scanner = standIn.Manager.Scanners["s"];
                Bitmap bitmap;
                int width, height, resolution;

                foreach (byte[] image in images)
                {
                    Assert.Equal(UFS_STATUS.OK, scanner.CaptureSingleImage());
                    Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferInfo(out width, out height, out resolution));
                    // Without a device file the resolution is expected to be 500; ManagerTests
                    // shows a device file changing it.
                    Assert.Equal(new[] { 130, 60, 500 }, new[] { width, height, resolution });
                    Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBuffer(out bitmap, out resolution));
                    // The bitmap is 132 wide, which is 130 rounded up to a multiple of four, while
                    // GetCaptureImageBufferInfo above still reports 130.
                    Assert.Equal(new Size(132, 60), bitmap.Size);
                    byte[] raw = Raw(scanner, bitmap);
                    for (int y = 0; y < 60; y++)
                    {
                        // Row y starts at y × 132 in the raw buffer. Its first 130 bytes must
                        // equal image row y, and the 2 padding bytes after them must be 255.
                        Assert.Equal(new ArraySegment<byte>(image, y * 130, 130), new ArraySegment<byte>(raw, y * 132, 130));
                        Assert.Equal(new byte[] { 255, 255 }, new ArraySegment<byte>(raw, y * 132 + 130, 2));
                    }
                }
                // Both files have been served, so a third capture times out and the finger is
                // reported off.
                Assert.Equal(UFS_STATUS.ERR_CAPTURE_TIMEOUT, scanner.CaptureSingleImage());
                Assert.False(scanner.IsFingerOn);

                Assert.Equal(UFS_STATUS.OK, scanner.ClearCaptureImageBuffer());
                scanner.GetCaptureImageBuffer(out bitmap, out resolution);
                // A cleared buffer reads back as all 255 bytes.
                Assert.All(Raw(scanner, bitmap), b => Assert.Equal(255, b));
                // GetRawBuffer drops the bitmap's own row padding. A 66-wide 8-bit bitmap has rows
                // padded to 68 bytes, yet the result is exactly 66 × 64 = 4224 bytes of 200.
                Assert.Equal(Enumerable.Repeat((byte)200, 66 * 64), Raw(scanner, StandIn.Uniform(66, 64, 200)));
            }
        }

        [Fact]
        public void SavedBmpAndJpgLoadBackAtTheImageSize()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner(1);
                byte[] image = StandIn.Finger(1);
                string bmpFile = Path.Combine(standIn.Root, "f.bmp"), jpgFile = Path.Combine(standIn.Root, "f.jpg");
                // Scanner(1) serves Finger(1) at 128 × 128.
                scanner.CaptureSingleImage();

                Assert.Equal(UFS_STATUS.OK, scanner.SaveCaptureImageBufferToBMP(bmpFile));
                Assert.Equal(UFS_STATUS.OK, scanner.SaveCaptureImageBufferToJPG(jpgFile));
                // 200000 bytes is far more than a 128 × 128 image plus its header needs.
                byte[] buffer = new byte[200000];
                int length;
                Assert.Equal(UFS_STATUS.OK, scanner.GetCaptureImageBufferToBMPImageBuffer(buffer, out length));
                // The in-memory BMP must be byte for byte the file that
                // SaveCaptureImageBufferToBMP wrote.
                Assert.Equal(File.ReadAllBytes(bmpFile), new ArraySegment<byte>(buffer, 0, length));

                using (Bitmap bmp = new Bitmap(bmpFile))
                using (Bitmap jpg = new Bitmap(jpgFile))
                {
                    Assert.Equal(new Size(StandIn.W, StandIn.H), bmp.Size);
                    Assert.Equal(new Size(StandIn.W, StandIn.H), jpg.Size);
                    // Only the BMP pixels are compared with the source, on every 7th row and 5th
                    // column; the JPG is checked only for its size.
                    for (int y = 0; y < StandIn.H; y += 7)
                        for (int x = 0; x < StandIn.W; x += 5)
                            Assert.Equal(image[y * StandIn.W + x], bmp.GetPixel(x, y).R);
                }
            }
        }

        [Fact]
        public void LiveAndAutoCaptureRaiseCaptureEvents()
        {
            using (StandIn standIn = new StandIn())
            {
                byte[] small = Pattern(7, 100, 96);
                // The live folder gets img00 to img02 from AddScanner plus img03.pgm, a 100 × 96
                // pattern. Since 100 is a multiple of four, its raw bytes can equal the pattern
                // without padding.
                StandIn.WritePgm(Path.Combine(standIn.AddScanner("live", 1, 2, 3), "img03.pgm"), small, 100, 96);
                standIn.AddScanner("stop", 1, 2);
                standIn.AddScanner("abort", 1, 2, 3);
                standIn.AddScanner("auto", 1, 2);
                standIn.Start();
                UFScanner live = standIn.Manager.Scanners["live"];
                List<byte[]> frames = new List<byte[]>();
                // Returning 1 keeps live capture going, so one event is expected per file, in file
                // order.
                live.CaptureEvent += (sender, e) =>
                {
                    Assert.True(e.FingerOn && live.IsCapturing);
                    Assert.Equal(500, e.Resolution);
                    frames.Add(Raw(live, e.ImageFrame));
                    return 1;
                };
                Assert.Equal(UFS_STATUS.OK, live.StartCapturing());
                WaitUntilStopped(live);
                Assert.Equal(new[] { StandIn.Finger(1), StandIn.Finger(2), StandIn.Finger(3), small }, frames);

                // Each of these folders still holds images after the first event, yet only one
                // event is expected. For "stop" the handler returns 0; for "auto" the handler
                // returns 1, but auto capture is still expected to end after one image.
                Assert.Equal(1, CountEvents(standIn.Manager.Scanners["stop"], s => s.StartCapturing(), e => 0));
                Assert.Equal(1, CountEvents(standIn.Manager.Scanners["auto"], s => s.StartAutoCapture(), e => 1));

                UFScanner abort = standIn.Manager.Scanners["abort"];
                ManualResetEvent first = new ManualResetEvent(false);
                int count = 0;
                // The handler sleeps 300 ms, so capture is still inside the first event when the
                // second StartCapturing and then AbortCapturing run.
                abort.CaptureEvent += (sender, e) => { count++; first.Set(); Thread.Sleep(300); return 1; };
                abort.StartCapturing();
                Assert.Equal(UFS_STATUS.ERR_CAPTURE_RUNNING, abort.StartCapturing());
                first.WaitOne(5000);
                // Aborting during the first event must end capture with no further events,
                // although the folder holds two more images.
                Assert.Equal(UFS_STATUS.OK, abort.AbortCapturing());
                Assert.False(abort.IsCapturing);
                Assert.Equal(1, count);
            }
        }

        /// <summary>
        /// Hooks a counting handler that takes its return value from the given handler, starts
        /// capture with the given call, waits for it to end and returns the number of events. It
        /// also expects the finger still on, which callers meet by giving their folders more images
        /// than are consumed.
        /// </summary>
        static int CountEvents(UFScanner scanner, Func<UFScanner, UFS_STATUS> start, Func<UFScannerCaptureEventArgs, int> handler)
        {
            int count = 0;
            scanner.CaptureEvent += (sender, e) => { count++; return handler(e); };
            Assert.Equal(UFS_STATUS.OK, start(scanner));
            WaitUntilStopped(scanner);
            Assert.True(scanner.IsFingerOn);
            return count;
        }

        static void WaitUntilStopped(UFScanner scanner)
        {
            // Polls up to 500 times at 10 ms, about five seconds, then fails if capture is still
            // running.
            for (int i = 0; i < 500 && scanner.IsCapturing; i++) Thread.Sleep(10);
            Assert.False(scanner.IsCapturing);
        }

        [Fact]
        public void DrawingChangesOnlyTheRectangleAndReleasesTheGraphics()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner(1);
                scanner.CaptureSingleImage();
                Rectangle rect = new Rectangle(20, 30, 100, 80);
                // Runs once for DrawCaptureImageBuffer and once for DrawFeatureBuffer, each onto a
                // fresh lime canvas.
                foreach (bool features in new[] { false, true })
                    using (Bitmap canvas = new Bitmap(200, 200, PixelFormat.Format24bppRgb))
                    {
                        Graphics g = Graphics.FromImage(canvas);
                        g.Clear(Color.Lime);
                        UFS_STATUS status = features ? scanner.DrawFeatureBuffer(g, rect, true) : scanner.DrawCaptureImageBuffer(g, rect, false);
                        Assert.Equal(UFS_STATUS.OK, status);
                        g.Dispose();
                        int changed = 0;
                        // Samples every second pixel in each direction. Any pixel that is no
                        // longer lime must lie inside rect, and more than 1000 must have changed,
                        // out of the 50 × 40 = 2000 sample points that fall inside the 100 × 80
                        // rectangle.
                        for (int y = 0; y < 200; y += 2)
                            for (int x = 0; x < 200; x += 2)
                                if (canvas.GetPixel(x, y).ToArgb() != Color.Lime.ToArgb())
                                {
                                    Assert.True(rect.Contains(x, y), x + "," + y);
                                    changed++;
                                }
                        Assert.True(changed > 1000);
                    }
            }
        }
    }
}
