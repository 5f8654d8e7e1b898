/*
 * Code-behind for the service panel: it binds to a ServiceModel and routes button clicks,
 * identified by their Tag, to that model's OnAction.
 */
using System.Windows;
using System.Windows.Controls;
using Agilent.ModularInstruments.Core.SharedSfp.Models;

// ReSharper disable CheckNamespace

namespace Agilent.ModularInstruments.Core.SharedSfp.Panels
{
    /// <summary>
    /// Interaction logic for ServicePanel.xaml
    /// </summary>
    public partial class ServicePanel : IControlPanel
    {
        /// <summary>
        /// Stays null until a ServiceModel is supplied, and until then OnButtonClick ignores
        /// clicks.
        /// </summary>
        private AbstractInstrModel mHandler = null;

        public ServicePanel()
        {
            this.InitializeComponent();
        }

        #region IControlPanel implementation

        /// <summary>
        /// This is called after the View is built.
        /// No problems accessing visual elements
        /// </summary>
        /// <param name="context"></param>
        public void SetModuleContext ( AbstractInstrModel context )
        {
            // Other model types leave DataContext and the handler unchanged.
            if ( context is ServiceModel )
            {
                DataContext = context;
                mHandler = context;
            }
        }

        /// <summary>
        /// Nothing is re-read on refresh, so this panel's bindings update only through the model's
        /// change notifications.
        /// </summary>
        public void DoRefresh ()
        {
        }

        private static void UpdateTarget ( System.Windows.Data.BindingExpression binding )
        {
            if ( binding != null )
                binding.UpdateTarget();
        }
        #endregion

        #region User interface handling

        public void OnButtonClick ( object source, RoutedEventArgs args )
        {
            if ( mHandler != null && args.OriginalSource is Button )
            {
                // Handled follows the model's answer, so clicks the model does not consume keep
                // routing.
                args.Handled = mHandler.OnAction(((Button)args.OriginalSource).Tag, source);
            }
        }

        #endregion
    }
}
