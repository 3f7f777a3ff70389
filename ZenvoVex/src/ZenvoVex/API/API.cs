/*
 * Static entry points through which the configurator scans enclosures, changes RAID mode, starts
 * rebuilds, refreshes status and updates firmware. Every call that reaches the hardware holds the
 * shared m_lock, which Firmware also takes, so scans, mode changes, rebuilds, status reads and
 * firmware writes never interleave. Mode and rebuild commands carry the RAID set name as a
 * fixed-length, zero-padded ASCII payload and finish by reconnecting the enclosure.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using GRaidConfigurator.Interface;

namespace ZenvoVex.API
{
    public delegate void CompleteCallback();
    public delegate void ErrorCallback(string message);
    public delegate void ProgressCallback(int percentCompleted);

    public class API
    {
        public static object m_lock = new object();

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool UpdateFirmware(int deviceNum, string filename, string fwType, ProgressCallback onProgress, ErrorCallback onMessage, CompleteCallback onComplete)
        {
            // Only the "fw1092" type is handled; any other value returns false without calling any
            // callback.
            if (fwType == "fw1092")
            {
                return Firmware.Update1092R(deviceNum, filename, onProgress, onMessage, onComplete);
            }
            return false;
        }

        public static List<IDevice> ScanForDevices()
        {
            lock (m_lock)
            {
                Device.ScanDevices();
                return Device.GetDevices();
            }
        }

        /// <summary>
        /// Mode 1 makes a RAID 0 set, 2 a RAID 1 set and 0 individual disks, named raidsetName.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ChangeMode(int deviceNum, byte mode, string raidsetName, int numDisks)
        {
            // The data length is NAME_LENGTH because the set name travels as the payload; numDisks
            // keeps only its low byte, so 300 would send 44.
            cmdPacket cmd;
            NativeModule.SetupWriteCommand(&cmd, NativeModule.CMD_SET_MODE, DEVICE_TABLE_.NAME_LENGTH);
            cmd.Cdb[2] = mode;
            cmd.Cdb[3] = (byte)numDisks;
            return SendWithName(deviceNum, &cmd, raidsetName, Device.MODE_RECONNECT_TIME);
        }

        /// <summary>
        /// Rebuilds the RAID set from the disk in slot sourceDiskId onto the one in targetDiskId.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool StartRebuild(int deviceNum, string raidsetName, int numDisks, int sourceDiskId, int targetDiskId)
        {
            cmdPacket cmd;
            NativeModule.SetupWriteCommand(&cmd, NativeModule.CMD_REBUILD, DEVICE_TABLE_.NAME_LENGTH);
            // Callers pass slot numbers but the command takes ports, so slot 3 goes out as port 2
            // and a slot of 0 or less as port 0.
            cmd.Cdb[2] = (byte)Device.GetPortNumber(sourceDiskId);
            cmd.Cdb[3] = (byte)Device.GetPortNumber(targetDiskId);
            cmd.Cdb[4] = (byte)numDisks;
            return SendWithName(deviceNum, &cmd, raidsetName, Device.RECONNECT_TIME);
        }

        private static unsafe bool SendWithName(int deviceNum, cmdPacket* cmd, string raidsetName, ushort reconnectTime)
        {
            byte* name = stackalloc byte[DEVICE_TABLE_.NAME_LENGTH];
            // A null name becomes all zeros; longer names are cut at NAME_LENGTH bytes and shorter
            // ones zero-padded, and characters outside ASCII are encoded as '?'.
            byte[] ascii = Encoding.ASCII.GetBytes(raidsetName ?? string.Empty);
            for (int i = 0; i < DEVICE_TABLE_.NAME_LENGTH; i++)
            {
                name[i] = i < ascii.Length ? ascii[i] : (byte)0;
            }
            lock (m_lock)
            {
                return Device.ExecuteAndReconnect(deviceNum, cmd, name, reconnectTime);
            }
        }

        /// <summary>
        /// Reads each enclosure's RAID and disk status again into the devices of the last scan.
        /// </summary>
        public static unsafe void CheckDeviceStatus(List<IDevice> devices)
        {
            lock (m_lock)
            {
                // IdentifyDevice(false) runs before any entry is read; devices that are not Device
                // instances, or whose DeviceNum is not below uiNumDevices, are skipped and keep
                // their old values.
                Device.IdentifyDevice(false);
                foreach (IDevice device in devices)
                {
                    if (device is Device dev && dev.DeviceNum < Device.uiNumDevices)
                    {
                        dev.ReadDeviceTable(Device.uiDeviceTable + dev.DeviceNum);
                    }
                }
            }
        }
    }
}
