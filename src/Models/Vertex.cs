/*
 * Holds one track vertex as twelve double properties, including x, y, lat and lon, with no
 * computation; Track keeps a list of these.
 */
namespace TelemetryViewer.Models {
    public class Vertex {
        public double v { get; set; }
        public double a { get; set; }
        public double x { get; set; }
        public double y { get; set; }
        public double r { get; set; }
        public double cord { get; set; }
        public double s { get; set; }
        public double d { get; set; }
        public double alpha { get; set; }
        public double beta { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }

    }
}
