/*
 * Holds a track as an ordered list of Vertex points.
 */
using System.Collections.Generic;

namespace TelemetryViewer.Models {
    public class Track {
        public List<Vertex> vertex { get; set; }
    }
}
