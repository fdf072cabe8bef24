using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brirono.Tests
{
    // A scanner folder for the stand-in library (UFS_STUB_DIR) in a temp folder, and the manager started on it.
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// At 128 each dimension fits in one byte, which RecordTests relies on when it reads the
        /// size back from a record.
        /// </summary>
        public const int W = 128, H = 128;
        /// <summary>
        /// A fresh folder per instance, so tests never see each other's scanners.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ufs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// SyncInvoke runs the manager's marshalled calls on the test's own thread.
        /// </summary>
        public readonly UFScannerManager Manager = new UFScannerManager(new SyncInvoke());

        public StandIn(params string[] scanners)
        {
            Directory.CreateDirectory(Root);
            foreach (string id in scanners) AddScanner(id);
            // The variable is process-wide; test parallelisation is disabled for the assembly so
            // that instances never overwrite it for one another.
            Environment.SetEnvironmentVariable("UFS_STUB_DIR", Root);
        }

        public StandIn Start()
        {
            // The tests add every scanner folder before calling this.
            Assert.Equal(UFS_STATUS.OK, Manager.Init());
            return this;
        }

        // Creates a scanner folder whose images are the fingers given, in that order; a finger below 0 is a low-contrast copy.
        public string AddScanner(string id, params int[] fingers)
        {
            string dir = Path.Combine(Root, id);
            Directory.CreateDirectory(dir);
            // Files are named img00, img01, ... in the order given; a negative finger is written
            // at contrast 8 instead of 110.
            for (int i = 0; i < fingers.Length; i++)
                WritePgm(Path.Combine(dir, "img" + i.ToString("D2") + ".pgm"), Finger(Math.Abs(fingers[i]), fingers[i] < 0 ? 8 : 110), W, H);
            return dir;
        }

        public UFScanner Scanner(params int[] fingers)
        {
            // The folder is always "s", so this is called at most once per instance.
            AddScanner("s", fingers);
            Start();
            return Manager.Scanners["s"];
        }

        public static void WritePgm(string path, byte[] pixels, int width, int height)
        {
            using (FileStream f = File.Create(path))
            {
                // A binary PGM header (P5) with maximum 255, followed by one byte per pixel.
                byte[] header = Encoding.ASCII.GetBytes("P5\n" + width + " " + height + "\n255\n");
                f.Write(header, 0, header.Length);
                f.Write(pixels, 0, pixels.Length);
            }
        }

        // A fingerprint-like image: ridges whose direction field depends on the finger, inside an ellipse on white.
        public static byte[] Finger(int finger, int contrast = 110)
        {
            byte[] img = new byte[W * H];
            // For finger 1: turn = 1.2, cx = 64 + 7 = 71, cy = 64 - 5 = 59.
            double turn = 0.5 + 0.7 * finger, cx = W / 2.0 + 7 * (finger % 3), cy = H / 2.0 - 5 * (finger % 4);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    double dx = (x - W / 2.0) / (W * 0.45), dy = (y - H / 2.0) / (H * 0.48);
                    // Outside an ellipse with half-axes 0.45W and 0.48H the pixel is background:
                    // 128 + 2*110 = 348 is clamped to 255, and contrast 8 gives 144.
                    if (dx * dx + dy * dy > 1) { img[y * W + x] = (byte)Math.Min(255, 128 + 2 * contrast); continue; }
                    double a = turn * Math.Atan2(y - cy, x - cx) + finger, d = (x - cx) * Math.Cos(a) + (y - cy) * Math.Sin(a);
                    // Levels stay within 128 ± contrast, which is 18..238 at contrast 110.
                    img[y * W + x] = (byte)(128 + contrast * Math.Sin(d * 0.8 + 0.02 * (x * y % 7)));
                }
            return img;
        }

        // An 8-bit bitmap of one grey level, of any width: its rows are padded to four bytes.
        public static Bitmap Uniform(int width, int height, byte value)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            byte[] row = new byte[width];
            for (int i = 0; i < width; i++) row[i] = value;
            // Rows are copied one by one at Stride, the width rounded up to four bytes (68 for
            // 66), so the padding is never written as pixels.
            for (int y = 0; y < height; y++) Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, width);
            bitmap.UnlockBits(data);
            return bitmap;
        }

        public void Dispose()
        {
            Manager.Uninit();
            Directory.Delete(Root, true);
        }
    }

    // Runs each call at once on the caller's thread, as a synchronising object may.
    public sealed class SyncInvoke : ISynchronizeInvoke
    {
        /// <summary>
        /// Callers always invoke directly. BeginInvoke runs the call before it returns and gives
        /// null, so EndInvoke has nothing to wait on.
        /// </summary>
        public bool InvokeRequired { get { return false; } }
        public IAsyncResult BeginInvoke(Delegate method, object[] args) { method.DynamicInvoke(args); return null; }
        public object EndInvoke(IAsyncResult result) { return null; }
        public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
    }
}
