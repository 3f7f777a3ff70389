/*
 * Settable record of one physical disk: model, serial, order, type, status, name and capacity.
 */
namespace GRaidConfigurator.Interface
{
    public interface IDisk
    {
        string ModelNumber { get; set; }
        string SerialNumber { get; set; }
        uint Order { get; set; }
        uint DiskType { get; set; }
        uint Status { get; set; }
        string Name { get; set; }
        ulong Capacity { get; set; }
    }
}
