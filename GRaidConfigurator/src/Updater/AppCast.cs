using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GRaidConfigurator.Updater
{
    /// <summary>
    /// The items of an appcast: the app's item and one for each firmware type. An item's
    /// category names which it is ("app", or the firmware type such as "fw1092"); its enclosure
    /// gives the download link and the version.
    /// </summary>
    public class AppCast
    {
        private static readonly XNamespace sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private readonly List<AppCastItem> items = new List<AppCastItem>();

        public void Parse(XElement item)
        {
            XElement enclosure = item.Element("enclosure");
            items.Add(new AppCastItem
            {
                Type = (string)item.Element("category") ?? "app",
                Version = (string)enclosure?.Attribute(sparkle + "version"),
                DownloadLink = (string)enclosure?.Attribute("url"),
                ReleaseNotesLink = (string)item.Element(sparkle + "releaseNotesLink"),
            });
        }

        public AppCastItem GetAppItem()
        {
            return GetFirmwareItem("app");
        }

        public AppCastItem GetFirmwareItem(string type)
        {
            return items.FirstOrDefault(i => i.Type == type);
        }
    }

    public class AppCastItem
    {
        public string Type { get; set; }
        public string Version { get; set; }
        public string CurrentVersion { get; set; }
        public string ReleaseNotesLink { get; set; }
        public string ReleaseNotes { get; set; }
        public string DownloadLink { get; set; }

        public string GetFileName()
        {
            return DownloadLink.Split('/').Last();
        }
    }
}
