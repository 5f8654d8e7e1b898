// Part of the graph renderer stand-in: the data set of one trace. It keeps what it is given, with
// no plotting; Points reads the plotted values back.
namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    public class Data
    {
        public float[] Points { get; private set; } = new float[0];
        public string YUnit { get; set; }
        public double XFirst { get; set; }
        public double XDelta { get; set; }

        /// <summary>
        /// Keeps count values of data from offset on. The two flags select trace options of the
        /// renderer, which draws nothing here.
        /// </summary>
        public void DataSet(float[] data, bool complex, bool append, int count, int offset)
        {
            var points = new float[count];
            System.Array.Copy(data, offset, points, 0, count);
            Points = points;
        }

        public void Clear()
        {
            Points = new float[0];
        }
    }
}
