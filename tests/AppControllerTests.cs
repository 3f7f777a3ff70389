/*
 * Exercises the shared AppController singleton against a TestEnclosure that each test creates and
 * disposes. A test first runs ScanForDevices, then reads the devices back through GetDeviceByIndex
 * or acts on them: configuring, rebuilding, polling status or waiting for plug events. The
 * constructor and Dispose reset the static State and the controller's callbacks and monitors,
 * because every test uses the same controller instance. Leftover state would otherwise carry into
 * the next test. Some tests reach private members by reflection to drive the device-change handler
 * directly, without real watchers.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GRaidConfigurator;
using GRaidConfigurator.Interface;
using Xunit;

namespace Tests
{
    public class AppControllerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own enclosure.
        /// Dispose releases it.
        /// </summary>
        private readonly TestEnclosure enclosure = new TestEnclosure();
        /// <summary>
        /// The same instance is used by every test, which is why the constructor and Dispose reset
        /// what the tests change.
        /// </summary>
        private readonly AppController controller = AppController.Instance;

        public AppControllerTests()
        {
            AppResources.SetUICultureInfo();
            // State is static, so a test that sets "configuring" would otherwise block scans in
            // every test after it.
            AppController.State = "normal";
        }

        public void Dispose()
        {
            // Monitoring is stopped and the callbacks are cleared so that handlers holding this
            // test's locals are not called during a later test.
            controller.StopMonitorDeviceStatus();
            controller.DeviceInfoUpdated = null;
            controller.OnDeviceEvent = null;
            enclosure.Dispose();
        }

        [Fact]
        public async Task TheScanShowsTheEnclosureAsTheWindowFormatsIt()
        {
            await controller.ScanForDevices();

            IDevice device = controller.GetDeviceByIndex(0);
            // An index past the single enclosure gives null rather than throwing.
            Assert.Null(controller.GetDeviceByIndex(1));
            Assert.Equal("Mirrored - RAID 1", AppResources.GetDeviceType(MODE.RAID1));
            Assert.Equal("4 TB", AppResources.FormatCapacityGB(device.DeviceSize_GB));
            Assert.Equal("140102030000", AppResources.FormatFirmwareVersion(device.FirmwareVersion));
            Assert.True(AppResources.IsUSB(device.DevicePath));
            Assert.Equal(new[] { "4 TB", "4 TB" }, device.Disks.Select(d => AppResources.FormatCapacity(d.Capacity)));
            Assert.True(device.Disks.TrueForAll(AppController.IsDiskConnected));
        }

        [Fact]
        public async Task NoScanRunsWhileTheEnclosureIsBeingConfigured()
        {
            // Clearing devices first means that any scan that ran would have replaced it. Staying
            // null shows that ScanForDevices returned without scanning.
            controller.devices = null;
            AppController.State = "configuring";
            await controller.ScanForDevices();
            Assert.Null(controller.devices);
        }

        [Fact]
        public async Task ThePollingReportsARemovedDiskAsNotConnected()
        {
            await controller.ScanForDevices();
            ManualResetEventSlim updated = new ManualResetEventSlim();
            // The handler is set after the first scan, so only the status poll can set the event.
            controller.DeviceInfoUpdated = updated.Set;
            enclosure.SetDisk(2, "removed");

            controller.StartMonitorDeviceStatus();

            Assert.True(updated.Wait(TimeSpan.FromSeconds(20)));
            IDevice device = controller.GetDeviceByIndex(0);
            // The disk set by SetDisk(2, …) is the one at Disks[1].
            Assert.False(AppController.IsDiskConnected(device.Disks[1]));
            Assert.True(device.RaidSet[0].Degraded);
        }

        [Fact]
        public async Task UnplugAndPlugRaiseTheDeviceEvent()
        {
            await controller.ScanForDevices();
            SemaphoreSlim events = new SemaphoreSlim(0);
            // A semaphore counts the events, so each Wait consumes exactly one: first the unplug,
            // then the plug.
            controller.OnDeviceEvent = () => events.Release();
            controller.RegisterDeviceNotification(IntPtr.Zero);
            try
            {
                string away = enclosure.File + ".away";
                // Moving the enclosure's file away makes the next scan find no device. Moving it
                // back restores the device.
                File.Move(enclosure.File, away);
                Assert.True(events.Wait(TimeSpan.FromSeconds(5)));
                await controller.ScanForDevices();
                Assert.Empty(controller.devices);

                File.Move(away, enclosure.File);
                Assert.True(events.Wait(TimeSpan.FromSeconds(10)));
                await controller.ScanForDevices();
                Assert.Single(controller.devices);
            }
            finally
            {
                // Unregistering in finally stops the watchers even when an assertion fails, so
                // they cannot raise events into later tests.
                controller.UnRegisterDeviceNotification();
            }
        }

        /// <summary>
        /// Both watchers report a removal at the same moment, twenty times over (outside a rebuild);
        /// once the refreshes are done, no timer is left firing.
        /// </summary>
        [Fact]
        public void RemovalsArrivingTogetherLeaveNoTimerFiring()
        {
            BindingFlags inside = BindingFlags.NonPublic | BindingFlags.Instance;
            // The event args and base object have only internal constructors, so they are created
            // by reflection. The deletion event carries no properties.
            EventArrivedEventArgs removal = (EventArrivedEventArgs)Activator.CreateInstance(typeof(EventArrivedEventArgs), inside, null, new[] {
                Activator.CreateInstance(typeof(ManagementBaseObject), inside, null, new object[] { "__InstanceDeletionEvent", new PropertyData[0] }, null) }, null);
            EventArrivedEventHandler deviceChangeEvent = (EventArrivedEventHandler)Delegate.CreateDelegate(typeof(EventArrivedEventHandler), controller,
                typeof(AppController).GetMethod("DeviceChangeEvent", inside));
            // The flag is cleared so the handler treats these events as ordinary removals, the
            // case outside a rebuild.
            typeof(AppController).GetField("skipInstanceDeletionEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            int refreshes = 0;
            controller.OnDeviceEvent = () => Interlocked.Increment(ref refreshes);

            for (int burst = 0; burst < 20; burst++)
            {
                int ready = 0;
                bool go = false;
                // Each thread reports ready, then spins until go is set. This lets the two handler
                // calls start as close together as possible.
                Thread[] watchers = Enumerable.Range(0, 2).Select(i => new Thread(() =>
                {
                    Interlocked.Increment(ref ready);
                    while (!Volatile.Read(ref go))
                    {
                    }
                    deviceChangeEvent(null, removal);
                })).ToArray();
                Array.ForEach(watchers, w => w.Start());
                // Release both threads only once both are spinning. Volatile reads and writes make
                // the spin loops see the other thread's change.
                while (Volatile.Read(ref ready) < 2)
                {
                }
                Volatile.Write(ref go, true);
                Array.ForEach(watchers, w => w.Join());
                // A short pause between bursts lets each pair of calls start its own refresh
                // before the next burst.
                Thread.Sleep(150);
            }
            Thread.Sleep(500);
            // The test does not check how many refreshes ran, only that the count stops changing.
            // A timer still firing after the bursts would raise OnDeviceEvent and raise the count
            // within the second half second.
            int settled = refreshes;
            Thread.Sleep(500);

            Assert.Equal(settled, refreshes);
        }

        [Theory]
        [InlineData("RAID0", "Media", 1)]
        [InlineData("RAID1", "Mirror", 2)]
        [InlineData("JBOD", "Media", 15)]
        public async Task ConfigureSetsTheModeAndNameThatTheNextScanShows(string modeName, string name, int reported)
        {
            // The raw Mode that the enclosure reports is 1 for RAID0, 2 for RAID1 and 15 for JBOD.
            // 15 is Device.MODE_NO_RAID_SET, which is why JBOD shows no RAID set.
            MODE mode = (MODE)Enum.Parse(typeof(MODE), modeName);
            await controller.ScanForDevices();

            Assert.True(await controller.ConfigureDevice(controller.GetDeviceByIndex(0), mode, name));
            // State goes back to "normal" before scanning, because ScanForDevices does nothing
            // while it is "configuring".
            AppController.State = "normal";
            await controller.ScanForDevices();

            IDevice device = controller.GetDeviceByIndex(0);
            Assert.Equal(reported, device.Mode);
            Assert.Equal(mode == MODE.JBOD ? 0 : 1, device.RaidSet.Count);
            // ?? "" makes a missing RAID set name compare equal to the empty string expected for
            // JBOD.
            Assert.Equal(mode == MODE.JBOD ? "" : name, device.GetRAIDSetByIndex(0).Name ?? "");
        }

        [Fact]
        public async Task RebuildStartsOnTheDiskThatCameBack()
        {
            enclosure.SetDisk(2, "removed");
            // The native API scans on its own while the disk is out, before the disk is reported
            // good again. The controller's next scan then shows the set as degraded.
            ZenvoVex.API.API.ScanForDevices();
            enclosure.SetDisk(2, "good");
            await controller.ScanForDevices();
            IDevice device = controller.GetDeviceByIndex(0);
            Assert.True(device.RaidSet[0].Degraded);

            Assert.True(await controller.RebuildRAID(device, 1, 2));

            // ScanOne reads the enclosure apart from the controller, so the rebuild is confirmed
            // on the device itself.
            Assert.True(TestEnclosure.ScanOne().IsRebuildInProcess());
        }

        [Theory]
        [InlineData("Media", true)]
        [InlineData("  ab  ", true)]
        [InlineData("", false)]
        [InlineData("a,b", false)]
        [InlineData("name_with", false)]
        [InlineData("sixteen chars ab", false)]
        public void RaidSetNameRules(string name, bool valid)
        {
            Assert.Equal(valid, AppController.IsValidRAIDSetName(name));
        }

        [Fact]
        public void TrimRaidSetNameTrimsAndFallsBackToTheDefault()
        {
            Assert.Equal("ab", AppController.TrimRAIDSetName("  ab  "));
            // A name made only of spaces trims to empty and falls back to "G-RAID".
            Assert.Equal("G-RAID", AppController.TrimRAIDSetName("   "));
        }

        [Fact]
        public void CapacityAndTypeFormatting()
        {
            Assert.Equal("1000 GB", AppResources.FormatCapacityGB(931));
            Assert.Equal("1 TB", AppResources.FormatCapacityGB(1000));
            // Zero is shown in TB, not in GB.
            Assert.Equal("0 TB", AppResources.FormatCapacityGB(0));
            Assert.Equal("999 B", AppResources.FormatCapacity(999));
            // FormatCapacity uses decimal units: 2,000,000 bytes gives "2 MB".
            Assert.Equal("2 MB", AppResources.FormatCapacity(2000000));
            Assert.Equal("Individual Disks - JBOD", AppResources.GetDeviceType(MODE.JBOD));
            // Passing false drops the " - JBOD" suffix.
            Assert.Equal("Individual Disks", AppResources.GetDeviceType(MODE.JBOD, false));
            // A mode with no label gives the empty string.
            Assert.Equal("", AppResources.GetDeviceType(MODE.BigSWITCH));
        }
    }
}
