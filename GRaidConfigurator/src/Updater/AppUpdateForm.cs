/*
 * A localized update dialog with four pages on one tab control: release notes, progress, up to
 * date, and error. The caller fills it with SetVersions or SetFirmwareVersion and SetReleaseNotes,
 * sets Opener, chooses a first page through StartUpPage, and assigns the public handler fields.
 * Buttons call those handlers and then close the form or switch pages. The download handler runs
 * on a thread pool thread, and the caller reports back through UpdateProgress, ShowError and
 * SwitchPage("install"). SwitchPage maps each page name to a tab index and a window size, and the
 * resize events hide the release notes browser while the window changes size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GRaidConfigurator.Forms;
using System.Threading.Tasks;
using System.Management;
using mshtml;

namespace GRaidConfigurator.Updater
{
    /// <summary>
    /// Each handler type takes no arguments and returns nothing. The form invokes each one only
    /// from its matching button's click handler, and only Download runs off the UI thread.
    /// </summary>
    public delegate void SkipUpdateHandler();
    public delegate void RemindMeLaterHandler();
    public delegate void InstallUpdateHandler();
    public delegate void DownloadHandler();
    public delegate void CancelDownloadHandler();

    /// <summary>
    /// The form has four pages in one tab control: release notes with skip, remind and install;
    /// download progress; up to date; and error. Callers choose the starting page through
    /// StartUpPage and react through the public handler fields.
    /// </summary>
    public class AppUpdateForm : LocalizedForm
    {
        private string statusText = "";
        /// <summary>
        /// A null handler is allowed: the button still does its own part, closing the form or
        /// switching the page, without a callback.
        /// </summary>
        public SkipUpdateHandler SkipUpdate = null;
        public RemindMeLaterHandler RemindMeLater = null;
        public InstallUpdateHandler InstallUpdate = null;
        public DownloadHandler Download = null;
        public CancelDownloadHandler CancelDownload = null;
        /// <summary>
        /// In application mode this holds the version trimmed to three parts. In firmware mode it
        /// holds the string exactly as passed to SetFirmwareVersion.
        /// </summary>
        private string _latestVersion;
        /// <summary>
        /// Stays null until Opener is set, and null counts as application mode because
        /// IsFirmwareUpdater compares it with a fixed string.
        /// </summary>
        private string _opener;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// Holds the four pages in the order InitializeComponent adds them; SwitchPage selects them
        /// by index, not by page object.
        /// </summary>
        private GRaidConfigurator.Controls.CustomTabControl tabControl;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.WebBrowser releaseNotes;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button btn_skip;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Button btn_install;
        private System.Windows.Forms.Button btn_remindLater;
        private System.Windows.Forms.Label lbl_release_notes;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label lbl_header;
        private System.Windows.Forms.Label lbl_desc;
        private System.Windows.Forms.Label lbl_status;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Button btn_InstallRelaunch;
        private System.Windows.Forms.Label lbl_up_to_date;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Label lbl_upToDate_desc;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.Label lbl_error_desc;
        private System.Windows.Forms.Label lbl_error;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel5;
        private System.Windows.Forms.Button btn_errOK;

        public AppUpdateForm()
        {
            InitializeComponent();
            // SetStrings must run after InitializeComponent, because it writes to the controls
            // created there.
            SetStrings();
            // This runs in the constructor, so it has already been called before StartUpPage or
            // SwitchPage can size the window through GetFormWidth and GetFormHeight.
            SetScalingFactor();

            // The handlers are subscribed once here, so they apply to every later resize, not only
            // the first one.
            BeforeResizeWindow += OnBeforeResizeWindow;
            AfterResizeWindow += OnAfterResizeWindow;
        }

        /// <summary>
        /// Fills every visible text from translations except the error page labels, which keep
        /// their designer text until ShowError sets them. The Opener setter, SetVersions and
        /// SetFirmwareVersion can later overwrite the title, header and description set here.
        /// </summary>
        protected override void SetStrings()
        {
            this.Text = _t("Updater_Title");
            lbl_header.Text = _t("Updater_Header").Replace("[[product_name]]", _t("Window_Title"));
            lbl_desc.Text = _t("Updater_Desc").Replace("[[product_name]]", _t("Window_Title"));
            lbl_release_notes.Text = _t("Release_Notes") + ":";
            btn_skip.Text = _t("Skip_this_version");
            btn_remindLater.Text = _t("Remind_me_later");
            btn_install.Text = _t("Install_update");
            lbl_status.Text = _t("Downloading") + "...";
            btn_cancel.Text = _t("Cancel");
            btn_InstallRelaunch.Text = _t("Install_Relaunch");
            lbl_up_to_date.Text = _t("Up_to_date");
            lbl_upToDate_desc.Text = _t("Up_to_date_desc");
            btn_ok.Text = _t("OK");
        }

        /// <summary>
        /// The progress page is shown before the download starts, so progress updates land on a
        /// page that is already visible.
        /// </summary>
        private void btn_install_Click(object sender, EventArgs e)
        {
            this.SwitchPage("download");

            if (Download != null)
            {
                // Download runs on a thread pool thread so the UI stays responsive. Code it calls
                // must marshal back to the UI thread before it calls UpdateProgress, ShowError or
                // SwitchPage.
                Task.Run(() => Download());
            }
        }

        /// <summary>
        /// The callback runs before the form closes.
        /// </summary>
        private void btn_remindLater_Click(object sender, EventArgs e)
        {
            if (RemindMeLater != null)
            {
                RemindMeLater();
            }
            this.Close();
        }

        /// <summary>
        /// In firmware mode the Opener setter disables this button, so the skip path can only run
        /// in application mode.
        /// </summary>
        private void btn_skip_Click(object sender, EventArgs e)
        {
            if (SkipUpdate != null)
            {
                SkipUpdate();
            }
            this.Close();
        }

        /// <summary>
        /// The dialog stays open, and the page does not change here.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            if (CancelDownload != null)
            {
                CancelDownload();
            }
        }

        /// <summary>
        /// Closes the up-to-date page without calling any handler.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Closes the error page without calling any handler, whether the error came from ShowError
        /// or ShowDownloadError.
        /// </summary>
        private void btn_errOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The callback runs before Close, so the form still exists while it runs.
        /// </summary>
        private void btn_InstallRelaunch_Click(object sender, EventArgs e)
        {
            if (InstallUpdate != null)
            {
                InstallUpdate();
            }
            this.Close();
        }

        /// <summary>
        /// Evaluated on each read, so SwitchPage("install") uses whatever Opener holds at that
        /// moment.
        /// </summary>
        private bool IsFirmwareUpdater
        {
            get { return Opener == "firmwareupdater"; }
        }

        /// <summary>
        /// Set Opener before StartUpPage or SwitchPage("install"), because the ready page's label
        /// and Cancel button depend on it. Setting it also overwrites the window title that
        /// SetStrings wrote.
        /// </summary>
        public string Opener
        {
            get { return _opener; }
            set
            {
                _opener = value;

                // The match is exact and case-sensitive. Firmware mode disables skipping and
                // relabels the install button. Any other value restores the application-update
                // wording.
                if (_opener == "firmwareupdater")
                {
                    this.Text = _t("Firmware_Update");
                    btn_skip.Enabled = false;
                    btn_InstallRelaunch.Text = _t("Update");
                }
                else
                {
                    this.Text = _t("Updater_Title");
                    btn_skip.Enabled = true;
                    btn_InstallRelaunch.Text = _t("Install_Relaunch");
                }
            }
        }

        /// <summary>
        /// Write-only. It passes initialLoad as true, so Width and Height are set directly before
        /// ResizeWindow runs; later page changes should use the public SwitchPage.
        /// </summary>
        public string StartUpPage
        {
            set { this.SwitchPage(value, true); }
        }

        /// <summary>
        /// Used for transitions after the form is set up; it leaves the initial direct sizing out.
        /// </summary>
        public void SwitchPage(string name)
        {
            this.SwitchPage(name, false);
        }

        private void SwitchPage(string name, bool initialLoad)
        {
            // On first load the size is set directly, so the form already has its target size
            // before ResizeWindow runs.
            if (initialLoad)
            {
                // if not main page, resize dialog as small
                if (name != "main")
                {  
                    this.Width = GetDialogWidth();
                    this.Height = GetDialogHeight();
                }
                else
                {
                    this.Width = GetFormWidth();
                    this.Height = GetFormHeight();
                }
            }

            // Every call resizes the window, not only the first one. For example,
            // SwitchPage("error") after the main page shrinks the form to the dialog size.
            if (name != "main")
            {
                ResizeWindow(GetDialogWidth(), GetDialogHeight());
            }
            else
            {
                ResizeWindow(GetFormWidth(), GetFormHeight());
            }

            // Tab indexes follow the order the pages are added in InitializeComponent: 0 main, 1
            // progress, 2 up-to-date, 3 error. Reordering the pages there changes which page each
            // name opens.
            switch (name)
            {
                // Resets the bar to 0 in continuous style so UpdateProgress can fill it from
                // empty. Cancel is shown and enabled again, and the install button is hidden until
                // the "install" page.
                case "download":
                    this.lbl_status.Text = _t("Downloading") + "...";
                    progressBar1.Value = 0;
                    progressBar1.Style = ProgressBarStyle.Continuous;
                    btn_cancel.Enabled = true;
                    btn_cancel.Visible = true;
                    btn_InstallRelaunch.Visible = false;
                    tabControl.SelectedIndex = 1;
                    break;
                // In Marquee style the bar animates on its own and its Value is not shown, so
                // Value is only reset for a later switch to continuous style.
                case "checking":
                    this.lbl_status.Text = _t("Checking_Updates") + "...";
                    progressBar1.Value = 0;
                    progressBar1.Style = ProgressBarStyle.Marquee;
                    btn_cancel.Enabled = true;
                    btn_cancel.Visible = true;
                    btn_InstallRelaunch.Visible = false;
                    tabControl.SelectedIndex = 1;
                    break;
                // The bar is set to full, and the install button becomes visible, so the user can
                // finish from the same progress page.
                case "install":
                    this.lbl_status.Text = IsFirmwareUpdater ? _t("Ready_Update") : _t("Ready_Install");
                    progressBar1.Value = 100;
                    progressBar1.Style = ProgressBarStyle.Continuous;

                    // Cancel stays available on the ready page only in firmware mode.
                    btn_cancel.Visible = IsFirmwareUpdater;
                    btn_cancel.Enabled = IsFirmwareUpdater;
                    btn_InstallRelaunch.Visible = true;
                    tabControl.SelectedIndex = 1;
                    break;
                // Only the tab changes here. The labels on this page come from SetVersions or
                // SetFirmwareVersion, and on the error page from ShowError.
                case "up-to-date":
                    tabControl.SelectedIndex = 2;
                    break;
                case "error":
                    tabControl.SelectedIndex = 3;
                    break;
                // An unknown name lands here and selects the main tab. It still gets the dialog
                // size, because only "main" gets the form size above.
                default:
                    // main
                    tabControl.SelectedIndex = 0;
                    break;
            }
        }

        private int GetFormWidth()
        {
            // The base width is 590 when scalingFactor is above 1 and 560 otherwise, before
            // GetScaledSize is applied.
            int w = scalingFactor > 1 ? 590 : 560;
            return GetScaledSize(w);
        }

        /// <summary>
        /// The height base is 370 at every scaling factor; only the width base depends on
        /// scalingFactor.
        /// </summary>
        private int GetFormHeight()
        {
            return GetScaledSize(370);
        }
        
        /// <summary>
        /// The release notes browser is hidden for the whole resize and shown again in
        /// OnAfterResizeWindow.
        /// </summary>
        private void OnBeforeResizeWindow()
        {
            this.releaseNotes.Visible = false;
        }

        private void OnAfterResizeWindow()
        {
            this.releaseNotes.Visible = true;
        }

        public void UpdateProgress(int value)
        {
            string desc = _t("Downloading") + "... ";
            // value must lie between 0 and 100, the bar's unchanged Minimum and Maximum, or
            // ArgumentOutOfRangeException is thrown.
            progressBar1.Value = value;
            // For example, UpdateProgress(42) moves the bar to 42 and shows "Downloading...
            // (42%)". The label reads the translated word, so it follows the current language.
            this.lbl_status.Text = desc + "(" + value + "%)";
        }

        public void SetStatusText(string name)
        {
            // Only stores the text; lbl_status is not changed here, and the page texts are set by
            // SwitchPage and UpdateProgress.
            this.statusText = name;
        }

        /// <summary>
        /// The labels are written before the page switch, so the error page appears with the new
        /// text, and it gets the dialog size like every page other than main.
        /// </summary>
        public void ShowError(string title, string msg)
        {
            this.lbl_error.Text = title;
            this.lbl_error_desc.Text = msg;
            this.SwitchPage("error");
        }

        /// <summary>
        /// Uses fixed translation keys, so every download failure shows the same title and message.
        /// </summary>
        public void ShowDownloadError()
        {
            ShowError(_t("Download_Error"), _t("Download_Error_Desc"));
        }

        /// <summary>
        /// SwitchPage("download") or SwitchPage("checking") enables the button again.
        /// </summary>
        public void DisableCancelDownloadButton()
        {
            btn_cancel.Enabled = false;
        }

        public void SetVersions(string currentVersion, string latestVersion)
        {
            // Needs at least three dot-separated parts in both versions, or the loop below throws
            // IndexOutOfRangeException. A null latest version falls back to the current one, so
            // both show the same text.
            string[] versionArr = currentVersion.Split('.');
            if (latestVersion == null) latestVersion = currentVersion;
            string[] latestVersionArr = latestVersion.Split('.');
            string cur_ver = "";
            string latest_ver = "";

            for (int i = 0; i < 3; i++)
            {
                if (i > 0)
                {
                    cur_ver += ".";
                    latest_ver += ".";
                }
                cur_ver += versionArr[i];
                latest_ver += latestVersionArr[i];
            }
            _latestVersion = latest_ver;

            string desc = _t("Updater_Desc").Replace("[[product_name]]", _t("Window_Title"))
                                         .Replace("[[current_version]]", cur_ver)
                                         .Replace("[[latest_version]]", latest_ver);
            this.lbl_desc.Text = desc;

            desc = _t("Up_to_date_desc").Replace("[[product_name]]", _t("Window_Title"))
                                        .Replace("[[current_version]]", currentVersion);
            lbl_upToDate_desc.Text = desc;
            lbl_up_to_date.Text = _t("Up_to_date");
        }

        /// <summary>
        /// Unlike SetVersions, this replaces the header and uses both versions exactly as passed,
        /// without splitting them. A null latestVersion is formatted as an empty string.
        /// </summary>
        public void SetFirmwareVersion(string currentVersion, string latestVersion)
        {
            _latestVersion = latestVersion;
            string desc;
            this.lbl_header.Text = _t("New_Firmware_Msg");
            // {0,20} right-aligns the label in 20 characters so the two version lines line up.
            desc = string.Format("{0,20}: {1:15}{2}", _t("Current_Version"), currentVersion, Environment.NewLine + Environment.NewLine);
            // Uses the same 20-character label layout as the first line, so the two version lines
            // start their values in the same column.
            desc += string.Format("{0,20}: {1:15}", _t("New_Version"), latestVersion);
            this.lbl_desc.Text = desc;

            // Gives the up-to-date page firmware wording, overwriting the application texts from
            // SetStrings or an earlier SetVersions call.
            desc = _t("FW_Up_to_date_desc").Replace("[[product_name]]", _t("Window_Title"))
                                        .Replace("[[current_version]]", currentVersion);
            lbl_upToDate_desc.Text = desc;
            lbl_up_to_date.Text = _t("FW_Up_to_date");
        }

        /// <summary>
        /// Each call replaces the whole document. The page loads asynchronously, and
        /// releaseNotes_DocumentCompleted adds the style rules once loading finishes.
        /// </summary>
        public void SetReleaseNotes(string notes)
        {
            // notes is inserted as raw HTML markup inside the body.
            this.releaseNotes.DocumentText = "<html><body>" + notes + "</body></html>";
        }

        /**
         * Note: Set style here to secure the style, because style defined with <style></style> in webBrowser may be compromised when the SetReleaseNotes is called.
         */ 
        private void releaseNotes_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // This handler runs after every load, so each SetReleaseNotes call gets these rules
            // again. The -1 index appends each rule at the end of the sheet.
            IHTMLStyleSheet styleSheet = ((IHTMLDocument2)this.releaseNotes.Document.DomDocument).createStyleSheet("", 0);
            styleSheet.addRule("body", "font-family: arial, san-serif; font-size: 12px; margin:0; padding:10px;", -1);
            styleSheet.addRule("h3", "margin:10px 0; font-size:16px;", -1);
            styleSheet.addRule("ul", "margin: 5px 0 0 24px;padding:0;", -1);
        }

        /// <summary>
        /// Disposes the component container only on an explicit dispose and only when it is
        /// non-null, then lets the base form release the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree. The pages are added to tabControl as main, progress, up-to-date
        /// and error, giving SwitchPage its indexes 0 to 3. The install-and-relaunch button starts
        /// hidden, and the release notes browser has navigation, drop and its context menu turned
        /// off.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tabControl = new GRaidConfigurator.Controls.CustomTabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.btn_skip = new System.Windows.Forms.Button();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.btn_install = new System.Windows.Forms.Button();
            this.btn_remindLater = new System.Windows.Forms.Button();
            this.lbl_release_notes = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.lbl_header = new System.Windows.Forms.Label();
            this.lbl_desc = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.releaseNotes = new System.Windows.Forms.WebBrowser();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_InstallRelaunch = new System.Windows.Forms.Button();
            this.lbl_status = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.lbl_upToDate_desc = new System.Windows.Forms.Label();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this.btn_ok = new System.Windows.Forms.Button();
            this.lbl_up_to_date = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.flowLayoutPanel5 = new System.Windows.Forms.FlowLayoutPanel();
            this.btn_errOK = new System.Windows.Forms.Button();
            this.lbl_error_desc = new System.Windows.Forms.Label();
            this.lbl_error = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.flowLayoutPanel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = GRaidConfigurator.Properties.Resources.Img_GR_Icon;
            this.pictureBox1.Location = new System.Drawing.Point(16, 16);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Controls.Add(this.tabPage4);
            this.tabControl.Location = new System.Drawing.Point(89, 16);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(445, 325);
            this.tabControl.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage1.Controls.Add(this.btn_skip);
            this.tabPage1.Controls.Add(this.flowLayoutPanel2);
            this.tabPage1.Controls.Add(this.lbl_release_notes);
            this.tabPage1.Controls.Add(this.flowLayoutPanel1);
            this.tabPage1.Controls.Add(this.panel1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(437, 299);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "tabPage1";
            // 
            // btn_skip
            // 
            this.btn_skip.AutoSize = true;
            this.btn_skip.Location = new System.Drawing.Point(0, 276);
            this.btn_skip.Margin = new System.Windows.Forms.Padding(0);
            this.btn_skip.MinimumSize = new System.Drawing.Size(80, 23);
            this.btn_skip.Name = "btn_skip";
            this.btn_skip.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btn_skip.Size = new System.Drawing.Size(114, 23);
            this.btn_skip.TabIndex = 5;
            this.btn_skip.Text = "Skip this version";
            this.btn_skip.UseVisualStyleBackColor = true;
            this.btn_skip.Click += new System.EventHandler(this.btn_skip_Click);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.Controls.Add(this.btn_install);
            this.flowLayoutPanel2.Controls.Add(this.btn_remindLater);
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(153, 276);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(283, 23);
            this.flowLayoutPanel2.TabIndex = 8;
            // 
            // btn_install
            // 
            this.btn_install.AutoSize = true;
            this.btn_install.Location = new System.Drawing.Point(183, 0);
            this.btn_install.Margin = new System.Windows.Forms.Padding(0);
            this.btn_install.MinimumSize = new System.Drawing.Size(80, 23);
            this.btn_install.Name = "btn_install";
            this.btn_install.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btn_install.Size = new System.Drawing.Size(100, 23);
            this.btn_install.TabIndex = 7;
            this.btn_install.Text = "Install update";
            this.btn_install.UseVisualStyleBackColor = true;
            this.btn_install.Click += new System.EventHandler(this.btn_install_Click);
            // 
            // btn_remindLater
            // 
            this.btn_remindLater.AutoSize = true;
            this.btn_remindLater.Location = new System.Drawing.Point(64, 0);
            this.btn_remindLater.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.btn_remindLater.MinimumSize = new System.Drawing.Size(80, 23);
            this.btn_remindLater.Name = "btn_remindLater";
            this.btn_remindLater.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btn_remindLater.Size = new System.Drawing.Size(113, 23);
            this.btn_remindLater.TabIndex = 6;
            this.btn_remindLater.Text = "Remind me later";
            this.btn_remindLater.UseVisualStyleBackColor = true;
            this.btn_remindLater.Click += new System.EventHandler(this.btn_remindLater_Click);
            // 
            // lbl_release_notes
            // 
            this.lbl_release_notes.AutoSize = true;
            this.lbl_release_notes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_release_notes.Location = new System.Drawing.Point(0, 82);
            this.lbl_release_notes.Name = "lbl_release_notes";
            this.lbl_release_notes.Size = new System.Drawing.Size(92, 13);
            this.lbl_release_notes.TabIndex = 4;
            this.lbl_release_notes.Text = "Release notes:";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.lbl_header);
            this.flowLayoutPanel1.Controls.Add(this.lbl_desc);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(432, 75);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // lbl_header
            // 
            this.lbl_header.AutoSize = true;
            this.lbl_header.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_header.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.lbl_header.Location = new System.Drawing.Point(3, 0);
            this.lbl_header.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
            this.lbl_header.Name = "lbl_header";
            this.lbl_header.Size = new System.Drawing.Size(425, 34);
            this.lbl_header.TabIndex = 0;
            this.lbl_header.Text = "A new version of G-RAID with Thunderbolt Configurator is available!";
            // 
            // lbl_desc
            // 
            this.lbl_desc.AutoSize = true;
            this.lbl_desc.Location = new System.Drawing.Point(3, 44);
            this.lbl_desc.Name = "lbl_desc";
            this.lbl_desc.Size = new System.Drawing.Size(425, 26);
            this.lbl_desc.TabIndex = 1;
            this.lbl_desc.Text = "G-RAID with Thunderbolt Configurator 0.4.0 is now available(you have 0.3.0). Would you like to download it now?";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.releaseNotes);
            this.panel1.Location = new System.Drawing.Point(2, 100);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(434, 167);
            this.panel1.TabIndex = 1;
            // 
            // releaseNotes
            // 
            this.releaseNotes.AllowNavigation = false;
            this.releaseNotes.AllowWebBrowserDrop = false;
            this.releaseNotes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.releaseNotes.IsWebBrowserContextMenuEnabled = false;
            this.releaseNotes.Location = new System.Drawing.Point(0, 0);
            this.releaseNotes.MinimumSize = new System.Drawing.Size(20, 20);
            this.releaseNotes.Name = "releaseNotes";
            this.releaseNotes.Size = new System.Drawing.Size(430, 163);
            this.releaseNotes.TabIndex = 0;
            this.releaseNotes.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.releaseNotes_DocumentCompleted);
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage2.Controls.Add(this.flowLayoutPanel3);
            this.tabPage2.Controls.Add(this.lbl_status);
            this.tabPage2.Controls.Add(this.progressBar1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(437, 299);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "tabPage2";
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.Controls.Add(this.btn_cancel);
            this.flowLayoutPanel3.Controls.Add(this.btn_InstallRelaunch);
            this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(15, 78);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(293, 23);
            this.flowLayoutPanel3.TabIndex = 3;
            // 
            // btn_cancel
            // 
            this.btn_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_cancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btn_cancel.Location = new System.Drawing.Point(213, 0);
            this.btn_cancel.Margin = new System.Windows.Forms.Padding(12, 0, 0, 0);
            this.btn_cancel.MinimumSize = new System.Drawing.Size(80, 23);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btn_cancel.Size = new System.Drawing.Size(80, 23);
            this.btn_cancel.TabIndex = 2;
            this.btn_cancel.Text = "Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // btn_InstallRelaunch
            // 
            this.btn_InstallRelaunch.AutoSize = true;
            this.btn_InstallRelaunch.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btn_InstallRelaunch.Location = new System.Drawing.Point(67, 0);
            this.btn_InstallRelaunch.Margin = new System.Windows.Forms.Padding(0);
            this.btn_InstallRelaunch.MinimumSize = new System.Drawing.Size(80, 23);
            this.btn_InstallRelaunch.Name = "btn_InstallRelaunch";
            this.btn_InstallRelaunch.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btn_InstallRelaunch.Size = new System.Drawing.Size(134, 23);
            this.btn_InstallRelaunch.TabIndex = 3;
            this.btn_InstallRelaunch.Text = "Install and Relaunch";
            this.btn_InstallRelaunch.UseVisualStyleBackColor = true;
            this.btn_InstallRelaunch.Visible = false;
            this.btn_InstallRelaunch.Click += new System.EventHandler(this.btn_InstallRelaunch_Click);
            // 
            // lbl_status
            // 
            this.lbl_status.AutoSize = true;
            this.lbl_status.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_status.Location = new System.Drawing.Point(4, 4);
            this.lbl_status.Name = "lbl_status";
            this.lbl_status.Size = new System.Drawing.Size(103, 15);
            this.lbl_status.TabIndex = 0;
            this.lbl_status.Text = "Downloading...";
            this.lbl_status.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(7, 32);
            this.progressBar1.MarqueeAnimationSpeed = 20;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(300, 16);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 0;
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage3.Controls.Add(this.lbl_upToDate_desc);
            this.tabPage3.Controls.Add(this.flowLayoutPanel4);
            this.tabPage3.Controls.Add(this.lbl_up_to_date);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(437, 299);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "tabPage3";
            // 
            // lbl_upToDate_desc
            // 
            this.lbl_upToDate_desc.AutoSize = true;
            this.lbl_upToDate_desc.Location = new System.Drawing.Point(4, 28);
            this.lbl_upToDate_desc.MaximumSize = new System.Drawing.Size(305, 0);
            this.lbl_upToDate_desc.MinimumSize = new System.Drawing.Size(305, 0);
            this.lbl_upToDate_desc.Name = "lbl_upToDate_desc";
            this.lbl_upToDate_desc.Size = new System.Drawing.Size(305, 26);
            this.lbl_upToDate_desc.TabIndex = 2;
            this.lbl_upToDate_desc.Text = "G-RAID with Thunderbolt Configurator 0.1 is currently the newest version available.";
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.Controls.Add(this.btn_ok);
            this.flowLayoutPanel4.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel4.Location = new System.Drawing.Point(15, 78);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.flowLayoutPanel4.Size = new System.Drawing.Size(293, 23);
            this.flowLayoutPanel4.TabIndex = 1;
            // 
            // btn_ok
            // 
            this.btn_ok.AutoSize = true;
            this.btn_ok.Location = new System.Drawing.Point(213, 0);
            this.btn_ok.Margin = new System.Windows.Forms.Padding(0);
            this.btn_ok.MinimumSize = new System.Drawing.Size(80, 23);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btn_ok.Size = new System.Drawing.Size(80, 23);
            this.btn_ok.TabIndex = 0;
            this.btn_ok.Text = "OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // lbl_up_to_date
            // 
            this.lbl_up_to_date.AutoSize = true;
            this.lbl_up_to_date.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_up_to_date.Location = new System.Drawing.Point(4, 4);
            this.lbl_up_to_date.Name = "lbl_up_to_date";
            this.lbl_up_to_date.Size = new System.Drawing.Size(122, 15);
            this.lbl_up_to_date.TabIndex = 0;
            this.lbl_up_to_date.Text = "You\'re up-to-date!";
            // 
            // tabPage4
            // 
            this.tabPage4.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage4.Controls.Add(this.flowLayoutPanel5);
            this.tabPage4.Controls.Add(this.lbl_error_desc);
            this.tabPage4.Controls.Add(this.lbl_error);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(437, 299);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "tabPage4";
            // 
            // flowLayoutPanel5
            // 
            this.flowLayoutPanel5.Controls.Add(this.btn_errOK);
            this.flowLayoutPanel5.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel5.Location = new System.Drawing.Point(15, 78);
            this.flowLayoutPanel5.Name = "flowLayoutPanel5";
            this.flowLayoutPanel5.Size = new System.Drawing.Size(293, 23);
            this.flowLayoutPanel5.TabIndex = 4;
            // 
            // btn_errOK
            // 
            this.btn_errOK.AutoSize = true;
            this.btn_errOK.Location = new System.Drawing.Point(213, 0);
            this.btn_errOK.Margin = new System.Windows.Forms.Padding(0);
            this.btn_errOK.MinimumSize = new System.Drawing.Size(80, 23);
            this.btn_errOK.Name = "btn_errOK";
            this.btn_errOK.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.btn_errOK.Size = new System.Drawing.Size(80, 23);
            this.btn_errOK.TabIndex = 0;
            this.btn_errOK.Text = "OK";
            this.btn_errOK.UseVisualStyleBackColor = true;
            this.btn_errOK.Click += new System.EventHandler(this.btn_errOK_Click);
            // 
            // lbl_error_desc
            // 
            this.lbl_error_desc.AutoSize = true;
            this.lbl_error_desc.Location = new System.Drawing.Point(4, 28);
            this.lbl_error_desc.MaximumSize = new System.Drawing.Size(305, 0);
            this.lbl_error_desc.MinimumSize = new System.Drawing.Size(305, 0);
            this.lbl_error_desc.Name = "lbl_error_desc";
            this.lbl_error_desc.Size = new System.Drawing.Size(305, 13);
            this.lbl_error_desc.TabIndex = 3;
            this.lbl_error_desc.Text = "Please try again later.";
            // 
            // lbl_error
            // 
            this.lbl_error.AutoSize = true;
            this.lbl_error.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_error.Location = new System.Drawing.Point(4, 4);
            this.lbl_error.Name = "lbl_error";
            this.lbl_error.Size = new System.Drawing.Size(111, 15);
            this.lbl_error.TabIndex = 1;
            this.lbl_error.Text = "Donwload Error!";
            // 
            // AppUpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(553, 356);
            this.ControlBox = false;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AppUpdateForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Software Update";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.flowLayoutPanel4.ResumeLayout(false);
            this.flowLayoutPanel4.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.flowLayoutPanel5.ResumeLayout(false);
            this.flowLayoutPanel5.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
