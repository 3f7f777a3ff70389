using System;
using System.Windows.Forms;
using GRaidConfigurator.Forms;

namespace GRaidConfigurator
{
    static class Program
    {
        /// <summary>
        /// The culture comes first: every resource lookup and the updaters' version read need it.
        /// GRAID_APPCAST_URL, when set, points the update check at another appcast.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AppResources.SetUICultureInfo();
            string appcastUrl = Environment.GetEnvironmentVariable("GRAID_APPCAST_URL");
            if (!string.IsNullOrEmpty(appcastUrl))
            {
                AppConstant.URL_APPCAST = appcastUrl;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
