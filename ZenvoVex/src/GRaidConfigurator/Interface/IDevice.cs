/*
 * Describes one RAID enclosure as callers see it: identity fields, current mode, disk count, and
 * lists of RAID sets and disks, with lookups by index and a rebuild check. The U1 attribute makes
 * the bool result cross interop as a single byte.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GRaidConfigurator.Interface
{
    public interface IDevice
    {
        byte ChipID { get; set; }
        byte DevicePort { get; set; }
        ushort VendorID { get; set; }
        ushort DeviceID { get; set; }
        string FirmwareVersion { get; set; }
        string SerialNumber { get; set; }
        ushort DeviceSize_GB { get; set; }
        string DevicePath { get; set; }
        string Name { get; set; }
        byte Mode { get; set; }
        byte NumDisks { get; set; }
        byte DeviceNum { get; set; }
        System.Collections.Generic.List<IRAIDSet> RaidSet { get; set; }
        System.Collections.Generic.List<IDisk> Disks { get; set; }
        int GetNumDisks();
        IDisk GetDiskByIndex(int ndx);
        IRAIDSet GetRAIDSetByIndex(int ndx);
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsRebuildInProcess();
    }
}
