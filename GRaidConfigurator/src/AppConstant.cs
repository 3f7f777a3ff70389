using System;

namespace GRaidConfigurator
{
    /// <summary>
    /// Shared settings read as static fields; they are not readonly, so any code can reassign them
    /// at run time and every later reader sees the new value.
    /// </summary>
    class AppConstant
    {
        // Application namespace
		public static String NAMESPACE = "GRaidConfigurator";

        // Default RAIDSET name.
        public static String DEFAULT_RAIDSET_NAME = "G-RAID";

        // RAIDSET name max len.
        public static Int32 RAIDSET_NAME_MAX_LEN = 15;

        // Invalid characters.
        public static String INVALID_CHARS = "!@#$%^&*+(){}\"\',_=";

        // Tech support URL
		public static String URL_SUPPORT = "https://support.vendor.example";

        // Appcast URL
		public static string URL_APPCAST = "https://support.vendor.example/sites/default/files/downloads/grrtu/win/appcast.xml";
    }
}
