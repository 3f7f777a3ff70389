/*
 * Data holder for one physical disk; every property is a settable virtual with no checks. A new
 * Disk has null strings and zero numbers, and Device.GetDiskByIndex returns such an empty Disk for
 * an index past the end, so by values alone a placeholder cannot be told from a real disk whose
 * fields are all zero.
 */
using GRaidConfigurator.Interface;

namespace ZenvoVex.API
{
    public class Disk : IDisk
    {
        private string _modelNumber;
        public virtual string ModelNumber
        {
            get { return _modelNumber; }
            set
            {
                _modelNumber = value;
            }
        }

        private string _serialNumber;
        public virtual string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
            }
        }

        /// <summary>
        /// Defaults to 0, the value an empty placeholder Disk reports.
        /// </summary>
        private uint _order = 0;
        public virtual uint Order
        {
            get { return _order; }
            set
            {
                _order = value;
            }
        }

        private uint _diskType = 0;
        public virtual uint DiskType
        {
            get { return _diskType; }
            set
            {
                _diskType = value;
            }
        }

        private uint _status = 0;
        public virtual uint Status
        {
            get { return _status; }
            set
            {
                _status = value;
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

        private ulong _capacity = 0;
        public virtual ulong Capacity
        {
            get { return _capacity; }
            set
            {
                _capacity = value;
            }
        }
    }
}
