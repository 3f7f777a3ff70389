/*
 * Gives the rest of the program one static place for localized strings, embedded images, display
 * text for RAID modes, the product version, user settings, and formatting of capacities and
 * firmware codes. SetUICultureInfo sets the default cultures (it resolves to en-US for any input)
 * and then calls Init, which builds a single ResourceManager for that culture. String and image
 * lookups call Init themselves, but they bind to whatever default UI culture exists at their first
 * call. The resource manager and the assembly are static, created once and shared by every caller.
 */
using System.Drawing;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Threading;
using GRaidConfigurator.Properties;
using System.IO;

namespace GRaidConfigurator
{
    class AppResources
    {
        /// <summary>
        /// Created once by Init and never replaced, so the culture in effect at the first Init
        /// fixes the resource set for the rest of the process.
        /// </summary>
        private static ResourceManager rm;
        /// <summary>
        /// GetAppVersion reads this without calling Init, so SetUICultureInfo, GetString or
        /// GetImage must have run first.
        /// </summary>
        private static Assembly assembly;

        private static void Init()
        {
            if(rm == null)
            {
                // The base name is namespace + ".Properties.Resources_" + culture name, for
                // example ending in "Resources_en-US". Reading DefaultThreadCurrentUICulture.Name
                // relies on SetUICultureInfo having set the default culture.
                string resType = GetResourceFile(
                    "Properties.Resources_" + CultureInfo.DefaultThreadCurrentUICulture.Name);
                assembly = Assembly.GetExecutingAssembly();
                rm = new ResourceManager(resType, assembly);
            }
        }

        private static string GetResourceFile(string type)
        {
            return AppConstant.NAMESPACE + "." + type;
        }

        private static Bitmap GetImage(string imgName)
        {
            Init();
            // The manifest resource name is namespace + ".Images." + file name. Each call opens
            // the stream and decodes a new Bitmap.
            string resName = GetResourceFile("Images." + imgName);
            Stream stream = assembly.GetManifestResourceStream(resName);
            return new Bitmap(stream);
        }

        internal static string GetString(string key)
        {
            Init();

            try
            {
                string value = rm.GetString(key);
                // Falls back to the key itself when the lookup yields null or empty, and the catch
                // does the same when the lookup throws, so a non-empty key always gives non-empty
                // text.
                return string.IsNullOrEmpty(value) ? key : value;
            } catch(Exception e)
            {
                Console.WriteLine(e.Message);
                return key;
            }
        }

        internal static string GetDeviceType(MODE mode)
        {
            return GetDeviceType(mode, true);
        }

        internal static string GetDeviceType(MODE mode, bool withMode)
        {
            // Only JBOD honours withMode; the RAID cases always append their RAID level, and any
            // other mode gives an empty string.
            switch(mode)
            {
                case MODE.RAID0:
                    return GetString("Mode_RAID_0") + " - RAID 0";
                case MODE.RAID1:
                    return GetString("Mode_RAID_1") + " - RAID 1";
                case MODE.JBOD:
                    string value = GetString("Individual_Disks");
                    if(withMode)
                        value += " - JBOD";
                    return value;
                default:
                    return "";
            }
        }

        internal static string GetAppVersion()
        {
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
            return fileVersion.ProductVersion;
        }

        internal static object GetSetting(string key)
        {
            return Settings.Default[key];
        }

        internal static void SaveSetting(string key, object value)
        {
            Settings.Default[key] = value;
            Settings.Default.Save();
        }

        internal static string FormatCapacityGB(ushort sizeGB)
        {
            // 1.073741824 is 1024³/1000³, which turns a binary-gigabyte count into decimal
            // gigabytes: 500 becomes 536.87, shown as "537 GB".
            double size = 1.073741824 * sizeGB;
            string suffix = "GB";

            // Above 1000 decimal GB the value switches to TB, e.g. 1000 becomes 1073.74 GB, then
            // 1.07 TB, shown as "1 TB".
            if(size > 1000)
            {
                size /= 1000;
                suffix = "TB";
            }
                
            size = Math.Round(size);
            // Only sizeGB 0 can round to 0 here, since the smallest nonzero input gives 1.07 GB;
            // that zero is labelled "0 TB".
            if(size == 0) suffix = "TB";
            return size + " " + suffix;
        }

        // Format size values (B, KB, MB, GB, TB)
        internal static string FormatCapacity(ulong sizeB)
        {
            double size = 1.0 * sizeB;
            string suffix = "B";

            // Thresholds are decimal powers of 1000. Math.Round sends halves to even, so both
            // 1,500,000 and 2,500,000 bytes give "2 MB".
            if(size < 1000)
            {
                suffix = "B";
            } else if(size < 1000 * 1000)
            {
                size /= 1000;
                suffix = "KB";
            } else if(size < 1000 * 1000 * 1000)
            {
                size /= 1000 * 1000;
                suffix = "MB";
            } else if(size < 1000.0 * 1000 * 1000 * 1000)
            {
                size /= 1000 * 1000 * 1000;
                suffix = "GB";
            } else
            {
                // The 1000.0 literal makes the product a double; as int arithmetic 10¹² would not
                // fit, whereas the 10⁹ used above does.
                size /= 1000.0 * 1000 * 1000 * 1000;
                suffix = "TB";
            }
            return Math.Round(size) + " " + suffix;
        }

        // Format firmware version code
        internal static string FormatFirmwareVersion(string fwType, string _version)
        {
            // fwType is not used; the result is the first 12 characters, and a version shorter
            // than 12 makes Substring throw ArgumentOutOfRangeException.
            return _version.Substring(0, 12);
        }
        
        // Format firmware version code
        internal static string FormatFirmwareVersion(string _version)
        {
            return FormatFirmwareVersion("fw1092", _version);
        }

        // Is USB device path
        internal static bool IsUSB(string devicePath)
        {
            return devicePath.Contains("\\usbstor#");
        }

        // Set current language
        internal static void SetUICultureInfo()
        {
            // FindAvailableLocale ignores its argument, so both default cultures become en-US
            // whatever the system culture is. Init then builds the resource manager for that
            // culture, unless an earlier call already built it.
            string supportedLocale = FindAvailableLocale(Thread.CurrentThread.CurrentCulture.Name);
            CultureInfo currentUICulture = CultureInfo.CreateSpecificCulture(supportedLocale);
            CultureInfo.DefaultThreadCurrentCulture = currentUICulture;
            CultureInfo.DefaultThreadCurrentUICulture = currentUICulture;

            Init();
        }

        // Find supported locale
        internal static string FindAvailableLocale(string locale) {
            return "en-US";
        }

        /// <summary>
        /// Each of these properties decodes a new Bitmap from the embedded resource on every get.
        /// </summary>
        internal static Bitmap DEVICE_STATUS_IMAGE_OK
        {
            get { return GetImage("icon_healthcheck_ok.png"); }
        }

        internal static Bitmap DEVICE_STATUS_IMAGE_WARN
        {
            get { return GetImage("icon_healthcheck_warning.png"); }
        }

        internal static Bitmap DEVICE_STATUS_IMAGE_ERROR
        {
            get { return GetImage("icon_healthcheck_wrong.png"); }
        }
    }
}
