// Stand-in for the RAID enclosure itself, the device that ZenvoVex talks to. Each connected
// enclosure is one XML file in the folder that the GRAID_ENCLOSURES environment variable names
// (by default "enclosures" beside the program). It answers the command blocks that ZenvoVex's
// NativeModule sends, and writes what changes back to its file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Stubs
{
    public static class Enclosure
    {
        private const string Guid = "{53f56307-b6bf-11d0-94f2-00a0c91efb8b}";
        private static readonly Dictionary<string, MemoryStream> firmwareBuffers = new Dictionary<string, MemoryStream>();
        private static readonly object fileLock = new object();

        public static string Folder
        {
            get
            {
                return Environment.GetEnvironmentVariable("GRAID_ENCLOSURES")
                    ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "enclosures");
            }
        }

        /// <summary>
        /// The device paths of the enclosures connected now: a file in the folder, unless a
        /// reconnect keeps it off until a later time.
        /// </summary>
        public static string[] Find()
        {
            if (!Directory.Exists(Folder))
            {
                return new string[0];
            }
            List<string> paths = new List<string>();
            foreach (string file in Directory.GetFiles(Folder, "*.xml").OrderBy(f => f))
            {
                XElement e = Load(file);
                if (e != null && Connected(e))
                {
                    string bus = (string)e.Attribute("bus") == "usb" ? "usbstor" : "scsi";
                    paths.Add("\\\\?\\" + bus + "#disk&ven_vendor&prod_raid#" + Path.GetFileNameWithoutExtension(file) + "#" + Guid);
                }
            }
            return paths.ToArray();
        }

        /// <summary>
        /// Carries out one command block: a read (0xE0) fills data with the page that byte 1 names,
        /// a write (0xE1) carries out the command that byte 1 names. False when the enclosure is
        /// not connected or refuses the command.
        /// </summary>
        public static bool Execute(string devicePath, byte[] cdb, byte[] data)
        {
            string[] parts = devicePath.Split('#');
            string file = parts.Length > 2 ? Path.Combine(Folder, parts[2] + ".xml") : null;
            lock (fileLock)
            {
                XElement e = file == null ? null : Load(file);
                if (e == null || !Connected(e))
                {
                    return false;
                }
                bool changed = Update(e);
                bool done = cdb[0] == 0xE0 ? Read(e, cdb[1], data) : cdb[0] == 0xE1 && Write(e, devicePath, cdb, data, ref changed);
                if (changed)
                {
                    e.Save(file);
                }
                return done;
            }
        }

        private static XElement Load(string file)
        {
            try
            {
                return XElement.Load(file);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool Connected(XElement e)
        {
            DateTime? offlineUntil = (DateTime?)e.Attribute("offlineUntil");
            return offlineUntil == null || offlineUntil <= DateTime.UtcNow;
        }

        private static List<XElement> Disks(XElement e)
        {
            return e.Elements("disk").OrderBy(d => (int)d.Attribute("slot")).ToList();
        }

        private static XElement Disk(XElement e, int port)
        {
            return Disks(e).ElementAtOrDefault(port);
        }

        private static bool IsMember(XElement disk)
        {
            return (bool?)disk.Attribute("member") ?? false;
        }

        private static string State(XElement disk)
        {
            return (string)disk.Attribute("state") ?? "good";
        }

        /// <summary>
        /// What time changes: a rebuild advances and ends, and a RAID 1 member that is not good
        /// leaves the set. True when the file has to be written back.
        /// </summary>
        private static bool Update(XElement e)
        {
            bool changed = false;
            XElement rebuild = e.Element("rebuild");
            if (rebuild != null && RebuildProgress(e) >= 100)
            {
                Disk(e, (int)rebuild.Attribute("target")).SetAttributeValue("member", true);
                rebuild.Remove();
                changed = true;
            }
            if ((string)e.Attribute("mode") == "raid1")
            {
                foreach (XElement disk in Disks(e).Where(d => IsMember(d) && State(d) != "good"))
                {
                    disk.SetAttributeValue("member", false);
                    changed = true;
                }
            }
            return changed;
        }

        private static int RebuildProgress(XElement e)
        {
            XElement rebuild = e.Element("rebuild");
            double seconds = (double?)e.Attribute("rebuildSeconds") ?? 60;
            double elapsed = (DateTime.UtcNow - (DateTime)rebuild.Attribute("started")).TotalSeconds;
            return (int)Math.Min(100, Math.Max(0, elapsed * 100 / seconds));
        }

        private static bool Read(XElement e, byte page, byte[] data)
        {
            string mode = (string)e.Attribute("mode");
            List<XElement> disks = Disks(e);
            List<XElement> members = disks.Where(IsMember).ToList();
            using (BinaryWriter w = new BinaryWriter(new MemoryStream(data)))
            {
                switch (page)
                {
                    case 0x00: // identify: ids, chip, port, firmware (BCD), name, serial
                        w.Write((ushort)(int)e.Attribute("vendorId"));
                        w.Write((ushort)(int)e.Attribute("deviceId"));
                        w.Write((byte)((int?)e.Attribute("chipId") ?? 0));
                        w.Write((byte)((int?)e.Attribute("port") ?? 0));
                        w.Write(ulong.Parse((string)e.Attribute("firmware"), NumberStyles.HexNumber));
                        WriteAscii(w, (string)e.Attribute("name"), 32);
                        WriteAscii(w, (string)e.Attribute("serial"), 20);
                        return true;
                    case 0x01: // capacity: what the host sees, in bytes
                        IEnumerable<ulong> sizes = (mode == "jbod" ? disks : members).Where(d => State(d) != "removed").Select(d => (ulong)d.Attribute("capacity"));
                        w.Write(!sizes.Any() ? 0 : mode == "raid1" ? sizes.Min() : mode == "raid0" ? sizes.Min() * (ulong)members.Count : sizes.Aggregate((a, b) => a + b));
                        return true;
                    case 0x02: // RAID set: mode, volume status, members, volumes, reason, rebuild, name
                        bool rebuilding = e.Element("rebuild") != null;
                        w.Write((byte)(mode == "raid0" ? 1 : mode == "raid1" ? 2 : 15));
                        w.Write((byte)(rebuilding ? 2 : 0));
                        w.Write((byte)members.Count);
                        w.Write((byte)(mode == "jbod" ? disks.Count : 1));
                        w.Write((byte)0);
                        w.Write((byte)(rebuilding ? RebuildProgress(e) : 0));
                        WriteAscii(w, (string)e.Attribute("raidSetName"), 16);
                        return true;
                    case 0x03: // ports: 76 bytes each, then the number of ports at 380
                        XElement rebuild = e.Element("rebuild");
                        for (int port = 0; port < disks.Count; port++)
                        {
                            XElement d = disks[port];
                            string state = State(d);
                            bool target = (int?)rebuild?.Attribute("target") == port;
                            w.Seek(port * 76, SeekOrigin.Begin);
                            w.Write((byte)(state == "failed" ? 2 : state == "removed" ? 3 : target ? 1 : 0));
                            w.Write((byte)(state == "removed" ? 0 : 1));
                            w.Write((byte)(IsMember(d) || target ? 1 : 0));
                            w.Write((byte)0);
                            w.Write(state == "removed" ? 0 : (ulong)d.Attribute("capacity"));
                            WriteAscii(w, state == "removed" ? "" : (string)d.Attribute("model"), 40);
                            WriteAscii(w, state == "removed" ? "" : (string)d.Attribute("serial"), 20);
                        }
                        w.Seek(380, SeekOrigin.Begin);
                        w.Write(disks.Count);
                        return true;
                }
            }
            return false;
        }

        private static bool Write(XElement e, string devicePath, byte[] cdb, byte[] data, ref bool changed)
        {
            List<XElement> disks = Disks(e);
            switch (cdb[1])
            {
                case 0x10: // set mode (1 RAID 0, 2 RAID 1, 0 individual disks) and the set's name
                    if (cdb[2] > 2)
                    {
                        return false;
                    }
                    e.SetAttributeValue("mode", cdb[2] == 1 ? "raid0" : cdb[2] == 2 ? "raid1" : "jbod");
                    e.SetAttributeValue("raidSetName", cdb[2] == 0 ? "" : Encoding.ASCII.GetString(data).TrimEnd('\0'));
                    e.Element("rebuild")?.Remove();
                    foreach (XElement d in disks)
                    {
                        d.SetAttributeValue("member", cdb[2] != 0 && State(d) == "good");
                    }
                    break;
                case 0x11: // rebuild the RAID 1 set from port cdb[2] onto port cdb[3]
                    XElement source = Disk(e, cdb[2]), target = Disk(e, cdb[3]);
                    if ((string)e.Attribute("mode") != "raid1" || e.Element("rebuild") != null || source == null || target == null
                        || !IsMember(source) || State(source) != "good" || IsMember(target) || State(target) != "good")
                    {
                        return false;
                    }
                    e.Add(new XElement("rebuild", new XAttribute("source", cdb[2]), new XAttribute("target", cdb[3]),
                        new XAttribute("started", DateTime.UtcNow)));
                    break;
                case 0x12: // a piece of a firmware image, at the offset in bytes 2 to 5
                    if (!firmwareBuffers.TryGetValue(devicePath, out MemoryStream image))
                    {
                        firmwareBuffers[devicePath] = image = new MemoryStream();
                    }
                    image.Position = BigEndian(cdb, 2);
                    image.Write(data, 0, data.Length);
                    return true;
                case 0x13: // run the image of the length in bytes 2 to 5; its version is at 128
                    if (!firmwareBuffers.TryGetValue(devicePath, out image) || image.Length < BigEndian(cdb, 2) || image.Length < 136)
                    {
                        return false;
                    }
                    firmwareBuffers.Remove(devicePath);
                    e.SetAttributeValue("firmware", BitConverter.ToUInt64(image.ToArray(), 128).ToString("X16"));
                    break;
                case 0x1F: // drop off for the seconds in bytes 4 and 5, then come back
                    e.SetAttributeValue("offlineUntil", DateTime.UtcNow.AddSeconds(cdb[4] << 8 | cdb[5]));
                    break;
                default:
                    return false;
            }
            changed = true;
            return true;
        }

        private static uint BigEndian(byte[] bytes, int offset)
        {
            return (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);
        }

        private static void WriteAscii(BinaryWriter w, string text, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(text ?? "", 0, Math.Min(length, (text ?? "").Length), bytes, 0);
            w.Write(bytes);
        }
    }
}
