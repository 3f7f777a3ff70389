/*
 * Holds one enclosure's identity, mode, disk count, RAID sets and disks, and provides the static
 * steps the API uses to scan for enclosures, map disk slots to ports, copy native device-table
 * entries and work out a RAID status byte. Lookups by index never return null: an index past the
 * end gives a fresh empty Disk or RAIDSet. Both the disk count and the rebuild check read only the
 * first RAID set.
 */
using System;
using System.Collections.Generic;
using GRaidConfigurator.Interface;
using System.Runtime.InteropServices;

namespace ZenvoVex.API
{
    public partial class Device : IDevice, IDisposable
    {
        private byte _chipID = 0;
        public virtual byte ChipID
        {
            get { return _chipID; }
            set { _chipID = value; }
        }

        private byte _devicePort;
        public virtual byte DevicePort
        {
            get { return _devicePort; }
            set { _devicePort = value; }
        }

        private ushort _vendorID;
        public virtual ushort VendorID
        {
            get { return _vendorID; }
            set { _vendorID = value; }
        }

        private ushort _deviceID;
        public virtual ushort DeviceID
        {
            get { return _deviceID; }
            set { _deviceID = value; }
        }

        private string _firmwareVersion;
        public virtual string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { _firmwareVersion = value; }
        }

        private string _serialNumber;
        public virtual string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        private ushort _deviceSizeGB;
        public virtual ushort DeviceSize_GB
        {
            get { return _deviceSizeGB; }
            set { _deviceSizeGB = value; }
        }

        private string _devicePath;
        public virtual string DevicePath
        {
            get { return _devicePath; }
            set { _devicePath = value; }
        }

        private string _name;
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private byte _mode = 0;
        public virtual byte Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        private byte _numDisks;
        public virtual byte NumDisks
        {
            get { return _numDisks; }
            set { _numDisks = value; }
        }

        private byte _deviceNum;
        public virtual byte DeviceNum
        {
            get { return _deviceNum; }
            set { _deviceNum = value; }
        }

        private List<IRAIDSet> _raidSet;
        public virtual List<IRAIDSet> RaidSet
        {
            get { return _raidSet; }
            set { _raidSet = value; }
        }

        private List<IDisk> _disks;
        public virtual List<IDisk> Disks
        {
            get { return _disks; }
            set { _disks = value; }
        }

        /// <summary>
        /// Lists start empty rather than null so the Count checks in the lookups below work before
        /// any table has been read.
        /// </summary>
        public Device()
        {
            this.RaidSet = new List<IRAIDSet>();
            this.Disks = new List<IDisk>();
            this.Mode = 0;
            this.NumDisks = 0;
        }

        private void ReleaseResources()
        {
        }

        /// <summary>
        /// Returns a new empty Disk when ndx is at or past the end, e.g. index 2 with two disks, so
        /// callers need not check for null.
        /// </summary>
        public virtual IDisk GetDiskByIndex(int ndx)
        {
            if (this.Disks.Count > ndx)
            {
                return this.Disks[ndx];
            }
            return new Disk();
        }

