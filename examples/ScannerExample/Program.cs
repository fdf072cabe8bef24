using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Brirono;

namespace ScannerExample
{
    // Lists the attached scanners and captures one image from each into the folder that the command line names,
    // then reports plug events for as many seconds as it says.
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            int seconds = args.Length > 0 ? int.Parse(args[0]) : 5;
            string imageDir = args.Length > 1 ? args[1] : "captures";
            using (Form form = new Form())
            {
                IntPtr handle = form.Handle; // events are invoked through the form, which needs its window handle
                UFScannerManager manager = new UFScannerManager(form);
                manager.ScannerEvent += (sender, e) => Console.WriteLine("Scanner {0} {1}", e.ScannerID, e.SensorOn ? "attached" : "removed");
                UFS_STATUS status = manager.Init();
                if (status != UFS_STATUS.OK)
                {
                    Console.WriteLine("Init: " + status);
                    return 1;
                }
                for (int i = 0; i < manager.Scanners.Count; i++)
                {
                    UFScanner scanner = manager.Scanners[i];
                    Console.WriteLine("{0}: type {1}, serial {2}", scanner.ID, scanner.ScannerType, scanner.Serial);
                    Directory.CreateDirectory(imageDir);
                    string file = Path.Combine(imageDir, scanner.ID + ".bmp");
                    UFS_STATUS captured = scanner.CaptureSingleImage();
                    Console.WriteLine("  capture: {0}", captured == UFS_STATUS.OK ? scanner.SaveCaptureImageBufferToBMP(file) + " " + file : captured.ToString());
                }
                for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                {
                    manager.Update();
                    Application.DoEvents();
                }
                manager.Uninit();
            }
            return 0;
        }
    }
}
