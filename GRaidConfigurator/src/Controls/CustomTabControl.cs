/*
 * Outside the designer, answers TCM_ADJUSTRECT with 1 without passing it on, so the tab control
 * skips its own page-area adjustment.
 */
using System.Windows.Forms;

namespace GRaidConfigurator.Controls
{
    internal class CustomTabControl: TabControl
    {
        private const int TCM_ADJUSTRECT = 0x1328;

        protected override void WndProc(ref Message m)
        {
            if(m.Msg == TCM_ADJUSTRECT && !this.DesignMode)
            {
                m.Result = (System.IntPtr)1;
                return;
            }
            base.WndProc(ref m);
        }
    }
}
