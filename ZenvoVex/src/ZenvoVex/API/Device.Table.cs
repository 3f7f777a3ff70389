/*
 * Keeps a copy of the native device table for the UI and turns each entry into a Device.
 * NativeModule fills deviceTable and numDevices during enumeration. UpdateUiDeviceTable copies
 * those entries into uiDeviceTable and sets uiNumDevices. IdentifyDevice then sends read commands
 * whose replies land directly inside the copied entries, and GetDevices builds Device objects from
 * them through ReadDeviceTable. Every loop and the index check in Execute stop at uiNumDevices, so
 * UpdateUiDeviceTable must run before the others see the entries of a new scan.
 * InitializeDeviceTable releases and clears the native side before enumeration runs again.
 */
using System.Collections.Generic;
using GRaidConfigurator.Interface;

namespace ZenvoVex.API
{
    /// <summary>
    /// The device table that the API reads: a copy of what EnumDevice found, with the status
    /// that IdentifyDevice reads from each enclosure.
    /// </summary>
    public partial class Device
    {
        /// <summary>
        /// The Mode value at which ReadDeviceTable leaves RaidSet empty even though it still builds
        /// a RAIDSet object.
        /// </summary>
        internal const byte MODE_NO_RAID_SET = 15;
        // Seconds the enclosure stays off after a command: a mode change is back before
        // AppController rescans, a rebuild and a flash stay off long enough for the plug events.
        internal const ushort MODE_RECONNECT_TIME = 1;
        internal const ushort RECONNECT_TIME = 3;

        /// <summary>
        /// Allocated once when the class is first used and shared by every method here. Slots
        /// beyond uiNumDevices are never cleared and can still hold entries from an earlier, larger
        /// scan.
        /// </summary>
        internal static unsafe DEVICE_TABLE_* uiDeviceTable = NativeModule.NewDeviceTable();
        /// <summary>
        /// The count of valid slots in uiDeviceTable. It bounds every loop and the index check in
        /// Execute.
        /// </summary>
        internal static int uiNumDevices;

        /// <summary>
        /// Each string field is passed to NativeModule.destructor before the entry is set to
        /// default, because those fields are no longer reachable once zeroed. The method ends with
        /// numDevices at 0, so enumeration starts from an empty native table.
        /// </summary>
        internal static unsafe void InitializeDeviceTable()
        {
            for (int i = 0; i < NativeModule.numDevices; i++)
            {
                DEVICE_TABLE_* device = NativeModule.deviceTable + i;
                NativeModule.destructor(&device->DevicePath);
                NativeModule.destructor(&device->Name);
                NativeModule.destructor(&device->SerialNumber);
                *device = default;
            }
            NativeModule.numDevices = 0;
        }

        internal static unsafe void UpdateUiDeviceTable()
        {
            for (int i = 0; i < NativeModule.numDevices; i++)
            {
                // Entry i is copied into slot i, so a device keeps the same index in both tables.
                CopyDeviceTable(NativeModule.deviceTable + i, uiDeviceTable + i, true, true, true);
            }
            // The count follows the latest scan. A scan that found fewer devices hides the
            // leftover slots instead of clearing them.
            uiNumDevices = NativeModule.numDevices;
        }

        /// <summary>
        /// Reads the RAID and port status of each enclosure in the table, and with identifyAll
        /// its capacity too.
        /// </summary>
        internal static unsafe void IdentifyDevice(bool identifyAll)
        {
            for (int i = 0; i < uiNumDevices; i++)
            {
                DEVICE_TABLE_* device = uiDeviceTable + i;
                // ReadPage writes the raw reply over the entry itself, starting at the given byte
                // offset, so the layout of DEVICE_TABLE_ must match these offsets and lengths. If
                // the capacity read fails, DeviceSizeGB keeps its earlier value.
                if (identifyAll && ReadPage(device, NativeModule.PAGE_CAPACITY, 33, 72))
                {
                    // Shifting by 30 divides by 2^30 and drops the remainder: a VolumeCapacity of
                    // 4,000,787,030,016 gives 3726. The ushort cast keeps only the low 16 bits, so
                    // a quotient of 65536 or more wraps around.
                    device->DeviceSizeGB = (ushort)(device->VolumeCapacity >> 30);
                }
                // The RAID page covers bytes 105 to 268, and the ports page starts right after it
                // at 269 and runs for 384 bytes. Because of the short-circuit &&, the ports page
                // is read only if the RAID page read succeeds. The status is recomputed only when
                // both reads succeed; otherwise VolumeStatus stays as it was.
                if (ReadPage(device, NativeModule.PAGE_RAID, 105, 164) && ReadPage(device, NativeModule.PAGE_PORTS, 269, 384))
                {
                    int numPhysicalDisks = 0;
                    for (int port = 0; port < device->NumPorts; port++)
                    {
                        // Ports is the first element of an inline array of port records. Taking
                        // its address and indexing walks through the first NumPorts records.
                        numPhysicalDisks += (&device->Ports)[port].Attached;
                    }
                    // The recomputed status replaces the one just read from the RAID page. That
                    // value is also passed in as an argument.
                    device->VolumeStatus = GetRAIDStatus(device->Mode, device->VolumeStatus, &device->Ports, device->NumRaidDisks, numPhysicalDisks);
                }
            }
        }

