using System.Runtime.InteropServices;

namespace ZenvoVex.API
{
    public delegate void CompleteCallback();
    public delegate void ErrorCallback(string message);
    public delegate void ProgressCallback(int percentCompleted);

    public class API
    {
        public static object m_lock;

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool UpdateFirmware(int deviceNum, string filename, string fwType, ProgressCallback onProgress, ErrorCallback onMessage, CompleteCallback onComplete)
        {
            if (fwType == "fw1092")
            {
                return Firmware.Update1092R(deviceNum, filename, onProgress, onMessage, onComplete);
            }
            return false;
        }
    }
}
