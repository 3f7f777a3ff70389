/*
 * Checks a remote appcast feed for a newer application release, shows the outcome in an update
 * dialog, and then downloads, unpacks and launches the installer. CheckAllUpdates opens the dialog
 * on its own STA thread and loads the feed. It then shows one of three pages: the main page with
 * release notes, the up-to-date page, or an error page. The dialog's buttons raise events handled
 * by the On* methods: a download runs asynchronously into a temp folder, the zip is scanned for a
 * .msi and extracted, and installing starts that file and quits the app. All dialog work goes
 * through InvokeAction, and the static cancelUpdate flag is shared with subclasses.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Linq;
using System.ComponentModel;
using System.IO.Compression;


namespace GRaidConfigurator.Updater
{
    public class AppUpdater: IDisposable
	{
        /// <summary>
        /// Created once when the type loads; the constructor is protected, so callers reach it
        /// through Instance.
        /// </summary>
        private static readonly AppUpdater instance = new AppUpdater();
        /// <summary>
        /// Static, so AppUpdater and FirmwareUpdater share it; OnCancelDownload sets it and
        /// FirmwareUpdater.Reset clears it.
        /// </summary>
        protected static bool cancelUpdate = false;

        /// <summary>
        /// Replaced with a fresh AppCast on every DownloadAppCast call; null until the first call.
        /// </summary>
        public AppCast appcast;
        protected string Name;
        /// <summary>
        /// Assigned on the dialog thread by ShowUpdatesForm and set back to null when the dialog
        /// closes, while other threads reach it through InvokeAction.
        /// </summary>
        protected AppUpdateForm form;

        /// <summary>
        /// Path of the downloaded archive inside ExtractPath, set by StartDownload.
        /// </summary>
        protected string tempZipFile;
        /// <summary>
        /// Path of the installer file found inside the archive by Unzip; OnInstallUpdate runs or
        /// hands over this file.
        /// </summary>
        protected string tempFile;

        protected WebClient client;

        /// <summary>
        /// Called with false by CloseUpdatesForm; FirmwareUpdater stores its caller's callback
        /// here.
        /// </summary>
        protected Action<bool> OnCloseCallback;

        public string AppCastUrl { get; set; }
        public string SkipVersion { get; set; }
        public string CurrentVersion { get; set; }

        protected AppUpdater()
        {
            Name = "appupdater";
            AppCastUrl = AppConstant.URL_APPCAST;
            CurrentVersion = AppResources.GetAppVersion();
        }

        /// <summary>
        /// True only when the feed has an app item whose version is not the skipped one and is
        /// higher than CurrentVersion by CompareVersions. DownloadAppCast must have run first, or
        /// appcast is null.
        /// </summary>
        public virtual bool HasNewerVersion
        {
            get
            {
                AppCastItem item = appcast.GetAppItem();
                return item != null && item.Version != SkipVersion && CompareVersions(item.Version, CurrentVersion);
            }
        }

        /// <summary>
        /// Blocks the calling thread through network calls and sleeps. OnAppCastDownloaded returns
        /// whether an extra step applies, GetAdditionalReleaseNotes supplies extra notes in that
        /// case, and ContinueNextStep receives the feed when no newer app exists but the extra step
        /// applies.
        /// </summary>
        public void CheckAllUpdates(Func<AppCast, bool> OnAppCastDownloaded, Func<AppCast, string> GetAdditionalReleaseNotes, Action<AppCast> ContinueNextStep)
        {
            // Once a cancel has happened, every later check returns at once.
            if (cancelUpdate)
            {
                return;
            }
            cancelUpdate = false;
            OnCloseCallback = null;
            SkipVersion = (string)AppResources.GetSetting("update_skipVersion");

            // Returns only after the dialog exists, so the InvokeAction calls below can reach it.
            ShowUpdatesForm("checking", null);

            System.Threading.Thread.Sleep(1000);

            bool skip = false;
            if (DownloadAppCast())
            {
                // A true result makes ShowMainForm append extra notes, or routes to
                // ContinueNextStep instead of the up-to-date page.
                skip = OnAppCastDownloaded(appcast);
                if (HasNewerVersion)
                {
                    ShowMainForm(skip, GetAdditionalReleaseNotes);
                    return;
                }
            }
            else
            {
                Console.Write("Error");
                // If the user cancelled while the feed was loading, this skips the error page and
                // falls through to the cancel handling below.
                if (!cancelUpdate)
                {
                    ShowDownloadError();
                    return;
                }
            }

            System.Threading.Thread.Sleep(1000);

            if (cancelUpdate)
            {
                OnCancelDownload();
                return;
            }
            if (skip)
            {
                ContinueNextStep(appcast);
                return;
            }
            // Reached when the feed loaded, nothing newer was found and no extra step applies.
            Action action = delegate ()
            {
                form.SetVersions(CurrentVersion, null);
                form.SwitchPage("up-to-date");
            };
            InvokeAction(action);
        }


        /// <summary>
        /// Any exception while loading or parsing the feed yields false. update_lastCheck is
        /// written only on success, in seconds from Now.
        /// </summary>
        protected bool DownloadAppCast()
        {
            appcast = new AppCast();
            try
            {
                XDocument xDoc = XDocument.Load(AppCastUrl);
                // Every channel/item element is handed to the appcast parser in document order.
                foreach (XElement xe in xDoc.Root.Elements("channel").Elements("item"))
                {
                    appcast.Parse(xe);
                }

                AppResources.SaveSetting("update_lastCheck", Now());
                return true;
            }
            catch
            {

            }
            return false;
        }

        public string GetReleaseNotes(AppCastItem item)
        {

            // The local name is the link's last path segment; for example a link ending
            // "/notes/v2.html" is saved as v2.html in the temp folder, overwriting any earlier
            // copy. Any download or read failure returns an empty string.
            string fileName = item.ReleaseNotesLink.Split('/').Last();
            string tempFile = Path.Combine(Path.GetTempPath(), fileName);
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(item.ReleaseNotesLink, tempFile);
                }
                if (File.Exists(tempFile))
                {
                    return File.ReadAllText(tempFile);
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs the callback on the dialog's thread when called from another thread, and inline
        /// when there is no dialog or the caller is already on its thread.
        /// </summary>
        protected void InvokeAction(Action callback)
        {
            if (form != null && form.InvokeRequired)
            {
                form.Invoke(callback);
            }
            else
            {
                callback();
            }
        }

        /// <summary>
        /// Downloads the release notes synchronously before the page is switched, so the main page
        /// opens with its text already filled in.
        /// </summary>
        public virtual void ShowMainForm(bool additionalCheckRequired, Func<AppCast, string> GetAdditionalReleaseNotes)
        {
            if (cancelUpdate)
            {
                return;
            }

            // Relies on HasNewerVersion having confirmed that an app item exists.
            AppCastItem item = appcast.GetAppItem();
            item.ReleaseNotes = GetReleaseNotes(item);

            if (additionalCheckRequired)
            {
                string releaseNotes = GetAdditionalReleaseNotes(appcast);
                item.ReleaseNotes += releaseNotes;
            }

            Action action = delegate ()
            {
                form.SetVersions(CurrentVersion, item.Version);
                form.SetReleaseNotes(item.ReleaseNotes);
                form.SwitchPage("main");
            };
            InvokeAction(action);

        }

        /// <summary>
        /// Returns once the form exists, so a check that follows sees it and does not open another.
        /// </summary>
        public void ShowUpdatesForm(string startUpPage, Action<AppUpdateForm> OnFormCreated)
        {
            // Signalled from the dialog thread after the handlers are attached and OnFormCreated
            // has run, but before ShowDialog blocks that thread.
            ManualResetEvent formCreated = new ManualResetEvent(false);
            // This dedicated thread runs the modal dialog's message loop and ends only when the
            // dialog closes.
            Thread thread = new Thread(() =>
            {
                form = new AppUpdateForm();
                form.Opener = Name;
                form.StartUpPage = startUpPage;
                form.SkipUpdate += OnSkipUpdate;
                form.RemindMeLater += OnRemindMeLater;
                form.Download += OnDownload;
                form.CancelDownload += OnCancelDownload;
                form.InstallUpdate += OnInstallUpdate;

                if (OnFormCreated != null)
                {
                    OnFormCreated.Invoke(form);
                }
                formCreated.Set();

                form.BringToFront();
                form.ShowDialog();

                // Detaches the handlers and clears form once the dialog closes, so the next check
                // builds a new dialog.
                form.SkipUpdate -= OnSkipUpdate;
                form.RemindMeLater -= OnRemindMeLater;
                form.Download -= OnDownload;
                form.CancelDownload -= OnCancelDownload;
                form.InstallUpdate -= OnInstallUpdate;
                form = null;
            });

            // WinForms dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            formCreated.WaitOne();
        }

        /// <summary>
        /// Deletes the archive, hides the dialog, waits 500 ms, then closes it. Exceptions are
        /// ignored, for example when form is already null. OnCloseCallback(false) runs last.
        /// </summary>
        public void CloseUpdatesForm()
        {
            DeleteTempZipFile();
            try
            {
                Action action = delegate ()
                {
                    form.Visible = false;
                };
                InvokeAction(action);
            }
            catch
            {
            }
            System.Threading.Thread.Sleep(500);
            try
            {
                Action action = delegate ()
                {
                    form.Close();
                };
                InvokeAction(action);

            }
            catch
            {
            }

            if (OnCloseCallback != null)
            {
                OnCloseCallback(false);
            }
        }



        /// <summary>
        /// True when the last successful check was less than 86,400 seconds (24 hours) ago.
        /// </summary>
        protected bool CheckedToday()
        {
            long lastCheck = (long)AppResources.GetSetting("update_lastCheck");
            return (Now() - lastCheck) < (24 * 3600);
        }
        protected long Now()
        {
            // Subtracting the 1970 ticks from the UTC ticks gives ticks since 1970.
            long ticks = DateTime.UtcNow.Ticks - DateTime.Parse("01/01/1970 00:00:00").Ticks;
            ticks /= 10000000; //Convert windows ticks to seconds
            return ticks;
        }
        /// <summary>
        /// Only the first three numeric parts are compared, and extra parts are ignored. For
        /// example, "2.1.0" against "2.0.9" gives 2 = 2 and then 1 &gt; 0, so the result is true;
        /// equal versions give false. Fewer than three parts give false, and a non-numeric part
        /// makes int.Parse throw.
        /// </summary>
        protected virtual bool CompareVersions(string v1, string v2)
        {
            var v1NumList = v1.Split('.').Select(int.Parse).ToList();
            var v2NumList = v2.Split('.').Select(int.Parse).ToList();
            if (v1NumList.Count >= 3 && v2NumList.Count >= 3)
            {
                // v1: n1.n2.n3
                // v2: o1.o2.o3
                if (v1NumList[0] > v2NumList[0] || (v1NumList[0] == v2NumList[0] && (v1NumList[1] > v2NumList[1] || (v1NumList[0] == v2NumList[0] && v1NumList[1] == v2NumList[1] && v1NumList[2] > v2NumList[2]))))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the offered version so HasNewerVersion ignores it until the feed offers a
        /// different one.
        /// </summary>
        protected virtual void OnSkipUpdate()
        {
            AppCastItem item = appcast.GetAppItem();
            AppResources.SaveSetting("update_skipVersion", item.Version);
            CloseUpdatesForm();
        }

        protected virtual void OnRemindMeLater()
        {
            CloseUpdatesForm();
        }

        protected virtual void OnDownload()
        {
            StartDownload(appcast.GetAppItem());
        }

        /// <summary>
        /// Empties the whole extract folder first, so earlier files cannot clash with the
        /// extraction. The download then runs asynchronously and DownloadCompleted carries on.
        /// </summary>
        protected void StartDownload(AppCastItem item)
        {

            string fileName = item.GetFileName();
            EmptyExtractPath();
            tempZipFile = Path.Combine(ExtractPath, fileName);
            DeleteTempZipFile();

            Action action = delegate ()
            {
                form.SetStatusText(fileName);
            };
            InvokeAction(action);

            System.Threading.Thread.Sleep(500);

            Uri uri = new Uri(item.DownloadLink);


            client = new WebClient();
            client.DownloadFileCompleted += DownloadCompleted;
            client.DownloadProgressChanged += DownloadProgressChanged;
            // Returns immediately; progress and completion arrive as events.
            client.DownloadFileAsync(uri, tempZipFile);
        }

        protected virtual void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Action action = delegate ()
            {
                form.UpdateProgress(e.ProgressPercentage);
            };
            InvokeAction(action);
        }
        /// <summary>
        /// A cancelled download closes the dialog and an error shows the error page. Otherwise the
        /// zip is unpacked and deleted, and the install page is shown, with sleeps pacing the
        /// visible steps.
        /// </summary>
        protected virtual void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Each download creates its own client, so this one is disposed as soon as it
            // finishes.
            client.Dispose();
            if (e.Cancelled)
            {
                CloseUpdatesForm();
                return;
            }
            if (e.Error != null)
            {
                ShowDownloadError();
                return;
            }

            Action action = delegate ()
            {
                form.DisableCancelDownloadButton();
            };
            InvokeAction(action);

            Thread.Sleep(1000);

            // Unzip
            if (!Unzip(tempZipFile))
            {
                ShowDownloadError();
                return;
            }

            Thread.Sleep(500);
            DeleteTempZipFile();

            Thread.Sleep(1500);
            InstallUpdate();

        }

        protected void ShowDownloadError()
        {
            Action action = delegate ()
            {
                form.ShowDownloadError();
            };
            InvokeAction(action);
        }
        /// <summary>
        /// Sets the shared flag so that a check still in progress also stops. If no download has
        /// started, CancelAsync throws and the exception is ignored.
        /// </summary>
        protected virtual void OnCancelDownload()
        {
            cancelUpdate = true;

            try
            {
                client.CancelAsync();
            }
            catch
            {
            }
            CloseUpdatesForm();
        }
        /// <summary>
        /// Closes the dialog on its own thread, starts the extracted installer through the shell if
        /// it exists, and then quits the app.
        /// </summary>
        protected virtual void OnInstallUpdate()
        {
            Action action = delegate ()
            {
                if (form != null)
                {
                    form.Visible = false;
                    System.Threading.Thread.Sleep(1000);

                    form.Close();
                }
            };
            InvokeAction(action);

            if (File.Exists(tempFile))
            {
                Process.Start(tempFile);
            }
            AppController.Instance.QuitApp();
        }


        protected virtual void InstallUpdate()
        {
            Action action = delegate ()
            {
                form.SwitchPage("install");
            };
            InvokeAction(action);
        }

        protected void DeleteTempZipFile()
        {
            if (File.Exists(tempZipFile))
            {
                try
                {
                    File.Delete(tempZipFile);
                }
                catch
                {
                }
            }
        }
        protected void DeleteTempFile()
        {
            if (File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Makes two passes over the archive. The first records the extracted path of the first
        /// entry ending in .msi; the second extracts the whole archive into ExtractPath. An
        /// unreadable archive or a failed extraction returns false.
        /// </summary>
        protected virtual bool Unzip(string zipFile)
        {

            try
            {
                using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipFile))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.FullName.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
                        {
                            tempFile = Path.Combine(ExtractPath, entry.FullName);
                            break;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            if (tempFile != null)
            {
                try
                {
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipFile, ExtractPath);
                    return true;
                }
                catch
                {
                }
            }

            return false;
        }

        /// <summary>
        /// A "g-raid" folder under the user's temp path, created on demand on every access.
        /// </summary>
        protected string ExtractPath
        {
            get
            {
                string extractPath = Path.Combine(Path.GetTempPath(), "g-raid");
                if (!Directory.Exists(extractPath))
                {
                    Directory.CreateDirectory(extractPath);
                }
                return extractPath;
            }
        }

        /// <summary>
        /// Failures are ignored, so files that are in use remain in the folder.
        /// </summary>
        protected void EmptyExtractPath()
        {
            try
            {
                var extractDirectory = new DirectoryInfo(ExtractPath);
                foreach (FileInfo file in extractDirectory.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo folder in extractDirectory.GetDirectories())
                {
                    folder.Delete(true);
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        public static AppUpdater Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
