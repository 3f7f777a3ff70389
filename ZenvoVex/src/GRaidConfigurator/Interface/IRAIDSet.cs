/*
 * Settable record of one RAID set: mode, member disks, volume count, status, degraded flag and
 * rebuild progress; Degraded crosses interop as one byte in both directions.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace GRaidConfigurator.Interface
{
    public interface IRAIDSet
    {
        byte Mode { get; set; }
        System.Collections.Generic.List<IDisk> Disks { get; set; }
        byte Volumes { get; set; }
        byte VHDDReason { get; set; }
        string Name { get; set; }
        byte Status { get; set; }
        bool Degraded
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }
        double RebuildProgress { get; set; }        
    }
}
