/*
 * Specializes the updater for device firmware. Callers record the firmware version of each
 * connected unit, and the check compares those versions with firmware items in the same appcast
 * feed instead of the app item. Versions are routed by their first two characters: "14" goes to
 * the fw1092 item and "16" to fw1092grrt3uc. Download and unzip reuse the base flow but look for a
 * .bin file. Installing hands the extracted path to AppController and reports through the callback
 * stored by CheckAllUpdates, rather than launching it and quitting. Reset clears the versions and
 * the shared cancel flag before a new check.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using GRaidConfigurator.Forms;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Sockets;

namespace GRaidConfigurator.Updater
{
	public class FirmwareUpdater: AppUpdater
    {
        /// <summary>
        /// A separate singleton from the base one, returned by the Instance property that hides the
        /// base property.
        /// </summary>
        private static readonly FirmwareUpdater instance = new FirmwareUpdater();

        /// <summary>
        /// Maps an item key to the device's reported version string; filled by SetFirmwareVersions.
        /// </summary>
        public Dictionary<string, string> FirmwareVersions;

        protected FirmwareUpdater()
        {
            Name = "firmwareupdater";
            AppCastUrl = AppConstant.URL_APPCAST;
            FirmwareVersions = new Dictionary<string, string>();
        }

        public void Reset()
        {
            FirmwareVersions.Clear();
            // Also clears the static flag it shares with AppUpdater, so the next check is not
            // skipped.
            cancelUpdate = false;
        }
        
        /// <summary>
        /// The prefix overrides the key passed in: for example ("x", "1401...") is stored under
        /// fw1092. Any other prefix keeps the given key. A later call with the same key replaces
        /// the earlier version, and a version shorter than two characters makes Substring throw.
        /// </summary>
        public void SetFirmwareVersions(string type, string version)
        {
            if (String.Equals(version.Substring(0, 2), "14"))
            {
                type = "fw1092";
            }
            else if (String.Equals(version.Substring(0, 2), "16"))
            {
                type = "fw1092grrt3uc";
            }

            if (FirmwareVersions.ContainsKey(type))
            {
                FirmwareVersions[type] = version;
            }
            else
            {
                FirmwareVersions.Add(type, version);
            }
        }

        /// <summary>
        /// Uses the feed item of the last entry with a 14 or 16 prefix.
        /// </summary>
        public string GetFirmwareReleaseNotes()
        {
            AppCastItem item = new AppCastItem();
            foreach (KeyValuePair<string, string> entry in FirmwareVersions)
            {
                string type = entry.Value.Substring(0, 2);
                if (String.Equals(type, "14"))
                {
                    item = appcast.GetFirmwareItem("fw1092");
                }
                else if (String.Equals(type, "16"))
                {
                    item = appcast.GetFirmwareItem("fw1092grrt3uc");
                }
            }


            return GetReleaseNotes(item);
        }

        /// <summary>
        /// Saves the result to update_newFirmware as a side effect. For each newer entry,
        /// CurrentVersion on the feed item is set to the device version cut to the feed version's
        /// length. For example, feed "1402" with device "140105" stores "1401". Entries with a "15"
        /// prefix never count.
        /// </summary>
        public override bool HasNewerVersion
        {
            get
            {
                bool hasNewer = false;
                AppCastItem item = new AppCastItem();

                foreach (KeyValuePair<string, string> entry in FirmwareVersions)
                {

                    string type = entry.Value.Substring(0, 2);
                    if (String.Equals(type, "14"))
                    {
                        item = appcast.GetFirmwareItem("fw1092");
                    }
                    else if (String.Equals(type, "16"))
                    {
                        item = appcast.GetFirmwareItem("fw1092grrt3uc");
                    }

                    if (item != null && !String.Equals(type, "15"))
                    {
                        if (CompareVersions(item.Version, entry.Value))
                        {
                            item.CurrentVersion = entry.Value.Substring(0, Math.Min(item.Version.Length, entry.Value.Length));
                            hasNewer = true;
                        }
                    }
                }
                AppResources.SaveSetting("update_newFirmware", hasNewer);
                return hasNewer;
            }
        }

        /// <summary>
        /// The callback gets false on every path except when newer firmware is found. In that case
        /// it is kept in OnCloseCallback and later receives the download result from
        /// OnInstallUpdate, or false from CloseUpdatesForm. An already open dialog is reused.
        /// </summary>
        public void CheckAllUpdates(Action<bool> callback)
        {

            if (cancelUpdate)
            {
                callback(false);
                return;
            }
            cancelUpdate = false;
            OnCloseCallback = null;

            SkipVersion = (string)AppResources.GetSetting("update_skipFWVersion");

            if (form == null)
            {
                ShowUpdatesForm("checking", null);
            }
            
            System.Threading.Thread.Sleep(1000);


            if (DownloadAppCast())
            {
                if (HasNewerVersion)
                {
                    OnCloseCallback = callback;
                    ShowMainForm(false, null);
                    return;
                }
                
            }
            else
            {
                Console.Write("Error");
                if (!cancelUpdate)
                {
                    callback(false);
                    ShowDownloadError();
                    return;
                }
            }

            System.Threading.Thread.Sleep(1000);

            // The caller is told that no update follows before the cancel handling or the
            // up-to-date page.
            callback(false);
            if (cancelUpdate)
            {
                OnCancelDownload();
                return;
            }

                Action action = delegate ()
                {
                    form.SetFirmwareVersion(CurrentVersion, null);
                    form.SwitchPage("up-to-date");
                };
                InvokeAction(action);
        }

        /// <summary>
        /// Pads both strings to 16 characters with '0', then compares them as strings. For example,
        /// "1402" becomes "1402000000000000", which is greater than the padded "1401", so the
        /// result is true. Because of the padding, "14" and "1400" count as equal.
        /// </summary>
        protected override bool CompareVersions(string v1, string v2)
        {
            v2 = v2.PadRight(16, '0');
            v1 = v1.PadRight(16, '0');

            return (!String.Equals(v1, v2) && v1.CompareTo(v2) > 0);
        }

        /// <summary>
        /// Clears update_newFirmware. With no dialog open, it opens one on the main page and fills
        /// in the versions and notes through OnFormCreated before the dialog shows; otherwise it
        /// updates the open dialog on its own thread.
        /// </summary>
        public override void ShowMainForm(bool additionalCheckRequired, Func<AppCast, string> GetAdditionalReleaseNotes)
        {
            AppResources.SaveSetting("update_newFirmware", false);
          

            string notes = GetFirmwareReleaseNotes();
            AppCastItem _item = new AppCastItem();

            foreach (KeyValuePair<string, string> entry in FirmwareVersions)
            {
                string type = entry.Value.Substring(0, 2);
                if (String.Equals(type, "14"))
                {
                    _item = appcast.GetFirmwareItem("fw1092");
                }
                else if (String.Equals(type, "16"))
                {
                    _item = appcast.GetFirmwareItem("fw1092grrt3uc");
                }
            }
            

            if (form == null)
            {
                string startUpPage = "main";
                Action<AppUpdateForm> OnFormCreated = delegate (AppUpdateForm _form)
                {
                    _form.SetFirmwareVersion(_item.CurrentVersion, _item.Version);
                    _form.SetReleaseNotes(notes);
                };
                ShowUpdatesForm(startUpPage, OnFormCreated);
                return;
            }
            
                if (form.InvokeRequired)
                {
                    try
                    {
                        Action action = delegate ()
                        {
                            form.SetFirmwareVersion(_item.CurrentVersion, _item.Version);
                            form.SetReleaseNotes(notes);
                            form.SwitchPage("main");
                        };
                        form.Invoke(action);
                    }
                    catch
                    {
                    }
                }            
        }

        /// <summary>
        /// Unlike the base class, no skipped version is stored, so the same firmware is offered
        /// again.
        /// </summary>
        protected override void OnSkipUpdate()
        {
            CloseUpdatesForm();
        }

        /// <summary>
        /// Calls StartDownload once for each entry with a 14 or 16 prefix.
        /// </summary>
        protected override void OnDownload()
        {
            foreach (KeyValuePair<string, string> entry in FirmwareVersions)
            {
                string type = entry.Value.Substring(0, 2);
                if (String.Equals(type, "14"))
                {
                    StartDownload(appcast.GetFirmwareItem("fw1092"));
                }
                else if (String.Equals(type, "16"))
                {
                    StartDownload(appcast.GetFirmwareItem("fw1092grrt3uc"));
                }
            }
            

        }
        protected override void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Action action = delegate ()
            {
                form.UpdateProgress(e.ProgressPercentage);
            };
            InvokeAction(action);
        }

        /// <summary>
        /// Same two-pass approach as the base class, but it looks for the first .bin entry.
        /// </summary>
        protected override bool Unzip(string zipFile)
        {


            try
            {
                using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipFile))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.FullName.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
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
        /// Cancel is the default button, so pressing Enter does not continue.
        /// </summary>
        protected DialogResult ShowFirmwareUpdateWarningMessage()
        {
            return MessageBox.Show("1. Connect only ONE G-RAID with Thunderbolt at a time.\n2. DO NOT navigate to another screen during the update process.\n3. Make sure system DOES NOT go to sleep or turn off.\n\nAre you sure you want to continue?", "Firmware Update Warning:",
            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// Starts no process and does not quit. It stores the extracted file in AppController and
        /// reports whether that file exists to the stored callback, or else to StartUpdateFirmware.
        /// </summary>
        protected override void OnInstallUpdate()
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

            bool didDownLoad = false;

            if (File.Exists(tempFile))
            {
                AppController.Instance.selectedFirmwareFile = tempFile;
                didDownLoad = true;

            }
            
            if (OnCloseCallback != null)
            {
                OnCloseCallback(didDownLoad);
            }
            else if (AppController.Instance.StartUpdateFirmware != null)
            {
                AppController.Instance.StartUpdateFirmware(didDownLoad);
            }

        }

        /// <summary>
        /// Declared with new to hide the base Instance, so this property returns the firmware
        /// singleton.
        /// </summary>
        public static new FirmwareUpdater Instance
        {
            get
            {
                return instance;
            }
        }

    }
}