        public virtual IRAIDSet GetRAIDSetByIndex(int ndx)
        {
            if (this.RaidSet.Count > ndx)
            {
                return this.RaidSet[ndx];
            }
            return new RAIDSet();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsRebuildInProcess()
        {
            // A rebuild counts as running only when at least one RAID set exists and the first has
            // Status 2; later sets are never checked.
            return this.RaidSet.Count > 0 && this.RaidSet[0].Status == 2;
        }

        public virtual int GetNumDisks()
        {
            // While rebuilding, the count comes from the first set's disk list instead of
            // NumDisks.
            if (this.IsRebuildInProcess())
            {
                return this.RaidSet[0].Disks.Count;
            }
            else
            {
                return this.NumDisks;
            }
        }

        internal static void ScanDevices()
        {
            // The table is initialized before native enumeration, then the UI table is updated
            // before IdentifyDevice(true); a status refresh calls IdentifyDevice(false) alone.
            Device.InitializeDeviceTable();
            NativeModule.EnumDevice();
            Device.UpdateUiDeviceTable();
            Device.IdentifyDevice(true);
        }

        /// <summary>
        /// Ports count from 0 and slots from 1: port 0 is slot 1, port 1 slot 2, port 4 slot 5.
        /// </summary>
        internal static int GetSlotNumber(int portNum)
        {
            switch (portNum)
            {
                case 0: return 1;
                case 1: return 2;
                default: return portNum + 1;
            }
        }

        internal static int GetPortNumber(int slotNum)
        {
            // Inverse of GetSlotNumber for slots 1 and up (slot 5 gives port 4); zero or negative
            // slots give port 0 instead of a negative port.
            if (slotNum <= 0)
            {
                return 0;
            }
            switch (slotNum)
            {
                case 1: return 0;
                case 2: return 1;
                default: return slotNum - 1;
            }
        }

        /// <summary>
        /// Prepares cmd through SetupReconnectCommand, passing autoReconnectTime with both other
        /// arguments at 255.
        /// </summary>
        internal static unsafe void Reconnect(cmdPacket* cmd, ushort autoReconnectTime)
        {
            NativeModule.SetupReconnectCommand(cmd, 255, 0xff, autoReconnectTime);
        }

        /// <summary>
        /// Copies an entry field by field at fixed byte offsets, strings through AssignString and
        /// fixed fields directly; the three trailing blocks (72 bytes at 33, 164 at 105, 384 at
        /// 269) are copied only when their flag is set, so the target keeps its own blocks
        /// otherwise.
        /// </summary>
        internal static unsafe void CopyDeviceTable(DEVICE_TABLE_* s_device, DEVICE_TABLE_* t_device, [MarshalAs(UnmanagedType.U1)] bool copyCapaStatus, [MarshalAs(UnmanagedType.U1)] bool copyRaidStatus, [MarshalAs(UnmanagedType.U1)] bool copyDiskStatus)
        {
            NativeModule.AssignString((ATL.StringData*)t_device, (ATL.StringData*)s_device);
            NativeModule.AssignString((ATL.StringData*)((nint)t_device + 4), (ATL.StringData*)((nint)s_device + 4));
            *((long*)((nint)t_device + 8)) = *((long*)((nint)s_device + 8));
            *((byte*)((nint)t_device + 16)) = *((byte*)((nint)s_device + 16));
            *((byte*)((nint)t_device + 17)) = *((byte*)((nint)s_device + 17));
            *((byte*)((nint)t_device + 18)) = *((byte*)((nint)s_device + 18));
            *((short*)((nint)t_device + 19)) = *((short*)((nint)s_device + 19));
            NativeModule.AssignString((ATL.StringData*)((nint)t_device + 29), (ATL.StringData*)((nint)s_device + 29));
            *((long*)((nint)t_device + 21)) = *((long*)((nint)s_device + 21));
            if (copyCapaStatus)
            {
                NativeModule.memcpy_s((void*)((nint)t_device + 33), 72, (void*)((nint)s_device + 33), 72);
            }
            if (copyRaidStatus)
            {
                NativeModule.memcpy_s((void*)((nint)t_device + 105), 164, (void*)((nint)s_device + 105), 164);
            }
            if (copyDiskStatus)
            {
                NativeModule.memcpy_s((void*)((nint)t_device + 269), 384, (void*)((nint)s_device + 269), 384);
            }
        }

        private static unsafe byte GetRAIDStatus(byte Mode, byte volumeStatus, _PORT_STATUS* portStatus, int numRaidDisks, int numPhysicalDisks)
        {
            // Any nonzero volumeStatus is returned unchanged; only a zero status is refined.
            if (volumeStatus == 0)
            {
                // With no RAID set, a zero status becomes 255.
                if (Mode == MODE_NO_RAID_SET)
                {
                    volumeStatus = 255;
                }
                else if (Mode == 2)
                {
                    // Checks three port-status entries 76 bytes apart; if any has first byte 3 and
                    // second byte 0, the status becomes 17.
                    if ((((*((byte*)portStatus) == 3) && (*((byte*)((nint)portStatus + 1)) == 0)) || ((*((byte*)((nint)portStatus + 76)) == 3) && (*((byte*)((nint)portStatus + 77)) == 0))) || ((*((byte*)((nint)portStatus + 152)) == 3) && (*((byte*)((nint)portStatus + 153)) == 0)))
                    {
                        volumeStatus = 17;
                    }
                    else
                    {
                        // Otherwise the status becomes 1 when the set's disk count differs from
                        // the physical count, e.g. 2 of 3, and stays 0 when they match.
                        volumeStatus = (byte)((numRaidDisks == numPhysicalDisks) ? volumeStatus : 1);
                    }
                }
            }
            return volumeStatus;
        }

        /// <summary>
        /// Only the disposing path releases anything; a call with false does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
