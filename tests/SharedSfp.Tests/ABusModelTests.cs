/*
 * Tests ABusModel against a TestDriver for module M9000A. The graph output goes to a plain Data,
 * so the plotted points, unit and x axis can be read back. xUnit builds a new instance for each
 * test, so every test starts with a fresh driver, graph and model. The tests cover taking the
 * driver's limits on a module change, listing nodes for a category, and how a measurement fills
 * both the text and the graph, including an empty result.
 */
using Agilent.ModularInstruments.Core.SharedSfp.Models;
using Agilent.SA.Graph.DrawEngine.Wpf;
using Xunit;

namespace Agilent.ModularInstruments.Core.SharedSfp.Tests
{
    public class ABusModelTests
    {
        private readonly TestDriver mDriver = new TestDriver("M9000A");
        private readonly Data mGraph = new Data();
        private readonly ABusModel mModel;

        public ABusModelTests()
        {
            mModel = new ABusModel(mDriver, true) { GraphDataSet = mGraph };
        }

        [Fact]
        public void AModuleChangeTakesTheDriversLimits()
        {
            // Set before the module is chosen, so the clock rate checked below can only have been
            // picked up by the module change.
            mDriver.ABusClockRate = 100e6;

            mModel.Module = mModel.ModuleItems[0];

            Assert.Equal(100e6, mModel.ClockRate);
            Assert.Equal(new[] { 100, 1000, 1, 512 }, new[] { mModel.MinSamplePeriod, mModel.MaxSamplePeriod, mModel.MinPoints, mModel.MaxPoints });
        }

        [Fact]
        public void NodesAreListedByCategoryAndSorted()
        {
            mModel.NodeCategory = "Carrier";

            Assert.Equal(new[] { "OcxoLvl", "Temp", "Vcc" }, mModel.NodeNameItems);
            Assert.Contains("GetABusNodeList M9000A 1", mDriver.Calls);
        }

        [Fact]
        public void MeasureFillsTheTextAndTheGraph()
        {
            mModel.NodeName = "Vcc";
            mModel.SamplePeriod = 1000;
            mModel.Averages = 2;
            mModel.IgnorePoints = 1;
            // Each setting appears in the logged driver call below, in the order node, sample
            // period, averages, ignored points, points.
            mModel.Points = 3;

            Assert.True(mModel.OnAction(ActionItemTags.ButtonMeasureABus, null));

            Assert.Contains("MeasureABus M9000A Vcc 1000 2 1 3", mDriver.Calls);
            // One value per line, each followed by a carriage return, including the last.
            Assert.Equal("0.5\r0.25\r0.125\r", mModel.Data);
            Assert.Equal(new[] { 0.5f, 0.25f, 0.125f }, mGraph.Points);
            Assert.Equal("V", mGraph.YUnit);
            Assert.Equal(0.0, mGraph.XFirst);
            // 1000 / 200e6 / 2 is 2.5e-6 between plotted points.
            Assert.Equal(1000 / 200e6 / 2, mGraph.XDelta);
        }

        [Fact]
        public void AnEmptyMeasurementClearsTheGraph()
        {
            // A first measurement fills the graph, so the empty one that follows has points to
            // clear.
            mModel.OnAction(ActionItemTags.ButtonMeasureABus, null);
            mDriver.ABusData = new double[0];

            mModel.OnAction(ActionItemTags.ButtonMeasureABus, null);

            Assert.Empty(mGraph.Points);
            Assert.Equal("", mModel.Data);
        }
    }
}
