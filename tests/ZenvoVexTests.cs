/*
 * Tests the ZenvoVex API against a simulated enclosure: scanning, mode changes, a degraded RAID 1
 * set and its rebuild, and firmware flashing with both valid and damaged images. xUnit builds a
 * new instance of the class for each test, so each test gets its own TestEnclosure and `Dispose`
 * tears it down afterwards. Tests change the enclosure's state through the API or `SetDisk` and
 * then rescan to see the effect. The last two tests check the slot and port numbering helpers and
 * the CRC routine on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GRaidConfigurator.Interface;
using Xunit;
using ZenvoVex.API;

namespace Tests
{
    public class ZenvoVexTests : IDisposable
    {
        /// <summary>
        /// Each test starts from the enclosure's default state: two disks in slots 1 and 2, mode 2,
        /// a set named G-RAID and the firmware version asserted below.
        /// </summary>
        private readonly TestEnclosure enclosure = new TestEnclosure();

        public void Dispose()
        {
            enclosure.Dispose();
        }

        [Fact]
        public void ScanForDevicesReportsTheEnclosureAndItsDisksInSlotOrder()
        {
            IDevice device = API.ScanForDevices().Single();

            Assert.Equal("RAID Enclosure", device.Name);
            Assert.Equal("GR2A0001234", device.SerialNumber);
            Assert.Equal(4152, device.VendorID);
            Assert.Equal(4100, device.DeviceID);
            Assert.Equal("1401020300000000", device.FirmwareVersion);
            Assert.Contains("\\usbstor#", device.DevicePath);
            // Size is reported in whole GiB, so the shift drops the remainder: 4000787030016 >> 30
            // gives 3726.
            Assert.Equal(4000787030016UL >> 30, device.DeviceSize_GB);
            Assert.Equal(2, device.Mode);
            Assert.Equal("G-RAID", device.RaidSet[0].Name);
            Assert.Equal(0, device.RaidSet[0].Status);
            Assert.Equal(new uint[] { 1, 2 }, device.Disks.Select(d => d.Order));
            Assert.Equal(new[] { "DSK-4T-0001", "DSK-4T-0002" }, device.Disks.Select(d => d.SerialNumber));
            Assert.Equal(2, device.RaidSet[0].Disks.Count);
        }

        [Fact]
        public void ChangeModeToRaid0WithANameShowsOnTheNextScan()
        {
            IDevice device = API.ScanForDevices().Single();

            // Mode 1 with two disks stripes them, so the next scan reports 2 × 3726 = 7452 GB.
            Assert.True(API.ChangeMode(device.DeviceNum, 1, "Media", device.GetNumDisks()));

            device = TestEnclosure.ScanOne();
            Assert.Equal(1, device.Mode);
            Assert.Equal("Media", device.RaidSet[0].Name);
            Assert.Equal(2 * (4000787030016UL >> 30), device.DeviceSize_GB);
        }

        [Fact]
        public void ARaid1SetMissingAMemberIsNotHealthyUntilARebuildEnds()
        {
            // With slot 2 empty, the set reports status 17 and is flagged degraded.
            enclosure.SetDisk(2, "removed");
            IRAIDSet raidSet = API.ScanForDevices().Single().RaidSet[0];
            Assert.Equal(17, raidSet.Status);
            Assert.True(raidSet.Degraded);

            // back in its slot, but no longer in the set
            enclosure.SetDisk(2, "good");
            IDevice device = API.ScanForDevices().Single();
            Assert.Equal(1, device.RaidSet[0].Status);
            Assert.Equal(new uint[] { 1 }, device.RaidSet[0].Disks.Select(d => d.Order));

            Assert.True(API.StartRebuild(device.DeviceNum, "G-RAID", device.GetNumDisks(), 1, 2));
            device = TestEnclosure.ScanOne();
            Assert.True(device.IsRebuildInProcess());
            List<IDevice> devices = new List<IDevice> { device };
            List<double> progress = new List<double>();
            // Polling is capped at 40 rounds of 250 ms, about 10 seconds, so a rebuild that never
            // finishes fails the assertions below rather than hanging the test.
            while (device.IsRebuildInProcess() && progress.Count < 40)
            {
                progress.Add(device.RaidSet[0].RebuildProgress);
                System.Threading.Thread.Sleep(250);
                // The loop reads the same `device` object after each call, so `CheckDeviceStatus`
                // must update the listed devices in place.
                API.CheckDeviceStatus(devices);
            }
            Assert.False(device.IsRebuildInProcess());
            Assert.Equal(0, device.RaidSet[0].Status);
            Assert.Equal(2, device.RaidSet[0].Disks.Count);
            Assert.True(progress.Last() > progress.First());
        }

        [Fact]
        public void AValidImageIsFlashedWithProgressAndTheEnclosureReportsItsVersion()
        {
            string file = Path.Combine(enclosure.Folder, "fw.bin");
            File.WriteAllBytes(file, TestEnclosure.MakeImage("140103000000"));
            List<int> progress = new List<int>();
            bool completed = false;

            Assert.True(API.UpdateFirmware(API.ScanForDevices().Single().DeviceNum, file, "fw1092",
                progress.Add, message => throw new Exception(message), () => completed = true));

            Assert.True(completed);
            Assert.Equal(100, progress.Last());
            // Progress reports must be non-decreasing, and the last one must be 100.
            Assert.Equal(progress.OrderBy(p => p), progress);
            // The 12-character version in the image is reported padded with zeros to 16
            // characters.
            Assert.Equal("1401030000000000", TestEnclosure.ScanOne().FirmwareVersion);
        }

        [Theory]
        [InlineData(1000, "The firmware image is damaged.")]       // code: first CRC
        [InlineData(70000, "The firmware image is damaged.")]      // code past 61440: second CRC
        [InlineData(10, "The firmware image's configuration table is damaged.")]
        [InlineData(140, "The firmware image is damaged.")]        // structure checksum
        public void ADamagedImageIsRefusedWithItsMessageAndChangesNothing(int changedByte, string expected)
        {
            string file = Path.Combine(enclosure.Folder, "fw.bin");
            byte[] image = TestEnclosure.MakeImage("140103000000");
            // Flipping one low bit at each listed offset must be caught by the check that covers
            // that region.
            image[changedByte] ^= 0x01;
            File.WriteAllBytes(file, image);
            string message = null;

            // The progress and completion callbacks are null here, so a refused image returns
            // false and reports only through the error callback.
            Assert.False(API.UpdateFirmware(API.ScanForDevices().Single().DeviceNum, file, "fw1092", null, m => message = m, null));

            Assert.Equal(expected, message);
            // The version is unchanged, so the check runs before anything is written.
            Assert.Equal("1401020300000000", API.ScanForDevices().Single().FirmwareVersion);
        }

        [Fact]
        public void AMissingOrIncompleteImageIsRefused()
        {
            string file = Path.Combine(enclosure.Folder, "fw.bin");
            List<string> messages = new List<string>();
            // The file does not exist yet, which gives the first message. The 5000-byte truncation
            // then gives the second, and the count of 2 shows exactly one message per failure.
            Assert.False(Firmware.Update1092R(0, file, null, messages.Add, null));

            File.WriteAllBytes(file, TestEnclosure.MakeImage("140103000000").Take(5000).ToArray());
            Assert.False(Firmware.Update1092R(0, file, null, messages.Add, null));
            Assert.Equal("The firmware image is incomplete.", messages.Last());
            Assert.Equal(2, messages.Count);
        }

        [Fact]
        public void SlotsAreOneBasedAndPortsZeroBased()
        {
            // Slots are the index plus one. Ports map indexes 0 and 1 both to port 0, and each
            // later index to one less than itself.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { 0, 1, 2 }.Select(Device.GetSlotNumber));
            Assert.Equal(new[] { 0, 0, 1, 2 }, new[] { 0, 1, 2, 3 }.Select(Device.GetPortNumber));
        }

        [Fact]
        public unsafe void GetCrc32IsTheStandardCrc32()
        {
            fixed (byte* data = System.Text.Encoding.ASCII.GetBytes("123456789"))
            {
                // The standard CRC-32 check value for the ASCII string "123456789" is 0xCBF43926.
                Assert.Equal(0xCBF43926u, NativeModule.GetCrc32(data, 9));
            }
        }
    }
}
