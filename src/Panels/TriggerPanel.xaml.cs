/*
 * Code-behind for the trigger panel bound to a TriggerDebugModel. The constructor sets up three
 * numeric entry controls with their digit counts, field names and allowed units. DoRefresh makes
 * each bound control read its source values again, and button clicks go to the model's OnAction
 * keyed by the button's Tag.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.SharedSfp.Models;

// ReSharper disable CheckNamespace

namespace Agilent.ModularInstruments.Core.SharedSfp.Panels
{
    /// <summary>
    /// Interaction logic for TriggerPanel.xaml
    /// </summary>
    public partial class TriggerPanel : IControlPanel
    {
        #region Private data

        /// <summary>
        /// Stays null until a TriggerDebugModel is supplied, and clicks are ignored until then.
        /// </summary>
        private AbstractInstrModel mHandler = null;

        #endregion

        #region Construction

        public TriggerPanel()
        {
            // Must run first, because the entry controls configured below are created when the
            // XAML loads.
            this.InitializeComponent();

            // Initialize our duration NumericEntry UI
            this.mDurationEntry.Digits = 10;
            this.mDurationEntry.FieldName = "Duration";
            this.mDurationEntry.UnitList = new List<UnitMultiplier> { UnitMultiplier.UNIT_NS, UnitMultiplier.UNIT_US, UnitMultiplier.UNIT_MS, UnitMultiplier.UNIT_S };
            this.mDurationEntry.DisplayUnits = UnitMultiplier.UNIT_S;

            // Initialize our Threshold NumericEntry UI
            this.mThresholdEntry.Digits = 4;
            this.mThresholdEntry.FieldName = "Threshold";
            this.mThresholdEntry.UnitList = new List<UnitMultiplier> { UnitMultiplier.UNIT_MV, UnitMultiplier.UNIT_V };
            this.mThresholdEntry.DisplayUnits = UnitMultiplier.UNIT_V;

            // Initialize our Delay NumericEntry UI
            this.mDelayEntry.Digits = 10;
            this.mDelayEntry.FieldName = "Delay";
            this.mDelayEntry.UnitList = new List<UnitMultiplier> { UnitMultiplier.UNIT_NS, UnitMultiplier.UNIT_US, UnitMultiplier.UNIT_MS, UnitMultiplier.UNIT_S };
            this.mDelayEntry.DisplayUnits = UnitMultiplier.UNIT_S;
        }

        #endregion

        #region IControlPanel implementation

        /// <summary>
        /// This is called after the View is built.
        /// No problems accessing visual elements
        /// </summary>
        /// <param name="context"></param>
        public void SetModuleContext ( AbstractInstrModel context )
        {
            // A context of any other type is ignored, and the panel keeps its previous binding.
            if ( context is TriggerDebugModel )
            {
                DataContext = context;
                mHandler = context;
            }
        }

        public void DoRefresh ()
        {
            // For each numeric entry the limits are read before the value, so the value arrives
            // after the range has been updated.
            UpdateTarget(this.mDurationEntry.GetBindingExpression(NumericEntry.MinProperty));
            UpdateTarget(this.mDurationEntry.GetBindingExpression(NumericEntry.MaxProperty));
            UpdateTarget(this.mDurationEntry.GetBindingExpression(NumericEntry.ValueProperty));
            UpdateTarget(this.mThresholdEntry.GetBindingExpression(NumericEntry.MinProperty));
            UpdateTarget(this.mThresholdEntry.GetBindingExpression(NumericEntry.MaxProperty));
            UpdateTarget(this.mThresholdEntry.GetBindingExpression(NumericEntry.ValueProperty));
            UpdateTarget(this.mDelayEntry.GetBindingExpression(NumericEntry.MinProperty));
            UpdateTarget(this.mDelayEntry.GetBindingExpression(NumericEntry.MaxProperty));
            UpdateTarget(this.mDelayEntry.GetBindingExpression(NumericEntry.ValueProperty));
            // The selections for mode, polarity, source, direction and termination are read again
            // from the model's current properties.
            UpdateTarget(mModeEntry.GetBindingExpression(Selector.SelectedItemProperty));
            UpdateTarget(mPolarityEntry.GetBindingExpression(Selector.SelectedItemProperty));
            UpdateTarget(mSourceEntry.GetBindingExpression(Selector.SelectedItemProperty));
            UpdateTarget(mDirectionEntry.GetBindingExpression(Selector.SelectedItemProperty));
            UpdateTarget(mTerminationEntry.GetBindingExpression(Selector.SelectedItemProperty));
            // Drive is a check box, so it is refreshed through IsChecked rather than SelectedItem.
            UpdateTarget(mDriveEntry.GetBindingExpression(ToggleButton.IsCheckedProperty));
            UpdateTarget(mPxiSelectEntry.GetBindingExpression(Selector.SelectedItemProperty));
            // Only the drive and invert check boxes refresh their checked state; the other check
            // boxes and the remaining combo boxes are not refreshed here.
            UpdateTarget(mInvertEntry.GetBindingExpression(ToggleButton.IsCheckedProperty));
        }

        private static void UpdateTarget ( System.Windows.Data.BindingExpression binding )
        {
            // Unbound properties give no expression, and the null check skips them.
            if ( binding != null )
                binding.UpdateTarget();
        }
        #endregion

        #region User interface handling

        public void OnButtonClick ( object source, RoutedEventArgs args )
        {
            if ( mHandler != null && args.OriginalSource is Button )
            {
                // The model's return value decides whether the click is marked handled.
                args.Handled = mHandler.OnAction(((Button)args.OriginalSource).Tag, source);
            }
        }

        #endregion
    }
}
