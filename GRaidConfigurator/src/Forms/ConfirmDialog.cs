/*
 * A small fixed-size modal box. Callers fill it through write-only properties and then show it. OK
 * and Cancel close it with the DialogResult each one carries, and Escape also closes it, because
 * Cancel is the form's CancelButton.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GRaidConfigurator.Forms
{
    /// <summary>
    /// A dialog with a title and a description. Type "confirm" shows OK and Cancel, and OK
    /// closes it with DialogResult.OK; type "info" shows the Cancel button alone.
    /// </summary>
    public class ConfirmDialog : Form
    {
        private Label lbl_title;
        private Label lbl_desc;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button btn_ok;
        private Button btn_cancel;

        public ConfirmDialog()
        {
            InitializeComponent();
        }

        public string Type
        {
            // Any value except "info", null included, leaves OK visible. Cancel is always shown.
            set { btn_ok.Visible = value != "info"; }
        }

        public string Title
        {
            set { lbl_title.Text = value; }
        }

        public string Description
        {
            set { lbl_desc.Text = value; }
        }

        public string OK_ButtonLabel
        {
            set { btn_ok.Text = value; }
        }

        public string Cancel_ButtonLabel
        {
            set { btn_cancel.Text = value; }
        }

        private void InitializeComponent()
        {
            this.lbl_title = new Label();
            this.lbl_desc = new Label();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.btn_ok = new Button();
            this.btn_cancel = new Button();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbl_title
            // 
            this.lbl_title.AutoSize = true;
            this.lbl_title.Font = new Font("Microsoft Sans Serif", 8.5F, FontStyle.Bold);
            this.lbl_title.Location = new Point(16, 16);
            this.lbl_title.Name = "lbl_title";
            this.lbl_title.UseMnemonic = false;
            // 
            // lbl_desc
            // 
            this.lbl_desc.Location = new Point(16, 40);
            this.lbl_desc.Name = "lbl_desc";
            this.lbl_desc.UseMnemonic = false;
            this.lbl_desc.Size = new Size(380, 60);
            this.lbl_desc.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btn_cancel);
            this.flowLayoutPanel1.Controls.Add(this.btn_ok);
            this.flowLayoutPanel1.Dock = DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Padding = new Padding(10);
            this.flowLayoutPanel1.Size = new Size(413, 45);
            // 
            // btn_ok
            // 
            this.btn_ok.DialogResult = DialogResult.OK;
            this.btn_ok.MinimumSize = new Size(80, 23);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Text = "OK";
            // 
            // btn_cancel
            // 
            this.btn_cancel.DialogResult = DialogResult.Cancel;
            this.btn_cancel.MinimumSize = new Size(80, 23);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Text = "Cancel";
            // 
            // ConfirmDialog
            // 
            this.AcceptButton = this.btn_ok;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new Size(413, 130);
            this.Controls.Add(this.lbl_title);
            this.Controls.Add(this.lbl_desc);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
