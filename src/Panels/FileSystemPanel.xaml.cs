/*
 * Binds a catalog list to a FileSystemModel. SetModuleContext sets the DataContext and keeps the
 * model as the handler, and it ignores any other model type. DoRefresh re-reads the catalog's
 * items source from the model. Button clicks whose original source is a Button send that button's
 * Tag to the model's OnAction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Agilent.ModularInstruments.Core.SharedSfp.Models;

namespace Agilent.ModularInstruments.Core.SharedSfp.Panels
{
    /// <summary>
    /// Interaction logic for FileSystemPanel.xaml
    /// </summary>
    public partial class FileSystemPanel : UserControl, IControlPanel
    {
        public FileSystemPanel()
        {
            InitializeComponent();
        }
        
        public void SetModuleContext(AbstractInstrModel context)
        {
            if (context is FileSystemModel)
            {
                this.DataContext = context;
                mHandler = context;
            }
        }
        
        /// <summary>
        /// Only the catalog's ItemsSource is refreshed; if it is unbound, nothing happens.
        /// </summary>
        public void DoRefresh()
        {
            UpdateTarget(mCatalog.GetBindingExpression(ItemsControl.ItemsSourceProperty));
        }
        
        private static void UpdateTarget(BindingExpression binding)
        {
            if (null != binding)
            {
                binding.UpdateTarget();
            }
        }        

        /// <summary>
        /// Until a FileSystemModel has been set, mHandler is null and clicks are ignored.
        /// </summary>
        public void OnButtonClick(object source, RoutedEventArgs args)
        {
            if (null != mHandler && args.OriginalSource is Button)
            {
                args.Handled = mHandler.OnAction((args.OriginalSource as Button).Tag, source);
            }
        }
        
        private AbstractInstrModel mHandler;
    }
}
