/*
 * The main window lists the enclosures AppController finds and shows the one picked in the combo
 * box: its details, status icon, disks and rebuild progress. The user can change its RAID mode,
 * start a rebuild or flash firmware from here. OnLoad gives the controller callbacks for poll
 * updates, plug events and firmware downloads. Each long action shows a spinner, awaits the
 * controller, then rescans, so the view always shows the new state. Every redraw goes through
 * ShowDevice. Its showMode flag decides whether the configure radio buttons are reset to the
 * device's current mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using GRaidConfigurator.Interface;

namespace GRaidConfigurator.Forms
{
    /// <summary>
    /// The main window: each connected enclosure with its disks and status, kept up to date by
    /// the status polling and the plug events, and the jobs on it: configure, rebuild, updates,
    /// Disk Management, support and quit.
    /// </summary>
    public class MainForm : LocalizedForm
    {
        /// <summary>
        /// This is the shared controller instance. The device list, scanning, polling and every
        /// hardware operation live in it.
        /// </summary>
        private readonly AppController controller = AppController.Instance;

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ComboBox cmb_devices;
        private System.Windows.Forms.Label lbl_noDevice;
        private System.Windows.Forms.Panel pnl_device;
        private System.Windows.Forms.Label lbl_name;
        private System.Windows.Forms.Label lbl_typeTitle;
        private System.Windows.Forms.Label lbl_type;
        private System.Windows.Forms.Label lbl_capacityTitle;
        private System.Windows.Forms.Label lbl_capacity;
        private System.Windows.Forms.Label lbl_firmwareTitle;
        private System.Windows.Forms.Label lbl_firmware;
        private System.Windows.Forms.Label lbl_connectionTitle;
        private System.Windows.Forms.Label lbl_connection;
        private System.Windows.Forms.Label lbl_statusTitle;
        private System.Windows.Forms.PictureBox pic_status;
        private System.Windows.Forms.Label lbl_status;
        private System.Windows.Forms.ListView lst_disks;
        private System.Windows.Forms.Label lbl_rebuild;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button btn_rebuild;
        private System.Windows.Forms.GroupBox grp_configure;
        private System.Windows.Forms.RadioButton rdo_raid0;
        private System.Windows.Forms.RadioButton rdo_raid1;
        private System.Windows.Forms.RadioButton rdo_jbod;
        private System.Windows.Forms.Label lbl_raidSetName;
        private System.Windows.Forms.TextBox txt_name;
        private System.Windows.Forms.Button btn_apply;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btn_quit;
        private System.Windows.Forms.Button btn_support;
        private System.Windows.Forms.Button btn_diskManagement;
        private System.Windows.Forms.Button btn_updateFirmware;
        private System.Windows.Forms.Button btn_checkUpdates;

        public MainForm()
        {
            InitializeComponent();
            // SetStrings must come after InitializeComponent, because it writes to the controls
            // and the four disk-list column headers created there.
            SetStrings();
            SetScalingFactor();
        }

        protected override void SetStrings()
        {
            this.Text = _t("Window_Title");
            lbl_noDevice.Text = _t("No_Device");
            lbl_typeTitle.Text = _t("Type", ":");
            lbl_capacityTitle.Text = _t("Capacity", ":");
            lbl_firmwareTitle.Text = _t("Firmware", ":");
            lbl_connectionTitle.Text = _t("Connection", ":");
            lbl_statusTitle.Text = _t("Status", ":");
            lst_disks.Columns[0].Text = _t("Slot");
            lst_disks.Columns[1].Text = _t("Model");
            lst_disks.Columns[2].Text = _t("Capacity");
            lst_disks.Columns[3].Text = _t("Status");
            btn_rebuild.Text = _t("Rebuild");
            grp_configure.Text = _t("Configure");
            rdo_raid0.Text = AppResources.GetDeviceType(MODE.RAID0);
            rdo_raid1.Text = AppResources.GetDeviceType(MODE.RAID1);
            rdo_jbod.Text = AppResources.GetDeviceType(MODE.JBOD);
            lbl_raidSetName.Text = _t("RAIDSet_Name", ":");
            // Each call to SetStrings also puts the default name back into the name box.
            txt_name.Text = AppConstant.DEFAULT_RAIDSET_NAME;
            btn_apply.Text = _t("Apply");
            btn_checkUpdates.Text = _t("Check_Updates");
            btn_updateFirmware.Text = _t("Update_Firmware");
            btn_diskManagement.Text = _t("Disk_Management");
            btn_support.Text = _t("Support");
            btn_quit.Text = _t("Quit");
        }

        /// <summary>
        /// Hands AppController the window's handlers, registers for plug events and scans.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A poll redraws with showMode false, so a mode the user has picked but not applied is
            // not undone. A plug event runs a full Rescan instead.
            controller.DeviceInfoUpdated = () => InvokeAction(() => ShowDevice(SelectedDevice, false));
            controller.OnDeviceEvent = () => InvokeAction(async () => await Rescan());
            controller.StartUpdateFirmware = downloaded => InvokeAction(() => FlashFirmware(downloaded));
            // This registration is undone in OnFormClosed, together with the polling that Rescan
            // starts.
            controller.RegisterDeviceNotification(Handle);
            await Rescan();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            controller.StopMonitorDeviceStatus();
            controller.UnRegisterDeviceNotification();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Scans, shows what was found and starts the status polling again, which the scan stops.
        /// </summary>
        private async Task Rescan()
        {
            await controller.ScanForDevices();
            ShowDevices();
            // Polling restarts only after the list is rebuilt, so the poll callback finds the new
            // selection.
            controller.StartMonitorDeviceStatus();
        }

        private IDevice SelectedDevice
        {
            // A SelectedIndex of -1 (nothing selected, or an empty list) is clamped to 0, so the
            // first device stands in. Callers still check the result for null.
            get { return controller.GetDeviceByIndex(Math.Max(0, cmb_devices.SelectedIndex)); }
        }

        /// <summary>
        /// Device.Mode 1 maps to RAID0 and 2 to RAID1. Every other value, 0 included, is treated as
        /// JBOD.
        /// </summary>
        private static MODE GetMode(IDevice device)
        {
            switch (device.Mode)
            {
                case 1:
                    return MODE.RAID0;
                case 2:
                    return MODE.RAID1;
                default:
                    return MODE.JBOD;
            }
        }

        private void ShowDevices()
        {
            List<IDevice> devices = controller.devices ?? new List<IDevice>();
            // The old index is kept before Clear resets it to -1. For example, if index 2 was
            // selected and a rescan finds two devices, Min(2, 1) selects index 1.
            int selected = Math.Max(0, cmb_devices.SelectedIndex);
            cmb_devices.Items.Clear();
            foreach (IDevice device in devices)
            {
                cmb_devices.Items.Add(device.Name + " (" + device.SerialNumber + ")");
            }
            if (devices.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which already shows the device
                // once with showMode true.
                cmb_devices.SelectedIndex = Math.Min(selected, devices.Count - 1);
            }
            cmb_devices.Visible = pnl_device.Visible = btn_updateFirmware.Enabled = devices.Count > 0;
            lbl_noDevice.Visible = devices.Count == 0;
            // When the list is empty this returns at the null check, and the panel is hidden
            // anyway.
            ShowDevice(SelectedDevice, true);
        }

        /// <summary>
        /// Shows the device; after a scan (showMode) the configure choices take its mode too.
        /// </summary>
        private void ShowDevice(IDevice device, bool showMode)
        {
            if (device == null)
            {
                return;
            }
            IRAIDSet raidSet = device.GetRAIDSetByIndex(0);
            MODE mode = GetMode(device);
            bool rebuilding = device.IsRebuildInProcess();
            // Warning takes precedence over Error. A degraded RAID 1 with a missing disk shows
            // Warning. Only when nothing is rebuilding or degraded does a disconnected disk give
            // Error.
            string status = rebuilding || raidSet.Degraded ? "Warning"
                : device.Disks.TrueForAll(AppController.IsDiskConnected) ? "OK" : "Error";

            lbl_name.Text = device.Name;
            // JBOD shows the type alone. Other modes add the set name in quotes after the type.
            lbl_type.Text = AppResources.GetDeviceType(mode) + (mode == MODE.JBOD ? "" : " \"" + raidSet.Name + "\"");
            lbl_capacity.Text = AppResources.FormatCapacityGB(device.DeviceSize_GB);
            lbl_firmware.Text = AppResources.FormatFirmwareVersion(device.FirmwareVersion);
            // Any path that IsUSB rejects is labelled Thunderbolt.
            lbl_connection.Text = AppResources.IsUSB(device.DevicePath) ? "USB" : "Thunderbolt";
            pic_status.Image?.Dispose();
            pic_status.Image = status == "OK" ? AppResources.DEVICE_STATUS_IMAGE_OK
                : status == "Warning" ? AppResources.DEVICE_STATUS_IMAGE_WARN : AppResources.DEVICE_STATUS_IMAGE_ERROR;
            pic_status.Tag = status;
            // The text key is built from the status word, for example "Status_Error". While
            // rebuilding, "Rebuilding" is shown instead.
            lbl_status.Text = rebuilding ? _t("Rebuilding") : _t("Status_" + status);

            lst_disks.Items.Clear();
            foreach (IDisk disk in device.Disks)
            {
                bool connected = AppController.IsDiskConnected(disk);
                // A disconnected disk shows its slot and model with an empty capacity cell.
                lst_disks.Items.Add(new ListViewItem(new[] {
                    disk.Order.ToString(), disk.ModelNumber, connected ? AppResources.FormatCapacity(disk.Capacity) : "",
                    connected ? _t("Connected") : _t("Not_Connected") }));
            }

            // The progress bar keeps its default range of 0 to 100, so the value is a whole
            // percentage. It is 0 whenever no rebuild is running.
            int progress = rebuilding ? (int)raidSet.RebuildProgress : 0;
            lbl_rebuild.Visible = progressBar1.Visible = rebuilding;
            lbl_rebuild.Text = _t("Rebuilding") + " " + progress + "%";
            progressBar1.Value = progress;
            // The Rebuild button appears only when a source and a target disk both exist. The
            // disks themselves are discarded here and found again on click.
            btn_rebuild.Visible = FindRebuildDisks(device, out _, out _);

            if (showMode)
            {
                rdo_raid0.Checked = mode == MODE.RAID0;
                rdo_raid1.Checked = mode == MODE.RAID1;
                rdo_jbod.Checked = mode == MODE.JBOD;
            }
        }

        /// <summary>
        /// A degraded RAID 1 set is rebuilt from a connected member onto the connected disk that
        /// is outside the set, the one that came back.
        /// </summary>
        private static bool FindRebuildDisks(IDevice device, out IDisk source, out IDisk target)
        {
            IRAIDSet raidSet = device.GetRAIDSetByIndex(0);
            // Both outs are cleared first, so every false return leaves them null.
            source = target = null;
            if (GetMode(device) != MODE.RAID1 || !raidSet.Degraded)
            {
                return false;
            }
            source = raidSet.Disks.FirstOrDefault(AppController.IsDiskConnected);
            // The target must be connected and must match no member by Order. For example, with
            // disks in slots 1 and 2 and a set holding only slot 1, the source is 1 and the target
            // is 2.
            target = device.Disks.FirstOrDefault(d => AppController.IsDiskConnected(d) && !raidSet.Disks.Any(m => m.Order == d.Order));
            return source != null && target != null;
        }

        private void cmb_devices_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowDevice(SelectedDevice, true);
        }

        private async void btn_apply_Click(object sender, EventArgs e)
        {
            IDevice device = SelectedDevice;
            if (device == null)
            {
                return;
            }
            // The raw text is validated first, and only the trimmed form is sent.
            if (!AppController.IsValidRAIDSetName(txt_name.Text))
            {
                ShowInfoDialog(_t("Invalid_Name"), _t("Invalid_Name_Desc"));
                return;
            }
            string name = AppController.TrimRAIDSetName(txt_name.Text);
            if (!ShowConfirmDialog(_t("Configure"), _t("Configure_Desc")))
            {
                return;
            }
            // JBOD is chosen whenever neither RAID button is checked.
            MODE mode = rdo_raid0.Checked ? MODE.RAID0 : rdo_raid1.Checked ? MODE.RAID1 : MODE.JBOD;
            ShowLoadingIcon(_t("Configuring") + "...");
            bool success = await controller.ConfigureDevice(device, mode, name);
            // State is reset to "normal" whether the call succeeded or failed, and before the
            // rescan.
            AppController.State = "normal";
            // The rescan runs while the spinner is still up, so the new layout is in place before
            // the window becomes usable again. A failure is reported only after that.
            await Rescan();
            HideLoadingIcon();
            HideOverlay();
            if (!success)
            {
                ShowInfoDialog(_t("Configure"), _t("Operation_Failed"));
            }
        }

        /// <summary>
        /// Once the rebuild starts the enclosure drops off and comes back; the plug events then
        /// rescan and the polling shows the progress.
        /// </summary>
        private async void btn_rebuild_Click(object sender, EventArgs e)
        {
            IDevice device = SelectedDevice;
            // Short-circuit order means the confirmation appears only when a source and target
            // were found.
            if (device == null || !FindRebuildDisks(device, out IDisk source, out IDisk target)
                || !ShowConfirmDialog(_t("Rebuild"), _t("Rebuild_Desc")))
            {
                return;
            }
            ShowLoadingIcon(_t("Rebuilding") + "...");
            bool success = await controller.RebuildRAID(device, (int)source.Order, (int)target.Order);
            HideLoadingIcon();
            HideOverlay();
            if (!success)
            {
                ShowInfoDialog(_t("Rebuild"), _t("Operation_Failed"));
                // Only a failure rescans here. On success the drop-off and return of the enclosure
                // trigger the rescan.
                await Rescan();
            }
        }

        private async void btn_checkUpdates_Click(object sender, EventArgs e)
        {
            await controller.CheckUpdates(SelectedDevice);
        }

        private async void btn_updateFirmware_Click(object sender, EventArgs e)
        {
            controller.ShowCheckingFWDialog();
            // The download callback leads to FlashFirmware, the same path as
            // controller.StartUpdateFirmware set in OnLoad.
            await controller.CheckFirmwareUpdates(downloaded => InvokeAction(() => FlashFirmware(downloaded)));
        }

        /// <summary>
        /// Flashes the downloaded image with its progress beside the spinner; a refused image is
        /// reported with its message.
        /// </summary>
        private async void FlashFirmware(bool downloaded)
        {
            IDevice device = SelectedDevice;
            // A failed download, or no device, ends here without a spinner or a message.
            if (!downloaded || device == null)
            {
                return;
            }
            // The error callback stores its text here for the dialog shown after a failure.
            string message = null;
            ShowStatusIcon(_t("Updating_Firmware") + "...");
            // Each progress report redraws the status text, for example "Updating firmware...
            // 42%".
            bool success = await controller.UpdateFirmware(device.DeviceNum, controller.selectedFirmwareFile,
                percent => InvokeAction(() => ShowStatusIcon(_t("Updating_Firmware") + "... " + percent + "%")),
                error => message = error, null);
            HideStatusIcon();
            if (!success)
            {
                ShowInfoDialog(_t("Firmware_Update"), message);
            }
            // The view is rescanned after every attempt, successful or not, to pick up the new
            // firmware version.
            await Rescan();
        }

        private void btn_diskManagement_Click(object sender, EventArgs e)
        {
            // The returned task is discarded, so the click returns at once.
            _ = controller.OpenDiskManagement();
        }

        private void btn_support_Click(object sender, EventArgs e)
        {
            _ = controller.OpenUrl(AppConstant.URL_SUPPORT);
        }

        private void btn_quit_Click(object sender, EventArgs e)
        {
            controller.QuitApp();
        }

        private static Label NewLabel(string name, int x, int y)
        {
            return new Label { AutoSize = true, Location = new Point(x, y), Name = name };
        }

        /// <summary>
        /// Click is wired when the button is created, so InitializeComponent does not repeat it.
        /// </summary>
        private static Button NewButton(string name, EventHandler onClick)
        {
            Button button = new Button { AutoSize = true, MinimumSize = new Size(80, 23), Name = name, UseVisualStyleBackColor = true };
            button.Click += onClick;
            return button;
        }

        /// <summary>
        /// The device panel and the Rebuild button start hidden until a scan shows them. Column
        /// headers start empty until SetStrings fills them. The bottom row flows right to left, so
        /// btn_quit, added first, sits at the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cmb_devices = new System.Windows.Forms.ComboBox();
            this.lbl_noDevice = NewLabel("lbl_noDevice", 96, 48);
            this.pnl_device = new System.Windows.Forms.Panel();
            this.lbl_name = NewLabel("lbl_name", 0, 4);
            this.lbl_typeTitle = NewLabel("lbl_typeTitle", 0, 28);
            this.lbl_type = NewLabel("lbl_type", 104, 28);
            this.lbl_capacityTitle = NewLabel("lbl_capacityTitle", 0, 48);
            this.lbl_capacity = NewLabel("lbl_capacity", 104, 48);
            this.lbl_firmwareTitle = NewLabel("lbl_firmwareTitle", 0, 68);
            this.lbl_firmware = NewLabel("lbl_firmware", 104, 68);
            this.lbl_connectionTitle = NewLabel("lbl_connectionTitle", 0, 88);
            this.lbl_connection = NewLabel("lbl_connection", 104, 88);
            this.lbl_statusTitle = NewLabel("lbl_statusTitle", 0, 108);
            this.pic_status = new System.Windows.Forms.PictureBox();
            this.lbl_status = NewLabel("lbl_status", 128, 108);
            this.lst_disks = new System.Windows.Forms.ListView();
            this.lbl_rebuild = NewLabel("lbl_rebuild", 0, 220);
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btn_rebuild = NewButton("btn_rebuild", this.btn_rebuild_Click);
            this.grp_configure = new System.Windows.Forms.GroupBox();
            this.rdo_raid0 = new System.Windows.Forms.RadioButton();
            this.rdo_raid1 = new System.Windows.Forms.RadioButton();
            this.rdo_jbod = new System.Windows.Forms.RadioButton();
            this.lbl_raidSetName = NewLabel("lbl_raidSetName", 10, 54);
            this.txt_name = new System.Windows.Forms.TextBox();
            this.btn_apply = NewButton("btn_apply", this.btn_apply_Click);
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btn_quit = NewButton("btn_quit", this.btn_quit_Click);
            this.btn_support = NewButton("btn_support", this.btn_support_Click);
            this.btn_diskManagement = NewButton("btn_diskManagement", this.btn_diskManagement_Click);
            this.btn_updateFirmware = NewButton("btn_updateFirmware", this.btn_updateFirmware_Click);
            this.btn_checkUpdates = NewButton("btn_checkUpdates", this.btn_checkUpdates_Click);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pic_status)).BeginInit();
            this.pnl_device.SuspendLayout();
            this.grp_configure.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = GRaidConfigurator.Properties.Resources.Img_GR_Icon;
            this.pictureBox1.Location = new System.Drawing.Point(16, 16);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabStop = false;
            // 
            // cmb_devices
            // 
            this.cmb_devices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_devices.Location = new System.Drawing.Point(96, 16);
            this.cmb_devices.Name = "cmb_devices";
            this.cmb_devices.Size = new System.Drawing.Size(488, 21);
            this.cmb_devices.SelectedIndexChanged += new System.EventHandler(this.cmb_devices_SelectedIndexChanged);
            // 
            // pnl_device
            // 
            this.pnl_device.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lbl_name, this.lbl_typeTitle, this.lbl_type, this.lbl_capacityTitle, this.lbl_capacity,
                this.lbl_firmwareTitle, this.lbl_firmware, this.lbl_connectionTitle, this.lbl_connection,
                this.lbl_statusTitle, this.pic_status, this.lbl_status, this.lst_disks,
                this.lbl_rebuild, this.progressBar1, this.btn_rebuild, this.grp_configure });
            this.pnl_device.Location = new System.Drawing.Point(96, 44);
            this.pnl_device.Name = "pnl_device";
            this.pnl_device.Size = new System.Drawing.Size(488, 340);
            this.pnl_device.Visible = false;
            // 
            // lbl_name
            // 
            this.lbl_name.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.lbl_name.ForeColor = System.Drawing.SystemColors.HotTrack;
            // 
            // pic_status
            // 
            this.pic_status.Location = new System.Drawing.Point(104, 106);
            this.pic_status.Name = "pic_status";
            this.pic_status.Size = new System.Drawing.Size(20, 20);
            this.pic_status.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // lst_disks
            // 
            this.lst_disks.Columns.Add("", 40);
            this.lst_disks.Columns.Add("", 220);
            this.lst_disks.Columns.Add("", 90);
            this.lst_disks.Columns.Add("", 110);
            this.lst_disks.FullRowSelect = true;
            this.lst_disks.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lst_disks.Location = new System.Drawing.Point(0, 132);
            this.lst_disks.Name = "lst_disks";
            this.lst_disks.Size = new System.Drawing.Size(488, 54);
            this.lst_disks.View = System.Windows.Forms.View.Details;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(120, 220);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(260, 16);
            // 
            // btn_rebuild
            // 
            this.btn_rebuild.Location = new System.Drawing.Point(392, 216);
            this.btn_rebuild.Visible = false;
            // 
            // grp_configure
            // 
            this.grp_configure.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.rdo_raid0, this.rdo_raid1, this.rdo_jbod, this.lbl_raidSetName, this.txt_name, this.btn_apply });
            this.grp_configure.Location = new System.Drawing.Point(0, 248);
            this.grp_configure.Name = "grp_configure";
            this.grp_configure.Size = new System.Drawing.Size(488, 88);
            // 
            // rdo_raid0, rdo_raid1, rdo_jbod
            // 
            this.rdo_raid0.AutoSize = true;
            this.rdo_raid0.Location = new System.Drawing.Point(10, 22);
            this.rdo_raid0.Name = "rdo_raid0";
            this.rdo_raid1.AutoSize = true;
            this.rdo_raid1.Location = new System.Drawing.Point(170, 22);
            this.rdo_raid1.Name = "rdo_raid1";
            this.rdo_jbod.AutoSize = true;
            this.rdo_jbod.Location = new System.Drawing.Point(330, 22);
            this.rdo_jbod.Name = "rdo_jbod";
            // 
            // txt_name
            // 
            this.txt_name.Location = new System.Drawing.Point(130, 51);
            this.txt_name.Name = "txt_name";
            this.txt_name.Size = new System.Drawing.Size(160, 20);
            // 
            // btn_apply
            // 
            this.btn_apply.Location = new System.Drawing.Point(392, 50);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.btn_quit, this.btn_support, this.btn_diskManagement, this.btn_updateFirmware, this.btn_checkUpdates });
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(16, 396);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(568, 30);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 436);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.cmb_devices);
            this.Controls.Add(this.lbl_noDevice);
            this.Controls.Add(this.pnl_device);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pic_status)).EndInit();
            this.pnl_device.ResumeLayout(false);
            this.pnl_device.PerformLayout();
            this.grp_configure.ResumeLayout(false);
            this.grp_configure.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
