using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using GRaidConfigurator.Interface;
using Xunit;
using ZenvoVex.API;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A copy of the sample enclosure in a folder of its own, which the enclosure stand-in reads
    /// through GRAID_ENCLOSURES, and firmware images made as Firmware's checks want them.
    /// </summary>
    public class TestEnclosure : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "graid-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string File;

        public TestEnclosure()
        {
            Directory.CreateDirectory(Folder);
            File = Path.Combine(Folder, "enclosure1.xml");
            System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "enclosure1.xml"), File);
            Environment.SetEnvironmentVariable("GRAID_ENCLOSURES", Folder);
            Edit(e => e.SetAttributeValue("rebuildSeconds", 4));
        }

        public void Edit(Action<XElement> change)
        {
            XElement e = XElement.Load(File);
            change(e);
            e.Save(File);
        }

        public void SetDisk(int slot, string state)
        {
            Edit(e => e.Elements("disk").First(d => (int)d.Attribute("slot") == slot).SetAttributeValue("state", state));
        }

        /// <summary>
        /// Scans until the enclosure answers again (it drops off after a command) and check holds.
        /// </summary>
        public static List<IDevice> ScanUntil(Func<List<IDevice>, bool> check, int seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            List<IDevice> devices;
            while (!check(devices = API.ScanForDevices()) && watch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(250);
            }
            return devices;
        }

        public static IDevice ScanOne()
        {
            return ScanUntil(d => d.Count == 1)[0];
        }

        /// <summary>
        /// An image with the version (12 digits) at 128, code of the given length after the
        /// 176-byte header, both CRC-32s and both checksums.
        /// </summary>
        public static unsafe byte[] MakeImage(string version, int codeLength = 70000)
        {
            byte[] image = new byte[176 + codeLength];
            for (int i = 176; i < image.Length; i++)
            {
                image[i] = (byte)(i * 31 + 7);
            }
            BitConverter.GetBytes(ulong.Parse(version.PadRight(16, '0'), System.Globalization.NumberStyles.HexNumber)).CopyTo(image, 128);
            SetBigEndian(image, 148, (uint)codeLength);
            fixed (byte* code = &image[176])
            {
                SetBigEndian(image, 152, NativeModule.GetCrc32(code, (uint)Math.Min(codeLength, 61440)));
                if (codeLength > 61440)
                {
                    SetBigEndian(image, 168, NativeModule.GetCrc32(code + 61440, (uint)(codeLength - 61440)));
                }
            }
            image[127] = Checksum(image, 0, 127, 126);
            image[175] = Checksum(image, 128, 174, 172);
            return image;
        }

        private static void SetBigEndian(byte[] bytes, int offset, uint value)
        {
            for (int i = 0; i < 4; i++)
            {
                bytes[offset + i] = (byte)(value >> (24 - 8 * i));
            }
        }

        // adds as Firmware does (a sum past 256 drops 256); a sum of 256 cannot be stored, so a
        // spare byte moves it
        private static byte Checksum(byte[] bytes, int from, int to, int spare)
        {
            int sum = 0;
            for (int i = from; i < to; i++)
            {
                sum += bytes[i];
                if (sum > 256)
                {
                    sum -= 256;
                }
            }
            if (sum == 256)
            {
                bytes[spare]++;
                return Checksum(bytes, from, to, spare);
            }
            return (byte)sum;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("GRAID_ENCLOSURES", null);
            Directory.Delete(Folder, true);
        }
    }
}
