/*
 * Settable record of one RAID set; all properties are virtual with no checks. Unlike Device, it
 * starts with Disks set to null, so a fresh RAIDSet, including the placeholder from
 * Device.GetRAIDSetByIndex, has no list to count until one is assigned.
 */
using System.Collections.Generic;
using GRaidConfigurator.Interface;
using System.Runtime.InteropServices;

namespace ZenvoVex.API
{
    public class RAIDSet : IRAIDSet
    {
        private byte _mode = 0;
        public virtual byte Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
            }
        }

        /// <summary>
        /// Device.GetNumDisks reads Disks.Count of the first set while a rebuild runs, so the list
        /// has to be assigned before Status is set to 2.
        /// </summary>
        private List<IDisk> _disks = null;
        public virtual List<IDisk> Disks
        {
            get { return _disks; }
            set
            {
                _disks = value;
            }
        }

        private byte _volumes = 0;
        public virtual byte Volumes
        {
            get { return _volumes; }
            set
            {
                _volumes = value;
            }
        }

        private byte _vhddReason = 0;
        public virtual byte VHDDReason
        {
            get { return _vhddReason; }
            set
            {
                _vhddReason = value;
            }
        }

        private string _name;
        public virtual string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Device.IsRebuildInProcess treats 2 on the first set as a rebuild in progress.
        /// </summary>
        private byte _status = 0;
        public virtual byte Status
        {
            get { return _status; }
            set
            {
                _status = value;
            }
        }

        private bool _degraded = false;
        public virtual bool Degraded
        {
            // Marshaled as a single byte on both get and set.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _degraded; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                _degraded = value;
            }
        }

        private double _rebuildProgress = 0;
        public virtual double RebuildProgress
        {
            get { return _rebuildProgress; }
            set
            {
                _rebuildProgress = value;
            }
        }
    }
}
