using System.Runtime.InteropServices;

// The native module's types. DEVICE_TABLE_ is one enclosure's entry, as Device.CopyDeviceTable
// copies it; the status blocks keep the layout in which the enclosure reports them.

namespace ATL
{
    /// <summary>
    /// A string slot of 4 bytes: it holds a handle into NativeModule's string table, which
    /// NativeModule.AssignString fills and NativeModule.destructor frees; 0 is the empty string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct StringData
    {
        public int Handle;

        public override string ToString()
        {
            return NativeModule.GetString(Handle);
        }
    }
}

/// <summary>
/// A command for the enclosure: a 16-byte command block and the length of the data that goes
/// with it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal unsafe struct cmdPacket
{
    public fixed byte Cdb[16];
    public uint DataLength;
}

/// <summary>
/// One slot of the enclosure, 76 bytes, as the enclosure reports it.
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 1, Size = 76)]
internal unsafe struct _PORT_STATUS
{
    [FieldOffset(0)] public byte Status;      // as Disk.Status: 0 good, 1 rebuilding, 2 failed, 3 removed
    [FieldOffset(1)] public byte Attached;    // 1 while a disk answers in the slot
    [FieldOffset(2)] public byte InRaidSet;   // 1 for a member of the RAID set
    [FieldOffset(3)] public byte DiskType;
    [FieldOffset(4)] public ulong Capacity;   // bytes
    [FieldOffset(12)] public fixed byte Model[40];
    [FieldOffset(52)] public fixed byte Serial[20];
}

/// <summary>
/// One enclosure's entry: strings at 0, 4 and 29, status blocks at 33 (capacity, 72 bytes),
/// 105 (RAID set, 164 bytes) and 269 (ports, 384 bytes).
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 1, Size = 653)]
internal unsafe struct DEVICE_TABLE_
{
    public const int NAME_LENGTH = 16;

    [FieldOffset(0)] public ATL.StringData DevicePath;
    [FieldOffset(4)] public ATL.StringData Name;
    [FieldOffset(8)] public long HardwareId;          // vendor id << 16 | device id
    [FieldOffset(16)] public byte ChipID;
    [FieldOffset(17)] public byte DevicePort;
    [FieldOffset(18)] public byte DeviceNum;
    [FieldOffset(19)] public ushort DeviceSizeGB;
    [FieldOffset(21)] public long FirmwareVersion;    // 16 BCD digits
    [FieldOffset(29)] public ATL.StringData SerialNumber;

    // Capacity status
    [FieldOffset(33)] public ulong VolumeCapacity;    // bytes

    // RAID status
    [FieldOffset(105)] public byte Mode;              // 1 RAID 0, 2 RAID 1, 15 no RAID set
    [FieldOffset(106)] public byte VolumeStatus;      // 0 good, 1 degraded, 2 rebuilding, 17 member removed, 255 none
    [FieldOffset(107)] public byte NumRaidDisks;
    [FieldOffset(108)] public byte Volumes;
    [FieldOffset(109)] public byte VHDDReason;
    [FieldOffset(110)] public byte RebuildProgress;   // percent
    [FieldOffset(111)] public fixed byte RaidSetName[NAME_LENGTH];

    // Port status
    [FieldOffset(269)] public _PORT_STATUS Ports;     // five entries, 76 bytes apart
    [FieldOffset(649)] public int NumPorts;
}
