/*
 * Code-behind for the firmware update dialog. The driver constructor builds the view model with
 * the window's dispatcher and sets it as DataContext before InitializeComponent, so bindings find
 * it when the XAML loads. After the first render the window stops sizing itself to its content.
 * Browse buttons pass their Tag to the view model, and closing is cancelled while the view model
 * is busy.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Agilent.ModularInstruments.Common.Sfp;
using SizeToContent=System.Windows.SizeToContent;

namespace Agilent.ModularInstruments.Core.SharedSfp.FirmwareUpdate
{
    public partial class FirmwareUpdateView : BaseDialog
    {
        private readonly FirmwareUpdateViewModel mViewModel;

        public FirmwareUpdateView()
        {
            InitializeComponent();
        }

        public FirmwareUpdateView(AbstractDriverWrapper driver)
        {
            mViewModel = new FirmwareUpdateViewModel(driver,this.Dispatcher);
            DataContext = mViewModel;
            InitializeComponent();
        }

        private void FirmwareUpdateViewContentRendered(object sender, EventArgs e)
        {
            SizeToContent = SizeToContent.Manual;
        }

        private void OnCustomClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Control;
            if (btn != null)
            {
                // The button's Tag carries the firmware item name that Browse matches against.
                mViewModel.Browse(btn.Tag.ToString());
            }
        }



        private void FirmwareDialogClosing(object sender, CancelEventArgs e)
        {
            if (mViewModel.IsBusy)
            {
                e.Cancel = true;
            }
        }
    }
}
