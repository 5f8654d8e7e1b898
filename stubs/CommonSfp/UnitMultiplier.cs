// Stand-in for the common library's display units: each unit has its text and the factor that
// turns a value in that unit into the base unit, e.g. 5 ms is 5 * 1e-3 s.
namespace Agilent.ModularInstruments.Common.Sfp
{
    public class UnitMultiplier
    {
        public static readonly UnitMultiplier UNIT_NONE = new UnitMultiplier("", 1.0);
        public static readonly UnitMultiplier UNIT_S = new UnitMultiplier("s", 1.0);
        public static readonly UnitMultiplier UNIT_NS = new UnitMultiplier("ns", 1e-9);
        public static readonly UnitMultiplier UNIT_US = new UnitMultiplier("us", 1e-6);
        public static readonly UnitMultiplier UNIT_MS = new UnitMultiplier("ms", 1e-3);
        public static readonly UnitMultiplier UNIT_V = new UnitMultiplier("V", 1.0);
        public static readonly UnitMultiplier UNIT_MV = new UnitMultiplier("mV", 1e-3);
        public static readonly UnitMultiplier UNIT_DBM = new UnitMultiplier("dBm", 1.0);

        private UnitMultiplier(string displayUnits, double scale)
        {
            DisplayUnits = displayUnits;
            Scale = scale;
        }

        public string DisplayUnits { get; private set; }

        public double Scale { get; private set; }

        public override string ToString()
        {
            return DisplayUnits;
        }
    }
}
