/*
 * Tests UFScannerManager, and the identity and settings of UFScanner, on scanner folders that
 * StandIn writes, one subfolder per scanner. Init lists the folders, Update rescans them and
 * raises ScannerEvent for added or removed ones, and Uninit empties the list until the next Init.
 * StandIn's manager invokes events through SyncInvoke, so each event has been handled by the time
 * Update returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Brirono.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void ScannerListFindsEachScannerByIndexIdAndHandle()
        {
            using (StandIn standIn = new StandIn("alpha", "beta").Start())
            {
                // This list object is kept across the Uninit and Init below and reflects both, so
                // it is a view of the manager's current scanners.
                UFScannerManager.ScannerList list = standIn.Manager.Scanners;
                Assert.Equal(2, list.Count);
                Assert.Equal("alpha", list[0].ID);
                Assert.Equal("beta", list[1].ID);
                Assert.Same(list[1], list["beta"]);
                // Looking up by a scanner's Handle returns that same object.
                Assert.Same(list[0], list[list[0].Handle]);
                // An unknown ID or an index past the end gives null rather than an exception.
                Assert.Null(list["gamma"]);
                Assert.Null(list[2]);
                // A second Init is refused while the first is still active.
                Assert.Equal(UFS_STATUS.ERR_ALREADY_INITIALIZED, standIn.Manager.Init());

                Assert.Equal(UFS_STATUS.OK, standIn.Manager.Uninit());
                Assert.Equal(0, list.Count);
                Assert.Equal(UFS_STATUS.ERR_NOT_INITIALIZED, standIn.Manager.Update());
                Assert.Equal(UFS_STATUS.OK, standIn.Manager.Init());
                Assert.Equal(2, list.Count);
            }
        }

        [Fact]
        public void PlugEventsComeThroughTheCallersInvokeUntilTheCallbackIsRemoved()
        {
            using (StandIn standIn = new StandIn("alpha").Start())
            {
                List<string> events = new List<string>();
                // Each event is recorded as ID and SensorOn, so the order of attach and remove can
                // be checked.
                standIn.Manager.ScannerEvent += (sender, e) => events.Add(e.ScannerID + ":" + e.SensorOn);

                standIn.AddScanner("beta");
                Assert.Equal(UFS_STATUS.OK, standIn.Manager.Update());
                Assert.Equal(new[] { "beta:True" }, events);
                Assert.Equal(2, standIn.Manager.Scanners.Count);

                // Deleting a scanner's folder removes that scanner: the next Update reports alpha
                // off, and beta moves to index 0.
                Directory.Delete(Path.Combine(standIn.Root, "alpha"), true);
                standIn.Manager.Update();
                Assert.Equal(new[] { "beta:True", "alpha:False" }, events);
                Assert.Equal("beta", standIn.Manager.Scanners[0].ID);

                // After GetLFDReslut, the test expects Update to raise no event and to leave the
                // list as it was, even though a gamma folder is added.
                Assert.Equal(UFS_STATUS.OK, standIn.Manager.GetLFDReslut());
                standIn.AddScanner("gamma");
                standIn.Manager.Update();
                Assert.Equal(2, events.Count);
                Assert.Equal(2, standIn.Manager.Scanners.Count);
            }
        }

        [Fact]
        public void IdentityAndStateComeFromTheDevice()
        {
            using (StandIn standIn = new StandIn())
            {
                string dir = standIn.AddScanner("reader-1", 1);
                // The device file holds key=value lines. The test expects type 1011 to give BMS2S,
                // and resolution 700 to replace the 500 seen in CaptureTests.
                File.WriteAllText(Path.Combine(dir, "device"), "type=1011\nserial=SN1234\ncompany=ACM\nresolution=700\n");
                standIn.AddScanner("reader-2");
                standIn.Start();
                UFScanner scanner = standIn.Manager.Scanners["reader-1"];

                Assert.Equal("reader-1", scanner.ID);
                Assert.Equal("ACM", scanner.CompanyID);
                Assert.Equal("SN1234", scanner.Serial);
                Assert.Equal(UFS_SCANNER_TYPE.BMS2S, scanner.ScannerType);
                Assert.False(string.IsNullOrEmpty(scanner.SdkVersion));
                Assert.False(string.IsNullOrEmpty(scanner.SdkCopyright));
                Assert.NotEqual(IntPtr.Zero, scanner.Handle);
                Assert.True(scanner.IsSensorOn);
                // reader-1 has one unread image and reader-2 has none, so only reader-1 reports a
                // finger.
                Assert.True(scanner.IsFingerOn);
                Assert.False(standIn.Manager.Scanners["reader-2"].IsFingerOn);
                int width, height, resolution;
                scanner.GetCaptureImageBufferInfo(out width, out height, out resolution);
                Assert.Equal(new[] { StandIn.W, StandIn.H, 700 }, new[] { width, height, resolution });

                // A UFScanner made without the manager can be pointed at a scanner by index, ID or
                // handle; reader-2 is at index 1.
                UFScanner other = new UFScanner();
                Assert.Equal(UFS_STATUS.OK, other.SetScanner(1));
                Assert.Equal("reader-2", other.ID);
                Assert.Equal(UFS_STATUS.OK, other.SetScanner("reader-1"));
                Assert.Equal(scanner.Handle, other.Handle);
                Assert.Equal(UFS_STATUS.OK, other.SetScanner(standIn.Manager.Scanners[1].Handle));
                Assert.Equal("reader-2", other.ID);
                // Index 5 is out of range and gets a parameter error, while a zero handle gets a
                // general error and clears Handle.
                Assert.Equal(UFS_STATUS.ERR_INVALID_PARAMETERS, other.SetScanner(5));
                Assert.Equal(UFS_STATUS.ERROR, other.SetScanner(IntPtr.Zero));
                Assert.Equal(IntPtr.Zero, other.Handle);
            }
        }

        [Fact]
        public void SettingsRoundTripPerScanner()
        {
            using (StandIn standIn = new StandIn("a", "b").Start())
            {
                UFScanner a = standIn.Manager.Scanners[0], b = standIn.Manager.Scanners[1];
                // Read before anything on a is changed, so an equal value later shows that b kept
                // its own setting.
                int before = b.Timeout;
                a.Timeout = 3210; a.Brightness = 77; a.Sensitivity = 6; a.DirtyCheckLevelDev = 2;
                a.LFDLevelDev = 3; a.LFDScoreDev = 41; a.ExternalTrigger = true; a.ImageRotation180Dev = true;
                a.TemplateSizeDev = 512; a.SecurityLevelDev = 5; a.DeviceTemplateType = 1; a.DetectFake = 2;
                a.LfdScore = 33; a.LFDType = 1; a.LFDFile = "/tmp/lfd.dat"; a.FINGER_CHECK = true; a.DetectCore = true;
                a.TemplateSize = 1024; a.UseSIF = true; a.Language = "Korean"; a.FPQualityMode = 2;
                a.NFIQ2File = "/tmp/nfiq2.dat"; a.EncryptionMode = 1; a.nTemplateType = 2002;

                // Every value set above must read back unchanged on a.
                Assert.Equal(new object[] { 3210, 77, 6, 2, 3, 41, true, true, 512, 5, 1, 2, 33, 1, "/tmp/lfd.dat", true, true, 1024, true, "Korean", 2, "/tmp/nfiq2.dat", 1, 2002 },
                    new object[] { a.Timeout, a.Brightness, a.Sensitivity, a.DirtyCheckLevelDev, a.LFDLevelDev, a.LFDScoreDev, a.ExternalTrigger, a.ImageRotation180Dev,
                        a.TemplateSizeDev, a.SecurityLevelDev, a.DeviceTemplateType, a.DetectFake, a.LfdScore, a.LFDType, a.LFDFile, a.FINGER_CHECK, a.DetectCore,
                        a.TemplateSize, a.UseSIF, a.Language, a.FPQualityMode, a.NFIQ2File, a.EncryptionMode, a.nTemplateType });
                // Setting LfdLevel is expected to show through LfdFakeValue.
                a.LfdLevel = 4;
                Assert.Equal(4, a.LfdFakeValue);

                // Other scanners keep their own values; values outside a setting's range are refused.
                Assert.Equal(before, b.Timeout);
                // 2001 is the default, seen on b, which was never changed.
                Assert.Equal(2001, b.nTemplateType);
                // 1999 and 2 are refused, so a keeps the 2002 and 1 from the round trip.
                a.nTemplateType = 1999;
                a.DeviceTemplateType = 2;
                Assert.Equal(2002, a.nTemplateType);
                Assert.Equal(1, a.DeviceTemplateType);
            }
        }
    }
}
