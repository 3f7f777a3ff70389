/*
 * Tests AppUpdater and FirmwareUpdater against an update server kept in a local folder and reached
 * by file URL. Serve writes the appcast, release notes and zips, then points both singleton
 * updaters at it. A test then starts a check and drives the AppUpdateForm that the check opens.
 * Because that form runs on its own UI thread, every read and action goes through Invoke, and
 * WaitFor polls the selected tab until it reaches the expected page. The tests treat page 0 as the
 * offer, 2 as up to date and 3 as the download error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using GRaidConfigurator;
using GRaidConfigurator.Updater;
using Xunit;

namespace Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The Sparkle appcast namespace. The releaseNotesLink and version elements and attributes
        /// are placed in it.
        /// </summary>
        private static readonly XNamespace sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private readonly TestEnclosure enclosure = new TestEnclosure();
        private readonly AppController controller = AppController.Instance;

        public UpdaterTests()
        {
            AppResources.SetUICultureInfo();
            // Clears a skip saved by an earlier test, which would otherwise hide the offer of that
            // version.
            AppResources.SaveSetting("update_skipVersion", "");
            AppController.State = "normal";
        }

        public void Dispose()
        {
            foreach (AppUpdateForm form in Application.OpenForms.OfType<AppUpdateForm>().ToList())
            {
                form.Invoke((Action)form.Close);
            }
            controller.StopMonitorDeviceStatus();
            enclosure.Dispose();
        }

        /// <summary>
        /// For example, Item("fw1092", "140102030000", url + "fw") gives notes at fw.html and the
        /// file fw.zip. A null type adds no category element, because LINQ to XML ignores null
        /// content.
        /// </summary>
        private static XElement Item(string type, string version, string link)
        {
            return new XElement("item", type == null ? null : new XElement("category", type),
                new XElement(sparkle + "releaseNotesLink", link + ".html"),
                new XElement("enclosure", new XAttribute("url", link + ".zip"), new XAttribute(sparkle + "version", version)));
        }

        /// <summary>
        /// An update server in a folder: appcast.xml, notes, the app zip and the firmware zip.
        /// </summary>
        private string Serve(string appVersion, string firmwareVersion, byte[] image)
        {
            string folder = Path.Combine(enclosure.Folder, "server");
            Directory.CreateDirectory(folder);
            // The trailing slash keeps the names appended later, such as "appcast.xml", inside the
            // folder in the resulting file URL.
            string url = new Uri(folder + "/").AbsoluteUri;
            File.WriteAllText(Path.Combine(folder, "app.html"), "<p>app notes</p>");
            File.WriteAllText(Path.Combine(folder, "fw.html"), "<p>firmware notes</p>");
            // The app zip holds a single app.msi entry, and the firmware zip holds fw.bin with the
            // given image bytes.
            using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, "app.zip"), ZipArchiveMode.Create))
            using (StreamWriter msi = new StreamWriter(zip.CreateEntry("app.msi").Open()))
            {
                msi.Write("installer");
            }
            using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, "fw.zip"), ZipArchiveMode.Create))
            using (Stream bin = zip.CreateEntry("fw.bin").Open())
            {
                bin.Write(image, 0, image.Length);
            }
            // The channel holds one app item and one fw1092 firmware item, each pointing at its
            // own zip and notes.
            new XDocument(new XElement("rss", new XAttribute(XNamespace.Xmlns + "sparkle", sparkle), new XElement("channel",
                Item("app", appVersion, url + "app"), Item("fw1092", firmwareVersion, url + "fw")))).Save(Path.Combine(folder, "appcast.xml"));
            // Both updaters are singletons, so this URL stays set for later tests until Serve runs
            // again.
            AppUpdater.Instance.AppCastUrl = FirmwareUpdater.Instance.AppCastUrl = url + "appcast.xml";
            return url;
        }

        /// <summary>
        /// Single throws unless exactly one AppUpdateForm is open.
        /// </summary>
        private static AppUpdateForm OpenForm()
        {
            return Application.OpenForms.OfType<AppUpdateForm>().Single();
        }

        /// <summary>
        /// WinForms controls must be accessed on the thread that created them, so the read runs
        /// through Invoke, and its boxed result is cast back to T.
        /// </summary>
        private static T OnForm<T>(Func<AppUpdateForm, T> read)
        {
            AppUpdateForm form = OpenForm();
            return (T)form.Invoke(new Func<T>(() => read(form)));
        }

        private static int Page()
        {
            return OnForm(f => ((TabControl)f.Controls.Find("tabControl", true)[0]).SelectedIndex);
        }

        /// <summary>
        /// Polls every 200 ms for up to 15 seconds, then asserts once more. A condition met at the
        /// last moment still passes, and a timeout fails at that assertion.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < 15)
            {
                Thread.Sleep(200);
            }
            Assert.True(condition());
        }

        [Fact]
        public void ANewerAppIsOfferedAndSkippingItLeavesTheAppUpToDate()
        {
            Serve("1.1.0", "140102030000", TestEnclosure.MakeImage("140102030000"));
            AppUpdater updater = AppUpdater.Instance;

            updater.CheckAllUpdates(appcast => false, appcast => "", appcast => throw new Exception("no firmware step"));

            WaitFor(() => Page() == 0);
            string desc = OnForm(f => f.Controls.Find("lbl_desc", true)[0].Text);
            // The description must name both the offered version and 1.0.0, the running one.
            Assert.Contains("1.1.0", desc);
            Assert.Contains("1.0.0", desc);

            // Skipping saves 1.1.0 as the skip version and closes the form. The repeated check
            // then lands on the up-to-date page.
            OpenForm().Invoke(OpenForm().SkipUpdate);
            Assert.Equal("1.1.0", AppResources.GetSetting("update_skipVersion"));
            WaitFor(() => Application.OpenForms.OfType<AppUpdateForm>().Count() == 0);

            updater.CheckAllUpdates(appcast => false, appcast => "", appcast => throw new Exception("no firmware step"));
            WaitFor(() => Page() == 2);
        }

        [Fact]
        public async Task ACancelledCheckDoesNotStopTheNextOne()
        {
            Serve("1.0.0", "140102030000", TestEnclosure.MakeImage("140102030000"));
            // The check is not awaited yet, so the form it opens can be cancelled while it runs.
            Task check = controller.CheckUpdates(null);
            WaitFor(() => Application.OpenForms.OfType<AppUpdateForm>().Any());
            OpenForm().Invoke(OpenForm().CancelDownload);
            await check;

            // A second check on the same singleton must still reach the up-to-date page, since the
            // served app is 1.0.0.
            await controller.CheckUpdates(null);
            WaitFor(() => Page() == 2);
        }

        [Fact]
        public void ADamagedDownloadShowsTheDownloadError()
        {
            Serve("1.1.0", "140102030000", TestEnclosure.MakeImage("140102030000"));
            // The app zip is replaced with plain text, so the download cannot be opened as an
            // archive.
            File.WriteAllText(Path.Combine(enclosure.Folder, "server", "app.zip"), "not a zip");
            AppUpdater.Instance.CheckAllUpdates(appcast => false, appcast => "", appcast => throw new Exception("no firmware step"));
            WaitFor(() => Page() == 0);

            AppUpdateForm form = OpenForm();
            // Download runs on a pool thread so that this thread can keep polling the form.
            _ = Task.Run(() => form.Download());
            WaitFor(() => Page() == 3);
        }

        [Fact]
        public async Task ANewerFirmwareIsDownloadedAndFlashedToTheEnclosure()
        {
            // The served firmware, 140103000000, is newer than the enclosure's version.
            Serve("1.0.0", "140103000000", TestEnclosure.MakeImage("140103000000"));
            await controller.ScanForDevices();
            // TrySetResult lets the callback run more than once without throwing.
            TaskCompletionSource<bool> downloaded = new TaskCompletionSource<bool>();

            controller.ShowCheckingFWDialog();
            await controller.CheckFirmwareUpdates(d => downloaded.TrySetResult(d));

            WaitFor(() => Page() == 0);
            Assert.Contains("140103000000", OnForm(f => f.Controls.Find("lbl_desc", true)[0].Text));
            AppUpdateForm form = OpenForm();
            _ = Task.Run(() => form.Download());
            // The Install/Relaunch button becomes visible once the download has finished.
            WaitFor(() => OnForm(f => f.Controls.Find("btn_InstallRelaunch", true)[0].Visible));
            form.Invoke(form.InstallUpdate);
            Assert.True(await downloaded.Task);

            int lastProgress = 0;
            // The progress callback keeps only the last value it receives, which must be 100 at
            // the end. Messages sent to the second callback are thrown as exceptions.
            Assert.True(await controller.UpdateFirmware(controller.GetDeviceByIndex(0).DeviceNum, controller.selectedFirmwareFile,
                p => lastProgress = p, message => throw new Exception(message), null));
            Assert.Equal(100, lastProgress);
            // The enclosure reads back the flashed 12-digit version padded to 16 hex digits.
            Assert.Equal("1401030000000000", TestEnclosure.ScanOne().FirmwareVersion);
        }

        [Fact]
        public async Task AFirmwareThatIsNotNewerGivesTheUpToDatePage()
        {
            Serve("1.0.0", "140102030000", TestEnclosure.MakeImage("140102030000"));
            await controller.ScanForDevices();
            bool? downloaded = null;

            await controller.CheckFirmwareUpdates(d => downloaded = d);

            Assert.False(downloaded);
            WaitFor(() => Page() == 2);
        }

        [Theory]
        [InlineData("1401000000000000", true)]   // "14": fw1092, older than 140200000000
        [InlineData("1402000000000000", false)]
        [InlineData("1601000000000000", true)]   // "16": fw1092grrt3uc
        [InlineData("1603000000000000", false)]
        [InlineData("1501000000000000", false)]  // "15" is never offered
        [InlineData("14010203", true)]           // shorter than the offered version
        public void FirmwareTypesPickTheirOwnItem(string current, bool newer)
        {
            FirmwareUpdater updater = FirmwareUpdater.Instance;
            // Parse is called once per item, so both firmware items end up in one AppCast before
            // Reset runs.
            updater.appcast = new AppCast();
            updater.appcast.Parse(Item("fw1092", "140200000000", "http://127.0.0.1/fw"));
            updater.appcast.Parse(Item("fw1092grrt3uc", "160200000000", "http://127.0.0.1/fw3"));
            updater.Reset();

            updater.SetFirmwareVersions("fw1092", current);

            // For example, "1402000000000000" against the offered 140200000000 is not newer, so
            // the extra trailing zeros of the 16-digit form do not make it older.
            Assert.Equal(newer, updater.HasNewerVersion);
        }

        [Theory]
        [InlineData("1.2.4", null, true)]
        [InlineData("1.3.0", null, true)]
        [InlineData("2.0.0", null, true)]
        [InlineData("1.2.3", null, false)]
        [InlineData("1.1.9", null, false)]
        [InlineData("0.9.9", null, false)]
        [InlineData("1.2.4", "1.2.4", false)]   // skipped
        public void AppVersionsCompareByNumber(string offered, string skipped, bool newer)
        {
            AppUpdater updater = AppUpdater.Instance;
            // CurrentVersion is saved and restored in finally, because the singleton is shared
            // with other tests.
            string current = updater.CurrentVersion;
            try
            {
                updater.CurrentVersion = "1.2.3";
                updater.SkipVersion = skipped;
                updater.appcast = new AppCast();
                updater.appcast.Parse(Item(null, offered, "http://127.0.0.1/app"));

                // Versions compare part by part as numbers: 1.1.9 is older than 1.2.3, and 2.0.0
                // is newer.
                Assert.Equal(newer, updater.HasNewerVersion);
                // The file name comes from the enclosure URL that Item built, link + ".zip".
                Assert.Equal("app.zip", updater.appcast.GetAppItem().GetFileName());
                // The item has no category, so it is not a fw1092 firmware item.
                Assert.Null(updater.appcast.GetFirmwareItem("fw1092"));
            }
            finally
            {
                updater.CurrentVersion = current;
            }
        }
    }
}
