/*
 * Hosts a graph and four numeric entries that bind to an ABusModel. The constructor styles and
 * scales the graph through Initialize, with seconds on X and volts on Y, and then turns autoscale
 * on. SetModuleContext must be given an ABusModel before the panel does anything beyond display.
 * It sets the DataContext, hands the graph's data object to the model, and keeps the model as the
 * handler for button clicks. DoRefresh pulls current model values back into the entries, and
 * clicked buttons pass their Tag to the model's OnAction.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using Agilent.ModularInstruments.Common.Sfp;
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Agilent.SA.Graph.DrawEngine.Wpf;

namespace Agilent.ModularInstruments.Core.SharedSfp.Panels
{
    /// <summary>
    /// Interaction logic for ABusPanel.xaml
    /// </summary>
    public partial class ABusPanel : UserControl, IControlPanel
    {
        /// <summary>
        /// Vertical placement choice; Initialize picks Top for dBm units and Center for any other Y
        /// unit.
        /// </summary>
        public enum VerticalReference
        {
            Top,
            Center,
            Bottom
        }
        // Note: must have a default constructor in order to load in VS designer.
        public ABusPanel()
        {
            InitializeComponent();
            // Runs before IsAutoscaleOn is set because Initialize also captures mGraphData and
            // sets both axis styles; passing UNIT_V as the Y unit takes the linear branch.
            Initialize("Graph", UnitMultiplier.UNIT_S, UnitMultiplier.UNIT_V);
            // Sets X style and Y style to 1, the value the getter reports as autoscale on.
            this.IsAutoscaleOn   = true;
            // These entries show plain counts, so no unit multiplier is applied to their values.
            mAveragesEntry .FieldName = "Averages";
            mAveragesEntry .DisplayUnits = UnitMultiplier.UNIT_NONE;
            mSamplePeriodEntry.FieldName = "Sample Period (ticks)";
            mSamplePeriodEntry.DisplayUnits = UnitMultiplier.UNIT_NONE;
            mIgnorePointsEntry.FieldName = "Ignore Points";
            mIgnorePointsEntry.DisplayUnits = UnitMultiplier.UNIT_NONE;
            mPointsEntry.FieldName = "Points";
            mPointsEntry.DisplayUnits = UnitMultiplier.UNIT_NONE;
        }
        /// <summary>
        /// A context of any other model type is ignored, and any earlier DataContext and handler
        /// stay in place.
        /// </summary>
        public void SetModuleContext(AbstractInstrModel context)
        {
            if (context is ABusModel)
            {
                this.DataContext = context;
                (context as ABusModel).GraphDataSet = mGraphData;
                mHandler = context;
            }
        }
        /// <summary>
        /// Forces each binding to re-read its source. For the sample-period and points entries, Min
        /// and Max are refreshed before Value.
        /// </summary>
        public void DoRefresh()
        {
            UpdateTarget(mAveragesEntry.GetBindingExpression(NumericEntry.ValueProperty));
            UpdateTarget(mSamplePeriodEntry.GetBindingExpression(NumericEntry.MinProperty));
            UpdateTarget(mSamplePeriodEntry.GetBindingExpression(NumericEntry.MaxProperty));
            UpdateTarget(mSamplePeriodEntry.GetBindingExpression(NumericEntry.ValueProperty));
            UpdateTarget(mIgnorePointsEntry.GetBindingExpression(NumericEntry.ValueProperty));
            UpdateTarget(mPointsEntry.GetBindingExpression(NumericEntry.MinProperty));
            UpdateTarget(mPointsEntry.GetBindingExpression(NumericEntry.MaxProperty));
            UpdateTarget(mPointsEntry.GetBindingExpression(NumericEntry.ValueProperty));
        }
        /// <summary>
        /// GetBindingExpression returns null when the property has no binding, so unbound
        /// properties are skipped.
        /// </summary>
        private static void UpdateTarget(BindingExpression binding)
        {
            if (null != binding)
            {
                binding.UpdateTarget();
            }
        }
        
        /// <summary>
        /// Forwards only clicks whose original source is a Button, and the button's Tag names the
        /// action. Handled takes OnAction's result, so a false result lets the event keep routing.
        /// Before SetModuleContext, mHandler is null and clicks are ignored.
        /// </summary>
        public void OnButtonClick(object source, RoutedEventArgs args)
        {
            if (null != mHandler && args.OriginalSource is Button)
            {
                args.Handled = mHandler.OnAction((args.OriginalSource as Button).Tag, source);
            }
        }
        /// <summary>
        /// Applies fixed colours, fonts, grid ticks and marker settings, then picks the Y scaling
        /// from yUnits. It must run after InitializeComponent because it uses mAbusGraph.
        /// </summary>
        private void Initialize(string title, UnitMultiplier xUnits, UnitMultiplier yUnits)
        {
            mAbusGraph.Title = title;
            mAbusGraph.AnnIsLinesTopAuto = true;
            mAbusGraph.AnnXColor = Colors.White;
            mAbusGraph.AnnYColor = Colors.White;
            mAbusGraph.AnnXNumberType = (NumberType)(0);
            mAbusGraph.AnnXVisible = true;
            mAbusGraph.AnnXYIsForeColor = true;
            mAbusGraph.AnnYNumberType = (NumberType)(0);
            mAbusGraph.AnnYVisible = true;
            mAbusGraph.Background = new SolidColorBrush(Colors.Black);
            mAbusGraph.BorderStyle = (BorderType)(0);
            mAbusGraph.DataCount = 2;
            mAbusGraph.DebugMask = 0;
            mAbusGraph.DrawAltColor = Colors.Yellow;
            mAbusGraph.DrawColor = Colors.Yellow;
            mAbusGraph.DrawGraphType = (GraphDrawType)(0);
            mAbusGraph.DrawLimit = (DrawLimitType)(0);
            mAbusGraph.DrawLineWidth = 0.5f;
            mAbusGraph.DrawPointType = (PointDrawType)(0);
            mAbusGraph.FontFamily = new System.Windows.Media.FontFamily("Microsoft Sans Serif");
            mAbusGraph.FontSize = 9;
            mAbusGraph.Foreground = new SolidColorBrush(Colors.Yellow);
            mAbusGraph.GridBackColor = Colors.Black;
            mAbusGraph.GridBorderColor = Colors.Gray;
            mAbusGraph.GridColor = Colors.Gray;
            mAbusGraph.GridBorderLineWidth = 0;
            mAbusGraph.GridXLineType = (GridDrawType)(1);
            mAbusGraph.GridXTicks = 10;
            mAbusGraph.GridYLineType = (GridDrawType)(1);
            mAbusGraph.GridYTicks = 10;
            mAbusGraph.MkrColor = Colors.Green;
            mAbusGraph.CMarkers.Color = Colors.Lime;
            mAbusGraph.CMarkers[0].Color = Colors.Lime;
            mAbusGraph.MkrShape = (MkrShapeType)(0);
            mAbusGraph.MkrsLineWidth = 0.5f;
            mAbusGraph.MkrVisible = false;
            // The X data range starts at -1 to 1 until data arrives.
            mAbusGraph.CScale.XDataMax = 1;
            mAbusGraph.CScale.XDataMin = -1;
            mAbusGraph.DataXUnit = xUnits.DisplayUnits;
            mAbusGraph.CScale.XCoordinate = (XCoordType)(0);
            // For dBm the graph uses log magnitude from -100 to 0 with the reference at the top.
            // For any other unit it uses real values from -1 to 1 centred on zero. Each branch's
            // YCoordinateType assignment also calls RefreshIfChanged on the graph.
            if (UnitMultiplier.UNIT_DBM == yUnits)
            {
                this.YCoordinateType = YCoordinateTypeEnum.LogMagnitude;
                this.VerticalReferencePosition = VerticalReference.Top;
                mAbusGraph.DataYUnit = "V";
                mAbusGraph.CScale.YMin = -100;
                mAbusGraph.CScale.YMax = 0;
                mAbusGraph.CScale.InputImpedance = 500d;
            }
            else
            {
                this.YCoordinateType = YCoordinateTypeEnum.Real;
                this.VerticalReferencePosition = VerticalReference.Center;
                mAbusGraph.DataYUnit = yUnits.DisplayUnits;
                mAbusGraph.CScale.YMin = -1;
                mAbusGraph.CScale.YMax = 1;
                mAbusGraph.CScale.YScaleFactor = 1.0;
                
            }
            // Both axis styles are set to 1, the same value IsAutoscaleOn writes when it is turned
            // on.
            mAbusGraph.CScale.XStyle = (XAxisType)(1);
            mAbusGraph.CScale.YStyle = (YAxisType)(1);
            // Kept so that SetModuleContext can pass this data object to the model.
            mGraphData = mAbusGraph.CData;
            
        }
        /// <summary>
        /// The getter compares the graph's SclYStyle with 1. The setter always sets the X style to
        /// 1 and sets the Y style to 1 or 0 from value.
        /// </summary>
        public bool IsAutoscaleOn {get {return (YAxisType)1 == mAbusGraph.SclYStyle;}
                                   set {mAbusGraph.CScale.XStyle = (XAxisType)(1); // X-axis autoscale always on.
                                       mAbusGraph.CScale.YStyle = (value) ? (YAxisType)1 : (YAxisType)0;}}
        public VerticalReference VerticalReferencePosition {get {return mVerticalReference;}
                                                            set {mVerticalReference = value;}}

        /// <summary>
        /// The Description attributes give display text, for example "Log Magnitude" for
        /// LogMagnitude.
        /// </summary>
        public enum YCoordinateTypeEnum
        {
            [Description("Real")]
            Real,
            [Description("Imag")]
            Imag,
            [Description("Magnitude")]
            Magnitude,
            [Description("Log Magnitude")]
            LogMagnitude
        }

        /// <summary>
        /// The setter stores the value, maps each of the four members one-to-one to the graph's
        /// YCoordType, then asks the graph to refresh. Any other value throws after it has been
        /// stored: assigning (YCoordinateTypeEnum)7 makes the getter return 7 while the graph keeps
        /// its previous coordinate.
        /// </summary>
        public YCoordinateTypeEnum YCoordinateType
        {
            get { return this.mYCoordinateType; }
            set
            {
                this.mYCoordinateType = value;
                switch (value)
                {
                    case YCoordinateTypeEnum.Real:
                        mAbusGraph.CScale.YCoordinate = YCoordType.Real;
                        break;
                    case YCoordinateTypeEnum.Imag:
                        mAbusGraph.CScale.YCoordinate = YCoordType.Imag;
                        break;
                    case YCoordinateTypeEnum.Magnitude:
                        mAbusGraph.CScale.YCoordinate = YCoordType.Magnitude;
                        break;
                    case YCoordinateTypeEnum.LogMagnitude:
                        mAbusGraph.CScale.YCoordinate = YCoordType.LogMagnitude;
                        break;
                    default:
                        throw new Exception(string.Format("Unhandled value: {0}",value));
                }
                mAbusGraph.RefreshIfChanged();
            }
        }
        
        /// <summary>
        /// Stays null until SetModuleContext receives an ABusModel.
        /// </summary>
        AbstractInstrModel mHandler;
        private YCoordinateTypeEnum mYCoordinateType;
        /// <summary>
        /// Defaults to Center; the constructor's call to Initialize sets it again.
        /// </summary>
        VerticalReference mVerticalReference = VerticalReference.Center;
        Data mGraphData;
    }
}
