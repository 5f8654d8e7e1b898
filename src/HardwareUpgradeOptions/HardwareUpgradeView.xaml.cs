/*
 * Dialog code-behind whose hyperlinks open their targets through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Agilent.ModularInstruments.Common.Sfp;

namespace Agilent.ModularInstruments.Core.SharedSfp.HardwareUpgradeOptions
{
    public partial class HardwareUpgradeView : BaseDialog
    {
        public HardwareUpgradeView()
        {
            InitializeComponent();
        }

        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Process.Start with a URI string lets the shell open it in its default handler, such
            // as a browser.
            Process.Start(e.Uri.ToString());
        }
    }
}
