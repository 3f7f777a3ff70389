/*
 * Coordinates the configurator from one shared instance. It scans for devices through the API and
 * runs configure, firmware update and rebuild work on background tasks. It also watches for
 * hardware changes. A static State string marks "configuring" or "updating", and IsBusy, which is
 * derived from it, makes scans and periodic polls return early. ScanForDevices, ConfigureDevice,
 * UpdateFirmware and RebuildRAID each stop the 15-second status poll first and never restart it;
 * StartMonitorDeviceStatus turns it back on. WMI plug and unplug events go to DeviceChangeEvent,
 * which debounces them through a one-shot timer before raising OnDeviceEvent, while
 * skipInstanceDeletionEvent drops removal events during a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading.Tasks;
using GRaidConfigurator.Interface;
using GRaidConfigurator.Updater;
using ZenvoVex.API;
using System.Management;
using System.Configuration;
using GRaidConfigurator.Forms;
using System.Diagnostics;
using System.Timers;
using GRaidConfigurator.Util;

namespace GRaidConfigurator
{
    public delegate void StartUpdateFirmwareHandler(bool didDownload);
    public delegate void DeviceInfoUpdatedHandler();
    public delegate void DeviceEventHandler();

    class AppController
    {
        /// <summary>
        /// Created eagerly, so every caller shares the same devices list and event handlers through
        /// Instance.
        /// </summary>
        private static readonly AppController instance = new AppController();
        public static AppController Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Set by RebuildRAID and read on the WMI and timer threads; while it is true, OnTimedEvent
        /// does nothing and removal events are dropped.
        /// </summary>
        private static bool skipInstanceDeletionEvent = false;
        /// <summary>
        /// Serializes DeviceChangeEvent, because the two WMI watchers can deliver events on
        /// different threads.
        /// </summary>
        private static object devLock = new object();

        public StartUpdateFirmwareHandler StartUpdateFirmware;
        public DeviceInfoUpdatedHandler DeviceInfoUpdated;
        public DeviceEventHandler OnDeviceEvent;

        internal string selectedFirmwareFile { get; set; }

        /// <summary>
        /// Null until the first ScanForDevices completes, then replaced as a whole on each scan
        /// rather than edited in place.
        /// </summary>
        internal List<IDevice> devices = null;
        internal static string State { get; set; }
        /// <summary>
        /// Poll timer, created lazily by StartMonitorDeviceStatus and kept across stop and start
        /// cycles.
        /// </summary>
        static System.Timers.Timer timer;
        /// <summary>
        /// One-shot debounce timer; while it is non-null, a refresh is already pending and further
        /// change events are ignored.
        /// </summary>
        private static System.Timers.Timer deviceEventTimer;


        internal bool IsBusy
        {
            get
            {
                // Only these two literal values count as busy; any other value, including null
                // before the first operation, allows scans and polls.
                return State == "configuring" || State == "updating";
            }
        }

        internal async Task  ScanForDevices()
        {
            // Returns without rescanning, which leaves the previous devices list in place.
            if (IsBusy)
            {
                DEBUG.WriteLine($"ScanForDevices IsBusy");
                return;
            }
            
            // The poll is stopped so that OnTimedEvent does not check status on a list that is
            // being replaced; the scan does not restart it.
            StopMonitorDeviceStatus();
            await Task.Run(() =>
            {
                devices = API.ScanForDevices();
                DEBUG.WriteLine($"ScanForDevices devices.Counts: {devices.Count}");
            });
        }

        internal async Task<bool> ConfigureDevice(IDevice device, MODE mode, string raidsetName)
        {
            DEBUG.WriteLine($"ConfigureDevice {device.Name}, mode:{mode}, raidsetName:{raidsetName}");

            StopMonitorDeviceStatus();
            State = "configuring";

            bool success = false;
            await Task.Run(() =>
            {
                // Maps the mode to the byte the API expects: RAID0 becomes 1, RAID1 becomes 2, and
                // any other mode, such as BigSWITCH, becomes 0.
                byte rMode = 0;
                if (mode == MODE.RAID0)
                {
                    rMode = 1;
                }
                else if (mode == MODE.RAID1)
                {
                    rMode = 2;
                }
                success = API.ChangeMode(device.DeviceNum, rMode, raidsetName, device.GetNumDisks());

            });

            // Gives the enclosure time to re-enumerate before the caller rescans: 38 s after
            // switching to BigSWITCH, 2 s otherwise. The wait runs even when ChangeMode failed.
            int scanTime = (mode == MODE.BigSWITCH) ? 38000 : 2000;
            await Task.Delay(scanTime);
            return success;
        }

        internal IDevice GetDeviceByIndex(int ndx)
        {
            try
            {
                // An index past the end returns null; a negative index or a null list throws
                // inside the try and also yields null.
                if (devices.Count > ndx)
                {
                    return devices[ndx];
                }
            }
            catch
            {
            }
            return null;
        }

        internal async Task<bool> UpdateFirmware(int deviceNum, string filename, ProgressCallback onProgress, ErrorCallback onError, CompleteCallback onComplete)
        {
            DEBUG.WriteLine($"UpdateFirmware ");

            StopMonitorDeviceStatus();
            State = "updating";

            return await Task.Run(() =>
            {
                // The firmware family tag "fw1092" is passed along with the file, and progress,
                // errors and completion go through the callbacks. State returns to "normal" before
                // the result is handed back.
                bool success = API.UpdateFirmware(deviceNum, filename, "fw1092", onProgress, onError, onComplete);
                State = "normal";
                return success;
            });
        }

        internal async Task<bool> RebuildRAID(IDevice device, int sourceDiskId, int targetDiskId)
        {
            DEBUG.WriteLine($"RebuildRAID {device.Name}");

            // Assumes the device has at least one RAID set and rebuilds the first one.
            string raidsetName = device.RaidSet[0].Name;
            bool success = false;
            StopMonitorDeviceStatus();

            // A rebuild makes disks drop off and reappear, so removal notifications are suppressed
            // until DeviceChangeEvent next sees a creation event, or until the rebuild fails to start.
            skipInstanceDeletionEvent = true;
            await Task.Run(() =>
            {
                success = API.StartRebuild(device.DeviceNum, raidsetName, device.GetNumDisks(), sourceDiskId, targetDiskId);
            });
            // A rebuild that never started produces no disk events, so the flag is cleared here;
            // on success it stays set until DeviceChangeEvent sees a creation event.
            if (!success)
            {
                skipInstanceDeletionEvent = false;
            }

            return success;
        }

        #region Monitor Changes
        internal void StartMonitorDeviceStatus()
        {
            if (timer == null)
            {
                // 15000 ms interval. Elapsed is attached only when the timer is created, so
                // repeated starts do not add duplicate handlers.
                timer = new System.Timers.Timer(15000);
                timer.Elapsed += OnTimedEvent;
            }
            timer.Enabled = true;
        }

        internal void StopMonitorDeviceStatus()
        {
            if (timer != null)
            {
                timer.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread on each 15-second tick.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (IsBusy || skipInstanceDeletionEvent)
                return;

            // With no known devices there is nothing to check, so OnDeviceEvent is raised to let
            // the listener rescan.
            if (devices == null || devices.Count < 1)
            {
                DEBUG.WriteLine($"OnTimedEvent DeviceEvent.Invoke");
                OnDeviceEvent?.Invoke();
                return;
            }

            // The timer is paused while CheckDeviceStatus runs, so a slow check cannot overlap the
            // next tick, and it is re-enabled afterwards.
            StopMonitorDeviceStatus();
            API.CheckDeviceStatus(devices);
            DeviceInfoUpdated?.Invoke();
            StartMonitorDeviceStatus();
        }

        public event EventHandler<EventArrivedEventArgs> DeviceChanged;
        ManagementEventWatcher insertWatcher = null, removeWatcher = null;

        internal void RegisterDeviceNotification(IntPtr hWnd)
        {
            // Returns only when both watchers exist; if just one exists, both are created again.
            if (insertWatcher != null && removeWatcher != null)
            {
                DEBUG.WriteLine($"RegisterDeviceNotification watcher is active");
                return;
            }
            // WMI polls every 2 seconds (WITHIN 2) for any Plug and Play entity being added, and
            // both watchers share one handler.
            WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent " +
                                            " WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");

            insertWatcher = new ManagementEventWatcher(insertQuery);
            insertWatcher.EventArrived += DeviceChangeEvent;
            insertWatcher.Start();

            WqlEventQuery removeQuery = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent " +
                                                "WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");

            removeWatcher = new ManagementEventWatcher(removeQuery);
            removeWatcher.EventArrived += DeviceChangeEvent;
            removeWatcher.Start();
            DEBUG.WriteLine($"RegisterDeviceNotification watcher created");
        }

        /// <summary>
        /// Expects RegisterDeviceNotification to have created both watchers first.
        /// </summary>
        internal void UnRegisterDeviceNotification()
        {
            insertWatcher.EventArrived -= DeviceChangeEvent;
            insertWatcher.Stop();

            removeWatcher.EventArrived -= DeviceChangeEvent;
            removeWatcher.Stop();

            insertWatcher = null;
            removeWatcher = null;
            DEBUG.WriteLine($"UnRegisterDeviceNotification watcher removed");
        }

        private void DeviceChangeEvent(object sender, EventArrivedEventArgs e)
        {
            lock (devLock)
            {
                
                // During a rebuild, a removal event cancels any pending refresh and is dropped.
                // The first creation event clears the flag and is then handled normally.
                if (skipInstanceDeletionEvent && e.NewEvent.ClassPath.ClassName != "__InstanceCreationEvent")
                {
                    if (deviceEventTimer != null)
                    {
                        deviceEventTimer.Stop();
                        deviceEventTimer = null;
                    }
                    return;
                }
                skipInstanceDeletionEvent = false;
                // A refresh is already scheduled, so later events in the same burst are folded
                // into it.
                if (deviceEventTimer != null)
                    return;

                // Stop Monitoring while changing is in process
                StopMonitorDeviceStatus();

                // An insertion waits 5 s so the new device can finish enumerating, while a removal
                // is reported after 100 ms.
                int interval = 5000;
                if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                {
                    interval = 100;
                }

                try
                {
                    // AutoReset keeps its default of true, so the timer would fire repeatedly if
                    // OnTimedDeviceEvent did not stop it.
                    deviceEventTimer = new System.Timers.Timer();
                    deviceEventTimer.Elapsed += new ElapsedEventHandler(OnTimedDeviceEvent);
                    deviceEventTimer.Interval = interval;
                    deviceEventTimer.Enabled = true;
                    deviceEventTimer.Start();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Fires once per burst of plug events. It raises OnDeviceEvent and then clears
        /// deviceEventTimer so that the next hardware event can schedule a new refresh.
        /// </summary>
        private void OnTimedDeviceEvent(object sender, ElapsedEventArgs e)
        {
            OnDeviceEvent?.Invoke();
            try
            {
                if (deviceEventTimer != null)
                {
                    deviceEventTimer.Stop();
                    deviceEventTimer = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads TargetInstance.DeviceID from a WMI instance event. It returns an empty string when
        /// either property is missing, and it logs and returns empty when reading fails, for
        /// example on a null DeviceID value.
        /// </summary>
        private string FindDeviceID(ManagementBaseObject mo)
        {
            try
            {
                foreach (PropertyData pd in mo.Properties)
                {
                    if (pd.Name == "TargetInstance" && pd.Value != null)
                    {
                        foreach (PropertyData pd1 in ((ManagementBaseObject)pd.Value).Properties)
                        {
                            if (pd1.Name == "DeviceID")
                            {
                                return pd1.Value.ToString();
                            }
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return string.Empty;
        }

        #endregion

        internal async Task CheckUpdates(IDevice dev)
        {
            DEBUG.WriteLine($"------------ CheckUpdates ");
            // Resets the firmware updater and seeds it with the given device's version only when a
            // device is passed and a scan has found devices, then runs the app update check.
            await Task.Run(() =>
            {
                AppUpdater appUpdater = AppUpdater.Instance;
                FirmwareUpdater fwUpdater = FirmwareUpdater.Instance;

                fwUpdater.Reset();
                if (dev != null && devices != null && devices.Count > 0)
                {
                    fwUpdater.SetFirmwareVersions("fw1092", dev.FirmwareVersion);
                    fwUpdater.CurrentVersion = dev.FirmwareVersion;
                }
                // Decides whether a firmware update is offered: never while the device is
                // rebuilding, otherwise by HasNewerVersion after the appcast is stored.
                appUpdater.CheckAllUpdates(appcast => {
                    if (dev != null && dev.IsRebuildInProcess())
                    {
                        return false;
                    }
                    fwUpdater.appcast = appcast;
                    return fwUpdater.HasNewerVersion;
                }, (appcast) => string.Empty,(appcast) => {
                    fwUpdater.appcast = appcast;
                    //To avoid firmware update failed if there is a dialog showing in front of UpdateForm, Logo Bar won't respond   
                    appUpdater.CloseUpdatesForm();
                    fwUpdater.ShowMainForm(false, null);
                });
            });
        }

        internal async Task CheckFirmwareUpdates(Action<bool> callback)
        {
            FirmwareUpdater fwUpdater = null;
            await Task.Run(() =>
            {
                fwUpdater = FirmwareUpdater.Instance;
                fwUpdater.Reset();
                // Checks only the first scanned device; with no devices, the callback gets false
                // and no update check runs.
                if (devices != null && devices.Count > 0)
                {
                    var dev = devices[0];
                    fwUpdater.SetFirmwareVersions("fw1092", dev.FirmwareVersion);
                    // Unlike CheckUpdates, CurrentVersion is set here to the formatted version
                    // string instead of the raw value.
                    fwUpdater.CurrentVersion = AppResources.FormatFirmwareVersion("fw1092", dev.FirmwareVersion);
                    fwUpdater.CheckAllUpdates(callback);
                }
                else
                {
                    callback(false);     
                }
    
            });
        }
        internal void ShowCheckingFWDialog()
        {
            FirmwareUpdater fwUpdater = FirmwareUpdater.Instance;
            fwUpdater.ShowUpdatesForm("checking", null);
        }

        

        internal async Task OpenDiskManagement()
        {


            // Process.Start runs on a worker thread, so launching Disk Management does not block
            // the caller.
            await Task.Run(delegate {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "diskmgmt.msc";
                psi.WindowStyle = ProcessWindowStyle.Maximized;
                Process.Start(psi);
            });
        }

        internal async Task OpenUrl(string url)
        {
            await Task.Run(delegate {
                // The URL is passed straight to Process.Start without any checks.
                Process.Start(url);
            });
        }

        internal void QuitApp()
        {
            Application.Exit();
        }

        internal static bool IsValidRAIDSetName(string name)
        {
            // Accepts lengths from 1 to RAIDSET_NAME_MAX_LEN with none of INVALID_CHARS. A
            // rejected name raises ArgumentException, which is logged and turned into false.
            StringValidator validator = new StringValidator(1, AppConstant.RAIDSET_NAME_MAX_LEN, AppConstant.INVALID_CHARS);
            try
            {
                validator.Validate(name);
            }
            catch(ArgumentException ex)
            {

                Console.WriteLine("Error: {0}", ex.Message);
                return false;
            }
            return true;
        }

        internal static string TrimRAIDSetName(string name)
        {
            // Truncates before trimming, so a name with trailing spaces can end up shorter than
            // the limit. A blank result falls back to DEFAULT_RAIDSET_NAME, and a null name
            // throws.
            if (name.Length > AppConstant.RAIDSET_NAME_MAX_LEN)
            {
                name = name.Substring(0, AppConstant.RAIDSET_NAME_MAX_LEN);
            }
            name = name.Trim();
            if (string.IsNullOrEmpty(name))
            {
                name = AppConstant.DEFAULT_RAIDSET_NAME;
            }
            return name;
        }


        internal static bool IsDiskConnected(IDisk disk)
        {
            // Any status other than 2 (failed) or 3 (removed) counts as connected.
            uint DISK_STATUS_FAILED = 2;
            uint DISK_STATUS_REMOVED = 3;
            return disk.Status != DISK_STATUS_FAILED && disk.Status != DISK_STATUS_REMOVED;
        }
    }
}
