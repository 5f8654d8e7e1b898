/*
 * Code-behind for the register panel: it accepts only a RegisterModel as its binding context,
 * re-reads two bindings on refresh, and forwards button clicks to that model's OnAction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Agilent.ModularInstruments.Core.SharedSfp.Models;

// ReSharper disable CheckNamespace

namespace Agilent.ModularInstruments.Core.SharedSfp.Panels
{
    /// <summary>
    /// Interaction logic for RegisterPanel.xaml
    /// </summary>
    public partial class RegisterPanel : IControlPanel
    {
        private AbstractInstrModel mHandler = null;

        public RegisterPanel()
        {
            this.InitializeComponent();
        }

        #region IControlPanel implementation

        public void SetModuleContext ( AbstractInstrModel context )    // This is called after the View is built. Therefore no problem accessing visual elements.
        {
            // Any other model type is ignored, leaving the previous DataContext and handler in
            // place.
            if ( context is RegisterModel )
            {
                DataContext = context;
                mHandler = context;
            }
        }

        public void DoRefresh ()
        {
            // Pulls the current source values into the logging-level selection and the force-write
            // check state.
            UpdateTarget(mLoggingLevel.GetBindingExpression(Selector.SelectedItemProperty));
            UpdateTarget(mForceWrite.GetBindingExpression(ToggleButton.IsCheckedProperty));
        }

        private static void UpdateTarget ( System.Windows.Data.BindingExpression binding )
        {
            // GetBindingExpression returns null when the property is not bound.
            if ( binding != null )
                binding.UpdateTarget();
        }
        #endregion

        #region User interface handling

        public void OnButtonClick ( object source, RoutedEventArgs args )
        {
            if ( mHandler != null && args.OriginalSource is Button )
            {
                // The button's Tag is the action, and the model's return value decides whether the
                // click stops routing.
                args.Handled = mHandler.OnAction(((Button)args.OriginalSource).Tag, source);
            }
        }

        #endregion
    }
}
