/*
 * Validates a firmware image file and writes it to an enclosure. The 176-byte header carries a
 * code length at bytes 148-151, two additive checksums and one or two CRC values from
 * NativeModule.GetCrc32, all checked before anything is sent. The whole file then goes out in
 * 4096-byte chunks tagged with their big-endian offsets, followed by an update command carrying
 * the total length, which also reconnects the enclosure.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZenvoVex.API
{
    public class Firmware
    {
        private const int HEADER_LENGTH = 176;
        private const int CHUNK_LENGTH = 4096;

        /// <summary>
        /// Checks the image in filename and writes it to the enclosure, then reconnects it so the
        /// new firmware runs. A missing, incomplete or damaged image is refused through onMessage.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe static bool Update1092R(int deviceNum, string filename, ProgressCallback onProgress, ErrorCallback onMessage, CompleteCallback onComplete)
        {
            byte[] image;
            try
            {
                image = File.ReadAllBytes(filename);
            }
            catch (Exception e)
            {
                onMessage?.Invoke(e.Message);
                return false;
            }
            // The header plus the big-endian code length at bytes 148-151 must fit in the file: a
            // length of 70000 needs at least 70176 bytes. The long cast keeps a huge length from
            // wrapping.
            if (image.Length < HEADER_LENGTH || HEADER_LENGTH + (long)((uint)image[148] << 24 | (uint)image[149] << 16 | (uint)image[150] << 8 | image[151]) > image.Length)
            {
                onMessage?.Invoke("The firmware image is incomplete.");
                return false;
            }
            // Pins the array so the raw pointers given to the checks and to Device.Execute stay
            // valid throughout.
            fixed (byte* buffer = image)
            {
                if (!checkConfigTable(buffer))
                {
                    onMessage?.Invoke("The firmware image's configuration table is damaged.");
                    return false;
                }
                if (!checkFirmwareStructure(buffer))
                {
                    onMessage?.Invoke("The firmware image is damaged.");
                    return false;
                }

                // Held across all chunks and the final command, so no other command reaches the
                // enclosure mid-update.
                lock (API.m_lock)
                {
                    cmdPacket cmd;
                    // A 10000-byte image goes out as 4096, 4096 and 1808 bytes at offsets 0, 4096
                    // and 8192, reporting progress 0, 40 and 81, then 100 at the end.
                    for (int offset = 0; offset < image.Length; offset += CHUNK_LENGTH)
                    {
                        NativeModule.SetupWriteCommand(&cmd, NativeModule.CMD_WRITE_FIRMWARE, (uint)Math.Min(CHUNK_LENGTH, image.Length - offset));
                        SetBigEndian(cmd.Cdb + 2, (uint)offset);
                        if (!Device.Execute(deviceNum, &cmd, buffer + offset))
                        {
                            onMessage?.Invoke("The enclosure did not take the firmware.");
                            return false;
                        }
                        onProgress?.Invoke(offset * 100 / image.Length);
                    }
                    NativeModule.SetupWriteCommand(&cmd, NativeModule.CMD_UPDATE_FIRMWARE, 0);
                    SetBigEndian(cmd.Cdb + 2, (uint)image.Length);
                    // The final command carries no data; its CDB holds the image length, and it is
                    // sent with no name.
                    if (!Device.ExecuteAndReconnect(deviceNum, &cmd, null, Device.RECONNECT_TIME))
                    {
                        onMessage?.Invoke("The enclosure did not take the firmware.");
                        return false;
                    }
                }
            }
            onProgress?.Invoke(100);
            onComplete?.Invoke();
            return true;
        }

        private unsafe static void SetBigEndian(byte* target, uint value)
        {
            // Most significant byte first: 73728 (0x00012000) becomes 00 01 20 00.
            for (int i = 0; i < 4; i++)
            {
                target[i] = (byte)(value >> (24 - 8 * i));
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe static bool checkConfigTable(byte *tempBuffer)
        {
            ushort checksum = 0;
            int index = 0;
            do
            {
                checksum = (ushort)(tempBuffer[index] + checksum);
                // Running sum of bytes 0 to 126 that drops by 256 whenever it passes 256, e.g. 200
                // then 100 gives 44; it must equal byte 127.
                if (checksum > 256u)
                {
                    checksum = (ushort)(checksum - 256u);
                }
                index++;
            }
            while (index < 127);
            return checksum == tempBuffer[127];
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe static bool checkFirmwareStructure(byte *tempBuffer)
        {
            ushort checksum = 0;
            // Same running sum over bytes 128 to 173, checked against byte 175.
            for (int index = 128; index < 174; index++)
            {
                checksum = (ushort)(tempBuffer[index] + checksum);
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
            // The first CRC covers at most 61440 code bytes starting right after the header.
            uint firstLength = codeLength < 61440u ? codeLength : 61440u;

            uint crc = NativeModule.GetCrc32(tempBuffer + HEADER_LENGTH, firstLength);
            byte* storedCrc = tempBuffer + 155;
            // The stored CRC is big-endian in bytes 152-155, so the check walks from byte 155, the
            // low byte, down to 152.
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

            // 61616 is the header plus the first 61440 code bytes; with a code length of 70000
            // this second CRC covers 8560 bytes and is stored big-endian in bytes 168-171.
            crc = NativeModule.GetCrc32(tempBuffer + 61616, codeLength - 61440u);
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
