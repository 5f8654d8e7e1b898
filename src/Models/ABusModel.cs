/*
 * Runs analog-bus measurements on a selected module through the driver wrapper and exposes the
 * settings and results to WPF bindings. The constructor builds the module list from the driver and
 * selects the first entry. Setting Module fetches fresh clock and range limits, and setting
 * NodeCategory causes the node list to be queried again. Measure, reached through OnAction, reads
 * one node, fills the Data text and the GraphDataSet graph, and derives the time axis from
 * SamplePeriod, ClockRate and Averages. DumpAbus writes every node of the current category to a
 * text file and holds IsBusy while it runs, which disables the dump command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Agilent.ModularInstruments.Common.Sfp;
using Agilent.SA.Graph.DrawEngine.Wpf;
using Data = Agilent.SA.Graph.DrawEngine.Wpf.Data;

namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
    public class ABusModel : AbstractInstrModel
    {
        #region Private datd

        /// <summary>
        /// Every measurement, limit query and node query in this class goes through this wrapper.
        /// </summary>
        private readonly IDriverWrapper mDriver;

        /// <summary>
        /// Only ModuleVisibility reads this, so the module controls bound to it are collapsed when
        /// it is false.
        /// </summary>
        private readonly bool mIsMultiModule;

        /// <summary>
        /// Null when the driver reports no module names; NodeNameItems, Measure and DumpAbus all
        /// read Module.Model, so they need a module to exist.
        /// </summary>
        private ModuleModel mModule;

        private readonly List<ModuleModel> mModuleItems = new List<ModuleModel>();

        /// <summary>
        /// Order matters: NodeNameItems sends the position of NodeCategory in this list to the
        /// driver, so All, Carrier and Plugin map to 0, 1 and 2.
        /// </summary>
        private readonly List<string> mNodeCategoryItems = new List<string>() { "All", "Carrier", "Plugin" };

        private string mCategory = "All";

        private string mName = "OcxoLvl";

        private int mAverages = 1;

        private int mSamplePeriod = 800;

        private int mPoints = 10;

        /// <summary>
        /// Only Measure passes this value to the driver; DumpAbus always passes 0.
        /// </summary>
        private int mIgnorePoints = 0;

        /// <summary>
        /// Holds the text of the last measurement, one value per carriage-return-terminated line,
        /// and is exposed read-only through Data.
        /// </summary>
        private string mData = string.Empty;

        private ICommand mAbusDumpCommand;

        #endregion

        #region Construction

        /// <summary>
        /// These defaults stand until the Module setter runs; the first module is assigned to the
        /// field directly, so no limits are fetched and no change notification is raised here.
        /// </summary>
        public ABusModel ( IDriverWrapper driver, bool multiModule )
        {
            // Save for later user
            this.mDriver = driver;
            this.mIsMultiModule = multiModule;

            // Set some defaults
            ClockRate = 200*1e6;                        // All modules are 200MHz
            MinPoints = 1;
            MaxPoints = 2048;
            MinSamplePeriod = 800;
            MaxSamplePeriod = 65535;

            // Update modules
            foreach ( var name in this.mDriver.ModuleNames )
                mModuleItems.Add(new ModuleModel(name));
            // With no module names the list stays empty and mModule stays null.
            if ( mModuleItems.Count > 0 )
                mModule = mModuleItems[0];
        }

        #endregion

        #region AbstractInstrModel implementation

        /// <summary>
        /// Returns true only for the measure button tag, so the panel marks that click handled; any
        /// other tag, or an action that is not an ActionItemTags value, returns false.
        /// </summary>
        public override bool OnAction ( object action, object args )
        {
            if ( action is ActionItemTags )
            {
                switch ( (ActionItemTags)action )
                {
                    case ActionItemTags.ButtonMeasureABus:
                        Measure();
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region Public properties

        public Visibility ModuleVisibility
        {
            get
            {
                if ( this.mIsMultiModule == false ) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public List<ModuleModel> ModuleItems
        {
            get { return this.mModuleItems; }
        }

        public ModuleModel Module
        {
            get { return this.mModule; }
            set
            {
                this.mModule = value;
                this.OnPropertyChanged("Module");
                // Raising NodeNameItems makes bound views read that getter again, which asks the
                // driver for the new module's nodes.
                this.OnPropertyChanged("NodeNameItems");
                // Module changed. Update limits
                double clockRate;
                int minSampPeriod, maxSampPeriod;
                int minPoints, maxPoints;
                // Fetch values
                this.mDriver.GetABusLimits(out clockRate, out minSampPeriod, out maxSampPeriod, out minPoints, out maxPoints);
                // Store updates
                this.ClockRate = clockRate;
                this.MinSamplePeriod = minSampPeriod;
                this.MaxSamplePeriod = maxSampPeriod;
                this.MinPoints = minPoints;
                this.MaxPoints = maxPoints;
                // Notify
                this.OnPropertyChanged("ClockRate");
                this.OnPropertyChanged("MinSamplePeriod");
                this.OnPropertyChanged("MaxSamplePeriod");
                this.OnPropertyChanged("MinPoints");
                this.OnPropertyChanged("MaxPoints");
            }
        }

        public List<string> NodeCategoryItems
        {
            get { return this.mNodeCategoryItems; }
        }

        public string NodeCategory
        {
            get { return this.mCategory; }
            set
            {
                // The value is not checked against NodeCategoryItems; a value outside that list
                // makes IndexOf return -1, which NodeNameItems then passes to the driver
                // unchanged.
                this.mCategory = value;
                this.OnPropertyChanged("NodeCategory");
                this.OnPropertyChanged("NodeNameItems");
            }
        }

        public List<string> NodeNameItems
        {
            get
            {
                // The list is fetched anew on every read and sorted in place with the default
                // string comparer, so each binding refresh costs one driver call.
                var nodes = this.mDriver.GetABusNodeList(this.Module.Model, this.mNodeCategoryItems.IndexOf(this.NodeCategory));
                nodes.Sort();
                return nodes;
            }
        }

        public string NodeName
        {
            get { return this.mName; }
            set 
            { 
                this.mName = value;
                this.OnPropertyChanged("NodeName");
            }
        }

        public int Averages
        {
            get { return this.mAverages; }
            set
            {
                this.mAverages = value;
                this.OnPropertyChanged("Averages");
            }
        }

        public double ClockRate { get; private set; }

        public int SamplePeriod
        {
            get { return this.mSamplePeriod; }
            set
            {
                this.mSamplePeriod = value;
                this.OnPropertyChanged("SamplePeriod");
            }
        }

        public int MinSamplePeriod { get; private set; }

        public int MaxSamplePeriod { get; private set; }

        public int Points
        {
            get { return this.mPoints; }
            set
            {
                this.mPoints = value;
                this.OnPropertyChanged("Points");
            }
        }

        public int MinPoints { get; private set; }

        public int MaxPoints { get; private set; }

        public int IgnorePoints
        {
            get { return this.mIgnorePoints; }
            set
            {
                this.mIgnorePoints = value;
                this.OnPropertyChanged("IgnorePoints");
            }
        }

        /// <summary>
        /// Has no setter; Measure replaces mData and then raises the Data notification.
        /// </summary>
        public string Data { get { return this.mData; }}

        /// <summary>
        /// Must be assigned before Measure runs, because Measure writes to it without a null check.
        /// </summary>
        public Data GraphDataSet { get; set; }

        #endregion

        #region Button commands

        public ICommand AbusDumpCommand
        {
            get
            {
                // The command is created once on first read, and its can-execute test reads
                // CanDumpAbus, so it is disabled while IsBusy is true.
                if ( this.mAbusDumpCommand == null ) this.mAbusDumpCommand = new RelayCommand(DumpAbus, delegate { return CanDumpAbus; });
                return this.mAbusDumpCommand;
            }
        }

        protected bool CanDumpAbus
        {
            get { return IsBusy == false; }
        }

        #endregion

        #region Button implementation

        /// <summary>
        /// Runs from AbusDumpCommand; exceptions from the dialog, the file or the driver go to
        /// ErrorReporter instead of propagating.
        /// </summary>
        private void DumpAbus ()
        {
            try
            {
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveFileDialog.Filter = "Text file(*.TXT)|*.txt";
                saveFileDialog.Title = "ABUS Dump";
                saveFileDialog.FilterIndex = 0;
                // Cancelling skips the dump, but the finally block still sets IsBusy back to
                // false.
                if ( saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                {
                    IsBusy = true;
                    using ( StreamWriter sw = new StreamWriter(saveFileDialog.FileName) )
                    {
                        // Write header
                        sw.WriteLine("ABUS dump for Module {0} generated at {1}", Module, DateTime.Now);
                        sw.WriteLine("Node name, points");
                        // Write all node info
                        var nodes = this.NodeNameItems;
                        foreach ( var node in nodes )
                        {
                            sw.Write("{0},", node);
                            // Each node is measured with its own driver call; an exception on any
                            // node stops the loop, and the using block closes the file holding the
                            // rows written so far.
                            var data = this.mDriver.MeasureABus(this.Module.Model, node, SamplePeriod, Averages, 0, Points);
                            var dataItems = "";
                            foreach ( var d in data )
                            {
                                // Every value is followed by a comma, so values 1.5 and 2 give the
                                // row "node,1.5,2,".
                                dataItems += d.ToString();
                                dataItems += ",";
                            }
                            sw.Write(dataItems);
                            sw.WriteLine("");
                        }
                        // Write footer
                        sw.WriteLine("");
                        sw.WriteLine("End of ABUS dump for Module {0}", Module);
                    }
                }
            }
            catch ( Exception ex ) { ErrorReporter.ReportError(ex); }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Runs from OnAction for the measure button; unlike DumpAbus it does not set IsBusy.
        /// </summary>
        private void Measure ()
        {
            try
            {
                // Measure the data
                double[] data = this.mDriver.MeasureABus(this.Module.Model, this.NodeName, SamplePeriod, Averages, IgnorePoints, Points);
                // Load it in the text field
                var builder = new StringBuilder();
                // The float copy feeds the graph, so values are rounded to single precision there
                // while the text keeps the full double.
                var points = new float[data.Length];
                int index = 0;
                foreach ( double d in data )
                {
                    // Values are separated by a bare carriage return, so three values a, b and c
                    // give "a\rb\rc\r".
                    builder.Append(d).Append("\r");
                    points.SetValue(Convert.ToSingle(d), index++);
                }
                // Transfer this to the views
                mData = builder.ToString();
                // Transfer tto the graph
                if(points.Length == 0)
                {
                    GraphDataSet.Clear();
                }
                else
                {
                    GraphDataSet.DataSet(points, false, false, points.Length, 0);
                }

                // This is the y
                var nodeUnits = this.mDriver.GetABusNodeUnits(Module.Model, this.NodeName);
                GraphDataSet.YUnit = nodeUnits;
                // This is the x
                GraphDataSet.XFirst = 0.0;
                // Gives seconds per point: the defaults give 800 / 200e6 / 1 = 4e-6, and Averages
                // = 4 shortens this to 1e-6.
                GraphDataSet.XDelta = SamplePeriod/ClockRate/Averages;
                // Notify UI
                OnPropertyChanged("Data");
            }
            catch ( Exception ex )
            {
                ErrorReporter.ReportError(ex);
            }
        }

        #endregion
    }
}
