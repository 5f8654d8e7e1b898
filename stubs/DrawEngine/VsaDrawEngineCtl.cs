// Plain stand-in for the graph renderer control: it holds every setting the panels give it and
// draws nothing. Its Data keeps the points and axis values it is handed, so they can be read back.
using System.Windows.Controls;
using System.Windows.Media;

namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    // The panels set these by number; only the members they name are given names here.
    public enum NumberType { }
    public enum BorderType { }
    public enum GraphDrawType { }
    public enum DrawLimitType { }
    public enum PointDrawType { }
    public enum GridDrawType { }
    public enum MkrShapeType { }
    public enum XCoordType { }
    public enum YCoordType { Real, Imag, Magnitude, LogMagnitude }
    public enum XAxisType { Fixed, Autoscale }
    public enum YAxisType { Fixed, Autoscale }

    public class VsaDrawEngineCtl : Control
    {
        private readonly Scale mScale = new Scale();
        private readonly Markers mMarkers = new Markers();
        private readonly Data mData = new Data();

        public string Title { get; set; }
        public bool AnnIsLinesTopAuto { get; set; }
        public Color AnnXColor { get; set; }
        public Color AnnYColor { get; set; }
        public NumberType AnnXNumberType { get; set; }
        public bool AnnXVisible { get; set; }
        public bool AnnXYIsForeColor { get; set; }
        public NumberType AnnYNumberType { get; set; }
        public bool AnnYVisible { get; set; }
        public BorderType BorderStyle { get; set; }
        public short DataCount { get; set; }
        public int DebugMask { get; set; }
        public Color DrawAltColor { get; set; }
        public Color DrawColor { get; set; }
        public GraphDrawType DrawGraphType { get; set; }
        public DrawLimitType DrawLimit { get; set; }
        public float DrawLineWidth { get; set; }
        public PointDrawType DrawPointType { get; set; }
        public Color GridBackColor { get; set; }
        public Color GridBorderColor { get; set; }
        public Color GridColor { get; set; }
        public float GridBorderLineWidth { get; set; }
        public GridDrawType GridXLineType { get; set; }
        public short GridXTicks { get; set; }
        public GridDrawType GridYLineType { get; set; }
        public short GridYTicks { get; set; }
        public Color MkrColor { get; set; }
        public MkrShapeType MkrShape { get; set; }
        public float MkrsLineWidth { get; set; }
        public bool MkrVisible { get; set; }
        public string DataXUnit { get; set; }
        public string DataYUnit { get; set; }

        public Scale CScale => mScale;
        public Markers CMarkers => mMarkers;
        public Data CData => mData;
        public YAxisType SclYStyle => mScale.YStyle;

        public void RefreshIfChanged()
        {
        }
    }

    public class Scale
    {
        public double XDataMax { get; set; }
        public double XDataMin { get; set; }
        public XCoordType XCoordinate { get; set; }
        public YCoordType YCoordinate { get; set; }
        public double YMin { get; set; }
        public double YMax { get; set; }
        public double YScaleFactor { get; set; }
        public double InputImpedance { get; set; }
        public XAxisType XStyle { get; set; }
        public YAxisType YStyle { get; set; }
    }

    public class Marker
    {
        public Color Color { get; set; }
    }

    public class Markers
    {
        private readonly Marker[] mItems = { new Marker() };

        public Color Color { get; set; }

        public Marker this[int index] => mItems[index];
    }
}
