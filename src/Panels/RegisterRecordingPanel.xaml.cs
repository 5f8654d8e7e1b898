/*
 * Binds checkboxes, a text box, a wait-event combo box and three duration entries to a
 * RegisterRecordingModel. The constructor sets up the duration entries. SetModuleContext must then
 * supply the model, which becomes both the DataContext and the click handler. DoRefresh re-reads
 * each bound value from the model, and Button clicks pass their Tag to the model's OnAction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.SharedSfp.Models;

namespace Agilent.ModularInstruments.Core.SharedSfp.Panels
{
	/// <summary>
	/// Interaction logic for RegisterRecordingPanel.xaml
	/// </summary>
	public partial class RegisterRecordingPanel : UserControl, IControlPanel
	{
	    // Note: must have a default constructor in order to load in VS designer.
		public RegisterRecordingPanel()
		{
			InitializeComponent();
			// One list instance is shared by all three entries and offers nanoseconds through
			// seconds.
			var duration = new List<UnitMultiplier>() { UnitMultiplier.UNIT_NS,
				                                        UnitMultiplier.UNIT_US,
				                                        UnitMultiplier.UNIT_MS,
				                                        UnitMultiplier.UNIT_S };
			// Each duration entry shows 10 digits and starts with seconds as its display unit.
			mStallDelayEntry.Digits = 10;
			mStallDelayEntry.FieldName = "Stall Delay";
			mStallDelayEntry.UnitList = duration;
			mStallDelayEntry.DisplayUnits = UnitMultiplier.UNIT_S;
			mWaitTimeoutEntry.Digits = 10;
			mWaitTimeoutEntry.FieldName = "Wait Timeout";
			mWaitTimeoutEntry.UnitList = duration;
			mWaitTimeoutEntry.DisplayUnits = UnitMultiplier.UNIT_S;
			mPlayTimeoutEntry.Digits = 10;
			mPlayTimeoutEntry.FieldName = "Play Timeout";
			mPlayTimeoutEntry.UnitList = duration;
			mPlayTimeoutEntry.DisplayUnits = UnitMultiplier.UNIT_S;
		}
        /// <summary>
        /// A context of any other model type is ignored, and the earlier handler stays in place.
        /// </summary>
        public void SetModuleContext(AbstractInstrModel context)
        {
            if (context is RegisterRecordingModel)
            {
                this.DataContext = context;
                mHandler = context;
            }
        }
        /// <summary>
        /// The wait-event combo box refreshes its text before its item list. Any control without a
        /// binding is skipped by UpdateTarget.
        /// </summary>
        public void DoRefresh()
        {
            UpdateTarget(mRecordingEnabledControl.GetBindingExpression (CheckBox.IsCheckedProperty));
            UpdateTarget(mRecordingContentsControl.GetBindingExpression(TextBox.TextProperty      ));
            UpdateTarget(mUseWaitTimeoutControl   .GetBindingExpression (CheckBox.IsCheckedProperty));
            UpdateTarget(mWaitTimeoutEntry        .GetBindingExpression (NumericEntry.ValueProperty));
            UpdateTarget(mPlayTimeoutEntry        .GetBindingExpression (NumericEntry.ValueProperty));
            UpdateTarget(mStallDelayEntry         .GetBindingExpression (NumericEntry.ValueProperty));
            UpdateTarget(mWaitEventEntry          .GetBindingExpression (ComboBox.TextProperty));
            UpdateTarget(mWaitEventEntry   		  .GetBindingExpression(ItemsControl.ItemsSourceProperty));
        }
        private static void UpdateTarget(BindingExpression binding)
        {
            if (null != binding)
            {
                binding.UpdateTarget();
            }
        }
        /// <summary>
        /// Handled takes OnAction's result, so a false result lets the click keep routing. With no
        /// model set, clicks are ignored.
        /// </summary>
        public void OnButtonClick(object source, RoutedEventArgs args)
        {
            if (null != mHandler && args.OriginalSource is Button)
            {
                args.Handled = mHandler.OnAction((args.OriginalSource as Button).Tag, source);
            }
        }
        
        AbstractInstrModel mHandler;
    }
}
