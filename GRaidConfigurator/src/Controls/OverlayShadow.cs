using System.Drawing;
using System.Windows.Forms;

namespace GRaidConfigurator.Controls
{
    /// <summary>
    /// A control that covers the form and dims it while a dialog is shown over it.
    /// </summary>
    internal class OverlayShadow : Control
    {
        public OverlayShadow()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.FromArgb(128, Color.Black);
        }
    }
}
