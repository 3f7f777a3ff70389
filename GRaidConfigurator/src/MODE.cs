namespace GRaidConfigurator
{
    /// <summary>
    /// The ways an enclosure's disks can be set up.
    /// </summary>
    internal enum MODE
    {
        RAID0,
        RAID1,
        JBOD,
        BigSWITCH
    }
}