        /// <summary>
        /// The command packet lives on the stack and is used only during the call. The reply buffer
        /// is a pointer into the table entry, so a successful read updates the entry's fields in
        /// place.
        /// </summary>
        private static unsafe bool ReadPage(DEVICE_TABLE_* device, byte page, int offset, uint length)
        {
            cmdPacket cmd;
            NativeModule.SetupReadCommand(&cmd, page, length);
            return NativeModule.SendCommand(device, &cmd, (byte*)device + offset);
        }

        /// <summary>
        /// Each Device is a separate snapshot of its slot. A later IdentifyDevice does not change
        /// objects that were already returned.
        /// </summary>
        internal static unsafe List<IDevice> GetDevices()
        {
            List<IDevice> devices = new List<IDevice>();
            for (int i = 0; i < uiNumDevices; i++)
            {
                Device device = new Device();
                device.ReadDeviceTable(uiDeviceTable + i);
                devices.Add(device);
            }
            return devices;
        }

        /// <summary>
        /// Sends the command, with its data, to the enclosure at deviceNum in the table.
        /// </summary>
        internal static unsafe bool Execute(int deviceNum, cmdPacket* cmd, byte* data)
        {
            // The index is checked before the pointer arithmetic. For example, deviceNum 2 with
            // uiNumDevices 2 returns false without sending anything.
            return deviceNum >= 0 && deviceNum < uiNumDevices && NativeModule.SendCommand(uiDeviceTable + deviceNum, cmd, data);
        }

        /// <summary>
        /// Sends the command and then the reconnect that makes the enclosure apply it.
        /// </summary>
        internal static unsafe bool ExecuteAndReconnect(int deviceNum, cmdPacket* cmd, byte* data, ushort reconnectTime)
        {
            cmdPacket reconnect;
            // The reconnect packet is prepared up front. Callers pass either MODE_RECONNECT_TIME
            // or RECONNECT_TIME as reconnectTime.
            Reconnect(&reconnect, reconnectTime);
            // The reconnect is sent only if the command succeeds. The result is false if either
            // send fails.
            return Execute(deviceNum, cmd, data) && Execute(deviceNum, &reconnect, null);
        }

        internal unsafe void ReadDeviceTable(DEVICE_TABLE_* device)
        {
            DevicePath = device->DevicePath.ToString();
            Name = device->Name.ToString();
            SerialNumber = device->SerialNumber.ToString();
            // HardwareId packs two 16-bit values: 0x12345678 gives VendorID 0x1234 and DeviceID
            // 0x5678.
            VendorID = (ushort)(device->HardwareId >> 16);
            DeviceID = (ushort)device->HardwareId;
            ChipID = device->ChipID;
            DevicePort = device->DevicePort;
            DeviceNum = device->DeviceNum;
            DeviceSize_GB = device->DeviceSizeGB;
            // X16 pads with zeros to 16 uppercase hex digits, so 0x1401030000000000 becomes
            // "1401030000000000".
            FirmwareVersion = device->FirmwareVersion.ToString("X16");
            Mode = device->Mode;

            RAIDSet raidSet = new RAIDSet();
            raidSet.Mode = device->Mode;
            raidSet.Name = NativeModule.GetAscii(device->RaidSetName, DEVICE_TABLE_.NAME_LENGTH);
            raidSet.Status = device->VolumeStatus;
            raidSet.Volumes = device->Volumes;
            raidSet.VHDDReason = device->VHDDReason;
            raidSet.Degraded = device->VolumeStatus == 1 || device->VolumeStatus == 17;
            raidSet.RebuildProgress = device->RebuildProgress;
            raidSet.Disks = new List<IDisk>();

            Disks = new List<IDisk>();
            for (int port = 0; port < device->NumPorts; port++)
            {
                // The same inline-array indexing as in IdentifyDevice.
                _PORT_STATUS* status = &device->Ports + port;
                Disk disk = new Disk();
                // The model and serial fields are fixed-width ASCII of 40 and 20 bytes.
                disk.ModelNumber = NativeModule.GetAscii(status->Model, 40);
                disk.SerialNumber = NativeModule.GetAscii(status->Serial, 20);
                disk.Capacity = status->Capacity;
                disk.Status = status->Status;
                disk.DiskType = status->DiskType;
                disk.Order = (uint)GetSlotNumber(port);
                Disks.Add(disk);
                // Every port produces a Disk in Disks. Members of the set are the same Disk
                // objects, also added to raidSet.Disks.
                if (status->InRaidSet != 0)
                {
                    raidSet.Disks.Add(disk);
                }
            }
            NumDisks = (byte)Disks.Count;
            RaidSet = new List<IRAIDSet>();
            // When Mode is MODE_NO_RAID_SET, the RAIDSet built above is dropped and RaidSet stays
            // empty.
            if (device->Mode != MODE_NO_RAID_SET)
            {
                RaidSet.Add(raidSet);
            }
        }
    }
}
