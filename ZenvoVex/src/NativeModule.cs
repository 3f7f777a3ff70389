/*
 * These static helpers drive the enclosures. EnumDevice fills an unmanaged table of up to eight
 * devices by reading each found path's identify page through SendCommand. Callers build a
 * cmdPacket with a Setup method, then pass it with a data buffer to SendCommand, which copies in
 * both directions. Strings in the table are integer handles into a locked dictionary, so a handle
 * must be released with destructor before it is reassigned or dropped. GetCrc32 uses a table built
 * once when the type is initialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Stubs;

/// <summary>
/// The functions of ZenvoVex's native module: the device table that EnumDevice fills, the
/// command packets and what hands them to the enclosure, strings, memory and CRC-32.
/// </summary>
internal static unsafe class NativeModule
{
    internal const int MAX_DEVICES = 8;

    // Command blocks: byte 0 the direction, byte 1 the page or the command.
    internal const byte OP_READ = 0xE0;
    internal const byte OP_WRITE = 0xE1;
    internal const byte PAGE_IDENTIFY = 0x00;
    internal const byte PAGE_CAPACITY = 0x01;
    internal const byte PAGE_RAID = 0x02;
    internal const byte PAGE_PORTS = 0x03;
    internal const byte CMD_SET_MODE = 0x10;
    internal const byte CMD_REBUILD = 0x11;
    internal const byte CMD_WRITE_FIRMWARE = 0x12;
    internal const byte CMD_UPDATE_FIRMWARE = 0x13;
    internal const byte CMD_RECONNECT = 0x1F;
    /// <summary>
    /// The identify page holds the hardware id in bytes 0–3, chip in 4, port in 5, firmware in
    /// 6–13, name in 14–45 and serial in 46–65.
    /// </summary>
    internal const int IDENTIFY_LENGTH = 96;

    /// <summary>
    /// The table is allocated once and never resized. numDevices counts its filled entries from
    /// index 0.
    /// </summary>
    internal static DEVICE_TABLE_* deviceTable = NewDeviceTable();
    internal static int numDevices;

    /// <summary>
    /// Handles start at 1 and are never reused, so 0 always means no string.
    /// </summary>
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>();
    private static int nextHandle = 1;
    private static readonly uint[] crcTable = NewCrcTable();

    internal static DEVICE_TABLE_* NewDeviceTable()
    {
        // AllocHGlobal leaves memory as it was, so the table is zeroed and every string handle
        // starts at 0.
        int size = sizeof(DEVICE_TABLE_) * MAX_DEVICES;
        DEVICE_TABLE_* table = (DEVICE_TABLE_*)Marshal.AllocHGlobal(size);
        for (int i = 0; i < size; i++)
        {
            ((byte*)table)[i] = 0;
        }
        return table;
    }

    /// <summary>
    /// Fills the device table with each enclosure that answers, identified by its identify page.
    /// </summary>
    internal static void EnumDevice()
    {
        byte* identify = stackalloc byte[IDENTIFY_LENGTH];
        foreach (string path in Enclosure.Find())
        {
            // Filling continues from numDevices and stops at MAX_DEVICES, ignoring any further
            // paths.
            if (numDevices == MAX_DEVICES)
            {
                break;
            }
            DEVICE_TABLE_* device = deviceTable + numDevices;
            // The path is stored first because SendCommand reads it from the entry.
            AssignString(&device->DevicePath, path);
            cmdPacket cmd;
            SetupReadCommand(&cmd, PAGE_IDENTIFY, IDENTIFY_LENGTH);
            if (!SendCommand(device, &cmd, identify))
            {
                // If a path does not answer, its string is released and the slot is reused for the
                // next path.
                destructor(&device->DevicePath);
                continue;
            }
            // This reads two ushorts in machine byte order. On little-endian, bytes 12 34 56 78
            // give 0x34127856.
            device->HardwareId = (*(ushort*)identify << 16) | *(ushort*)(identify + 2);
            device->ChipID = identify[4];
            device->DevicePort = identify[5];
            device->FirmwareVersion = *(long*)(identify + 6);
            AssignString(&device->Name, GetAscii(identify + 14, 32));
            AssignString(&device->SerialNumber, GetAscii(identify + 46, 20));
            // DeviceNum always equals the entry's table index.
            device->DeviceNum = (byte)numDevices;
            numDevices++;
        }
    }

    internal static void SetupReadCommand(cmdPacket* cmd, byte page, uint length)
    {
        *cmd = default;
        cmd->Cdb[0] = OP_READ;
        cmd->Cdb[1] = page;
        cmd->DataLength = length;
    }

    internal static void SetupWriteCommand(cmdPacket* cmd, byte command, uint length)
    {
        *cmd = default;
        cmd->Cdb[0] = OP_WRITE;
        cmd->Cdb[1] = command;
        cmd->DataLength = length;
    }

    /// <summary>
    /// The enclosure drops off for autoReconnectTime seconds and then comes back.
    /// </summary>
    internal static void SetupReconnectCommand(cmdPacket* cmd, byte port, byte target, ushort autoReconnectTime)
    {
        // A reconnect carries no data, so a null data pointer is not read.
        SetupWriteCommand(cmd, CMD_RECONNECT, 0);
        cmd->Cdb[2] = port;
        cmd->Cdb[3] = target;
        // The time is stored high byte first. For example, 300 becomes 0x01, 0x2C.
        cmd->Cdb[4] = (byte)(autoReconnectTime >> 8);
        cmd->Cdb[5] = (byte)autoReconnectTime;
    }

    /// <summary>
    /// Hands the packet and its data to the enclosure at the device's path; read pages come
    /// back in data. False when the enclosure does not answer or refuses the command.
    /// </summary>
    internal static bool SendCommand(DEVICE_TABLE_* device, cmdPacket* cmd, byte* data)
    {
        byte[] cdb = new byte[16];
        Marshal.Copy((IntPtr)cmd->Cdb, cdb, 0, 16);
        // The buffer has DataLength bytes. For writes the caller's data goes out in it.
        byte[] buffer = new byte[cmd->DataLength];
        if (buffer.Length > 0)
        {
            Marshal.Copy((IntPtr)data, buffer, 0, buffer.Length);
        }
        if (!Enclosure.Execute(device->DevicePath.ToString(), cdb, buffer))
        {
            return false;
        }
        if (cdb[0] == OP_READ)
        {
            // Only reads copy back, so data must hold DataLength bytes.
            Marshal.Copy(buffer, 0, (IntPtr)data, buffer.Length);
        }
        return true;
    }

    internal static string GetAscii(byte* text, int length)
    {
        int end = 0;
        while (end < length && text[end] != 0)
        {
            end++;
        }
        // Reading stops at the first NUL or at length, and padding spaces are then trimmed.
        return Encoding.ASCII.GetString(text, end).Trim();
    }

    internal static string GetString(int handle)
    {
        lock (strings)
        {
            // An unknown or zero handle yields an empty string.
            return strings.TryGetValue(handle, out string value) ? value : string.Empty;
        }
    }

    internal static void AssignString(ATL.StringData* target, ATL.StringData* source)
    {
        // The copy gets its own handle, so destroying either side leaves the other intact.
        AssignString(target, source->ToString());
    }

    internal static void AssignString(ATL.StringData* target, string value)
    {
        // The old handle is released first. Each assignment issues a new handle, even for an equal
        // value.
        destructor(target);
        lock (strings)
        {
            target->Handle = nextHandle++;
            strings[target->Handle] = value;
        }
    }

    internal static void destructor(ATL.StringData* s)
    {
        lock (strings)
        {
            strings.Remove(s->Handle);
        }
        // A second call finds no entry and only writes 0 again.
        s->Handle = 0;
    }

    internal static void memcpy_s(void* dest, uint destSize, void* src, uint count)
    {
        Buffer.MemoryCopy(src, dest, destSize, count);
    }

    internal static void CopyRestoredTabInfo(CMFCRestoredTabInfo* self, CMFCRestoredTabInfo* other)
    {
        AssignString((ATL.StringData*)self, (ATL.StringData*)other);
        // Bytes 4–23 are the rest of the struct after its string.
        memcpy_s((byte*)self + 4, 20, (byte*)other + 4, 20);
    }

    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected, initial value and final xor 0xFFFFFFFF).
    /// </summary>
    internal static uint GetCrc32(byte* data, uint length)
    {
        uint crc = 0xFFFFFFFF;
        for (uint i = 0; i < length; i++)
        {
            crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
        }
        // The standard check value holds: "123456789" gives 0xCBF43926. Zero length gives 0.
        return ~crc;
    }

    private static uint[] NewCrcTable()
    {
        uint[] table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
            {
                // 0xEDB88320 is the bit-reversed form of the polynomial 0x04C11DB7.
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            table[n] = c;
        }
        return table;
    }
}
