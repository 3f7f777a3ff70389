using System;
using System.Runtime.InteropServices;

namespace ZenvoVex.API
{
    public class Firmware
    {
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe static bool checkConfigTable(byte *tempBuffer)
        {
            ushort checksum = 0;
            int index = 0;
            do
            {
                checksum = (ushort)((uint)(*(byte*)(index + (nint)tempBuffer)) + (uint)checksum);
                if (checksum > 256u)
                {
                    checksum = (ushort)(checksum - 256u);
                }
                index++;
            }
            while (index < 127);
            return checksum == *(byte*)(tempBuffer + 127);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe static bool checkFirmwareStructure(byte *tempBuffer)
        {
            ushort checksum = 0;
            for (int index = 128; index < 174; index++)
            {
                checksum = (ushort)((uint)tempBuffer[index] + (uint)checksum);
                if (checksum > 256u)
                {
                    checksum = (ushort)(checksum - 256u);
                }
            }
            if (checksum != tempBuffer[175])
            {
                return false;
            }

            uint codeLength = ((((uint)tempBuffer[148] << 8) | tempBuffer[149]) << 8 | tempBuffer[150]) << 8 | tempBuffer[151];
            uint firstLength = codeLength < 61440u ? codeLength : 61440u;

            uint crc = Module1.GetCrc32(tempBuffer + 176, firstLength);
            byte* storedCrc = tempBuffer + 155;
            for (int shift = 0; shift < 32; shift += 8)
            {
                if ((byte)(crc >> shift) != *storedCrc)
                {
                    return false;
                }
                storedCrc--;
            }
            if (codeLength < 61440u)
            {
                return true;
            }

            crc = Module1.GetCrc32(tempBuffer + 61616, codeLength - 61440u);
            storedCrc = tempBuffer + 171;
            for (int shift = 0; shift < 32; shift += 8)
            {
                if ((byte)(crc >> shift) != *storedCrc)
                {
                    return false;
                }
                storedCrc--;
            }
            return true;
        }
    }
}
