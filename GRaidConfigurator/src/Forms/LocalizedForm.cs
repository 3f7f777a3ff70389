/*
 * Serves as a base form with helpers its subclasses share: localized text through AppResources, a
 * DPI scaling factor, running callbacks on the UI thread, modal confirm and info dialogs over an
 * overlay control, and bottom-left busy indicators with a status label. ResizeWindow animates the
 * form to a new size. It records the target and a per-tick step, then a 40 ms WinForms timer grows
 * or shrinks the form around its centre until no dimension changes. BeforeResizeWindow is raised
 * before the animation and AfterResizeWindow at its end. The overlay, timer, indicators and label
 * are created on first use, and scalingFactor stays 0 until SetScalingFactor runs, leaving sizes
 * unscaled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GRaidConfigurator.Controls;
using MRG.Controls.UI;

namespace GRaidConfigurator.Forms
{
    /// <summary>
    /// Called with no arguments just before a resize animation starts; the second delegate is
    /// called once the animation finishes.
    /// </summary>
    public delegate void BeforeResizeWindowHandler();
    public delegate void AfterResizeWindowHandler();

    public class LocalizedForm: Form
    {
        /// <summary>
        /// Returns the key itself when no localized text exists, so a missing entry shows up as its
        /// key.
        /// </summary>
        protected string _t(string key)
        {
            return AppResources.GetString(key);
        }

        protected string _t(string key, string suffix)
        {
            return _t(key) + suffix;
        }

        protected virtual void SetStrings()
        {

        }

        /// <summary>
        /// Computed only once per form, with 0 marking not yet computed; e.g. 144 DPI gives 144 /
        /// 96 = 1.5. If creating the Graphics fails, the factor falls back to 1, which leaves every
        /// size unscaled.
        /// </summary>
        protected void SetScalingFactor()
        {
            if(scalingFactor == 0)
            {
                try
                {
                    const float defaultDpi = 96;
                    using(Graphics graphics = CreateGraphics())
                    {
                        scalingFactor = graphics.DpiY / defaultDpi;
                    }
                } catch
                {
                    scalingFactor = 1;
                }
            }
        }

        /// <summary>
        /// Only factors above 1 change the size, rounding up: at 1.25, 429 becomes 536.25 and then
        /// 537. Factors of 0 (not computed) or at most 1 return the size unchanged.
        /// </summary>
        protected int GetScaledSize(int size)
        {
            if(scalingFactor > 1)
                return (int)Math.Ceiling(scalingFactor * size);
            return size;
        }

        /// <summary>
        /// Runs the callback synchronously on the UI thread. On the cross-thread path any exception
        /// from Invoke is discarded, including one thrown by the callback; on the UI thread it
        /// propagates to the caller.
        /// </summary>
        protected void InvokeAction(Action callback)
        {
            if(InvokeRequired)
            {
                try
                {
                    Invoke(callback);
                } catch
                {

                }
            } else
            {
                callback.Invoke();
            }
        }

        /// <summary>
        /// Per-tick step in pixels for width and height; ResizeWindow overwrites both before each
        /// animation.
        /// </summary>
        private int deltaX = 30;
        private int deltaY = 30;
        private Timer timer1;
        private IContainer components;

        private OverlayShadow overlayShadow1;

        protected void ResizeWindow(int w, int h)
        {
            // Asking for the current size does nothing, so neither event is raised.
            if(w == Width && h == Height) return;

            // Raised synchronously, before any size change or timer start.
            if(BeforeResizeWindow != null) BeforeResizeWindow();

            InitializeTimer();

            targetWindowWidth = w;
            targetWindowHeight = h;
            // The direction is fixed here so each tick moves only one way. A target equal to the
            // current dimension leaves both the grow and the shrink branch for that dimension
            // inactive.
            shrinkWindowWidth = targetWindowWidth < Width;
            shrinkWindowHeight = targetWindowHeight < Height;

            // A distance under 5 still moves one pixel per tick, so the size reaches the target.
            deltaX = Math.Max(1, Math.Abs(targetWindowWidth - Width) / 5);
            deltaY = Math.Max(1, Math.Abs(targetWindowHeight - Height) / 5);

            // With a fifth of the distance per 40 ms tick the animation takes about five steps;
            // e.g. width 400 to 650 moves 50 pixels per tick. One more tick then finds nothing to
            // change and stops the timer.
            timer1.Interval = 40;
            timer1.Enabled = true;
        }

        // Resize window
        private int targetWindowWidth;
        private int targetWindowHeight;
        private bool shrinkWindowWidth;
        private bool shrinkWindowHeight;
        /// <summary>
        /// Stays 0 until SetScalingFactor runs; every check uses "&gt; 1", so 0 behaves like no
        /// scaling.
        /// </summary>
        protected float scalingFactor;
        /// <summary>
        /// Public delegate fields, so assigning with = replaces an earlier handler.
        /// AfterResizeWindow is called from the timer tick, which a WinForms timer raises on the UI
        /// thread.
        /// </summary>
        public BeforeResizeWindowHandler BeforeResizeWindow;
        public AfterResizeWindowHandler AfterResizeWindow;

        protected bool ShowConfirmDialog(string title, string description)
        {
            string btnOK = _t("OK");
            return ShowConfirmDialog(title, description, btnOK);
        }

        protected bool ShowConfirmDialog(string title, string description,
            string btnOK)
        {
            string btnCancel = _t("Cancel");
            return ShowConfirmDialog(title, description, btnOK, btnCancel, true);
        }

        /// <summary>
        /// Who hides the overlay depends on the answer. On any result other than OK it is hidden
        /// here; on OK it stays visible and the caller must call HideOverlay when done.
        /// </summary>
        protected bool ShowConfirmDialog(string title, string description,
            string btnOK, string btnCancel, bool showOverlay)
        {
            if(showOverlay)
                ShowOverlay();

            bool isConfirmed = false;

            using(ConfirmDialog confirmDialog = new ConfirmDialog())
            {
                // The dialog size is only overridden on scaled displays; otherwise the dialog
                // keeps its own size.
                if(scalingFactor > 1)
                {
                    confirmDialog.Width = GetDialogWidth();
                    confirmDialog.Height = GetDialogHeight();
                }
                confirmDialog.Type = "confirm";
                confirmDialog.Title = title;
                confirmDialog.Description = description;
                confirmDialog.OK_ButtonLabel = btnOK;
                confirmDialog.Cancel_ButtonLabel = btnCancel;
                // ShowDialog(this) blocks until the dialog closes and makes this form its owner.
                DialogResult confirmResult = confirmDialog.ShowDialog(this);
                if(confirmResult == DialogResult.OK)
                {
                    isConfirmed = true;
                } else
                {
                    HideOverlay();
                }
            }

            return isConfirmed;
        }

        /// <summary>
        /// Unlike the confirm dialog, the overlay is always hidden after closing, even one shown
        /// earlier by other code when showOverlay is false.
        /// </summary>
        protected void ShowInfoDialog(string title, string description,
            bool showOverlay)
        {
            if(showOverlay)
                ShowOverlay();

            using(ConfirmDialog confirmDialog = new ConfirmDialog())
            {
                if(scalingFactor > 1)
                {
                    confirmDialog.Width = GetDialogWidth();
                    confirmDialog.Height = GetDialogHeight();
                }
                confirmDialog.Type = "info";
                confirmDialog.Title = title;
                confirmDialog.Description = description;
                // The OK text goes on the Cancel button label; no OK label is set for this type.
                confirmDialog.Cancel_ButtonLabel = _t("OK");
                confirmDialog.ShowDialog(this);
                HideOverlay();
            }
        }

        protected void ShowInfoDialog(string title, string description)
        {
            ShowInfoDialog(title, description, true);
        }

        protected void ShowOverlay()
        {
            // Created on first use and docked to fill the form; BringToFront puts it above the
            // form's other controls.
            InitializeOverlay();
            overlayShadow1.Visible = true;
            overlayShadow1.BringToFront();
        }

        protected void HideOverlay()
        {
            // Does nothing when the overlay was never created or is already hidden.
            if(overlayShadow1 != null && overlayShadow1.Visible)
            {
                overlayShadow1.Visible = false;
                overlayShadow1.SendToBack();
            }
        }

        // Loading Circle
        private LoadingCircle loadingCircle1;
        private Label lblStatusText;
        private LoadingCircle loadingCircle2;

        /// <summary>
        /// The loading and status indicators share one label. Each Show sets the label's text and
        /// background (light grey here, transparent for the status icon). Each Hide hides the label
        /// even if the other indicator is still using it.
        /// </summary>
        protected void ShowLoadingIcon(string text)
        {
            InitializeLoadingIcon();
            if(loadingCircle1 != null)
            {
                loadingCircle1.Visible = true;
                loadingCircle1.Active = true;
                loadingCircle1.BringToFront();
                lblStatusText.BackColor = Color.FromArgb(255, 243, 243, 243);
                lblStatusText.Visible = true;
                lblStatusText.Text = text;
                lblStatusText.BringToFront();
            }
        }

        protected void HideLoadingIcon()
        {
            if(loadingCircle1 != null)
            {
                loadingCircle1.Visible = false;
                loadingCircle1.Active = false;
                lblStatusText.Visible = false;
            }
        }

        protected void ShowStatusIcon(string text)
        {
            InitializeStatusIcon();
            if(loadingCircle2 != null)
            {
                loadingCircle2.Visible = true;
                loadingCircle2.Active = true;
                loadingCircle2.BringToFront();
                lblStatusText.BackColor = Color.Transparent;
                lblStatusText.Visible = true;
                lblStatusText.Text = text;
                lblStatusText.BringToFront();
            }
        }

        protected void HideStatusIcon()
        {
            if(loadingCircle2 != null)
            {
                loadingCircle2.Visible = false;
                loadingCircle2.Active = false;
                lblStatusText.Visible = false;
            }
        }

        /// <summary>
        /// Virtual so subclasses can supply their own size. The scaled base width is 459 instead of
        /// 429, so at 1.5 it becomes 688.5, rounded up to 689.
        /// </summary>
        protected virtual int GetDialogWidth()
        {
            int width = scalingFactor > 1 ? 459 : 429;
            return GetScaledSize(width);
        }

        protected virtual int GetDialogHeight()
        {
            // At 1.5 the height becomes 253.5, rounded up to 254.
            int height = 169;
            return GetScaledSize(height);
        }

        private Point GetStatusLabelLocation()
        {
            // Scaled forms use base y 223 instead of 233, e.g. 223 × 1.5 = 334.5, rounded up to
            // 335; x stays 55 unscaled.
            int y = scalingFactor > 1 ? 223 : 233;
            return new Point(55, GetScaledSize(y));
        }

        private Point GetStatusIconLocation()
        {
            // Same row as the status label, at the form's left edge; both indicators use this
            // position.
            int y = scalingFactor > 1 ? 223 : 233;
            return new Point(0, GetScaledSize(y));
        }

        private void InitializeOverlay()
        {
            if(overlayShadow1 == null)
            {
                overlayShadow1 = new OverlayShadow();
                overlayShadow1.Dock = DockStyle.Fill;
                overlayShadow1.Location = new Point(0, 0);
                overlayShadow1.Name = "overlayShadow1";
                overlayShadow1.TabIndex = 0;
                Controls.Add(overlayShadow1);
            }
        }

        /// <summary>
        /// Created once, so the Tick handler is attached only once however many times ResizeWindow
        /// runs.
        /// </summary>
        private void InitializeTimer()
        {
            if(timer1 == null)
            {
                components = new Container();
                timer1 = new Timer(components);
                timer1.Tick += new EventHandler(timer1_Tick);
            }
        }

        private void InitializeLoadingIcon()
        {
            if(loadingCircle1 == null)
            {
                // 
                // loadingCircle1
                // 
                this.loadingCircle1 = new LoadingCircle();
                // Anchored bottom-left, so the icon keeps its distance from the bottom edge while
                // ResizeWindow changes the form's height.
                this.loadingCircle1.Anchor = ((System.Windows.Forms.AnchorStyles)
                    (AnchorStyles.Bottom | AnchorStyles.Left));
                this.loadingCircle1.Active = false;
                this.loadingCircle1.BackColor = Color.FromArgb(255, 243, 243, 243);
                this.loadingCircle1.Color = Color.DarkGray;
                this.loadingCircle1.InnerCircleRadius = 8;
                this.loadingCircle1.Location = GetStatusIconLocation();
                this.loadingCircle1.Name = "loadingCircle1";
                this.loadingCircle1.NumberSpoke = 24;
                this.loadingCircle1.OuterCircleRadius = 9;
                this.loadingCircle1.RotationSpeed = 100;
                this.loadingCircle1.Size = new System.Drawing.Size(75, 23);
                this.loadingCircle1.SpokeThickness = 4;
                this.loadingCircle1.StylePreset = LoadingCircle.StylePresets.IE7;
                this.loadingCircle1.TabIndex = 1;
                this.loadingCircle1.Text = "loadingCircle1";
                this.loadingCircle1.Visible = false;
                Controls.Add(this.loadingCircle1);
            }
            // Runs on every show but builds the shared label only the first time.
            InitializeStatusLabel();
        }

        private void InitializeStatusIcon()
        {
            if(loadingCircle2 == null)
            {
                // 
                // loadingCircle2
                // 
                this.loadingCircle2 = new LoadingCircle();
                this.loadingCircle2.Anchor = ((System.Windows.Forms.AnchorStyles)
                    (AnchorStyles.Bottom | AnchorStyles.Left));
                this.loadingCircle2.Active = false;
                this.loadingCircle2.BackColor = System.Drawing.Color.Transparent;
                this.loadingCircle2.Color = System.Drawing.Color.DarkGray;
                this.loadingCircle2.InnerCircleRadius = 8;
                this.loadingCircle2.Location = GetStatusIconLocation();
                this.loadingCircle2.Name = "loadingCircle1";
                this.loadingCircle2.NumberSpoke = 24;
                this.loadingCircle2.OuterCircleRadius = 9;
                this.loadingCircle2.RotationSpeed = 100;
                this.loadingCircle2.Size = new System.Drawing.Size(75, 23);
                this.loadingCircle2.SpokeThickness = 4;
                this.loadingCircle2.StylePreset = LoadingCircle.StylePresets.IE7;
                this.loadingCircle2.TabIndex = 1;
                this.loadingCircle2.Text = "loadingCircle2";
                this.loadingCircle2.Visible = false;
                Controls.Add(this.loadingCircle2);
            }
            InitializeStatusLabel();
        }

        private void InitializeStatusLabel()
        {
            if(lblStatusText == null)
            {
                //
                // lblStatusText
                //
                this.lblStatusText = new Label();
                this.lblStatusText.Anchor = ((System.Windows.Forms.AnchorStyles)
                    (AnchorStyles.Bottom | AnchorStyles.Left));
                // AutoSize with a 23-pixel minimum height keeps the label as tall as the icons
                // while its width follows the text.
                this.lblStatusText.AutoSize = true;
                this.lblStatusText.BackColor = Color.FromArgb(255, 243, 243, 243);
                this.lblStatusText.Location = GetStatusLabelLocation();
                this.lblStatusText.MinimumSize = new System.Drawing.Size(0, 23);
                this.lblStatusText.Size = new System.Drawing.Size(67, 23);
                this.lblStatusText.TabIndex = 0;
                this.lblStatusText.Text = " ";
                this.lblStatusText.TextAlign = ContentAlignment.MiddleLeft;
                this.lblStatusText.Visible = false;
                Controls.Add(this.lblStatusText);
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LocalizedForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "LocalizedForm";
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Each tick moves width and height toward the target by at most one step each and shifts
        /// the location by half the change to keep the window centred. The timer stops on the first
        /// tick where neither dimension changed.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            int deltaWidth;
            int deltaHeight;
            bool shouldContinue = false;
            int deltaLocationX = 0;
            int deltaLocationY = 0;

            // Resize window width
            if(!shrinkWindowWidth && Width < targetWindowWidth)
            {
                deltaWidth = Math.Min(targetWindowWidth - Width, deltaX);
                if(deltaWidth > 0)
                {
                    // Growing by 50 moves the left edge 25 pixels left, so the window widens on
                    // both sides; integer division drops an odd pixel.
                    deltaLocationX -= deltaWidth / 2;
                    Width += deltaWidth;
                    shouldContinue = true;
                }
            }
            if(shrinkWindowWidth && Width > targetWindowWidth)
            {
                deltaWidth = Math.Min(Width - targetWindowWidth, deltaX);
                if(deltaWidth > 0)
                {
                    deltaLocationX = deltaWidth / 2;
                    Width -= deltaWidth;
                    shouldContinue = true;
                }
            }

            // Resize window height
            if(!shrinkWindowHeight && Height < targetWindowHeight)
            {
                deltaHeight = Math.Min(targetWindowHeight - Height, deltaY);
                if(deltaHeight > 0)
                {
                    deltaLocationY -= deltaHeight / 2;
                    Height += deltaHeight;
                    shouldContinue = true;
                }
            }
            if(shrinkWindowHeight && Height > targetWindowHeight)
            {
                deltaHeight = Math.Min(Height - targetWindowHeight, deltaY);
                if(deltaHeight > 0)
                {
                    // Shrinking moves the top edge down by half the change, e.g. 50 pixels shorter
                    // shifts y by +25.
                    deltaLocationY += deltaHeight / 2;
                    Height -= deltaHeight;
                    shouldContinue = true;
                }
            }

            // Change window location
            if(deltaLocationX != 0 || deltaLocationY != 0)
            {
                int locationX = Location.X + deltaLocationX, locationY = Location.Y + deltaLocationY;
                // Clamping at 0 keeps a growing window from being moved to negative screen
                // coordinates at the left or top.
                if(locationX < 0)
                    locationX = 0;
                if(locationY < 0)
                    locationY = 0;
                Location = new Point(locationX, locationY);
            }

            // Check sizing completed or not
            if(!shouldContinue)
            {
                // Targets are reset to 0 after the event, and the timer stays disabled until the
                // next ResizeWindow.
                if(AfterResizeWindow != null) AfterResizeWindow();

                targetWindowWidth = 0;
                targetWindowHeight = 0;
                timer1.Enabled = false;
            }
        }
    }
}
