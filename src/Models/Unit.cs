/*
 * Pairs an integer id with a name, with no behaviour.
 */
namespace TelemetryViewer.Models {
    public class Unit {
        public int id { get; set; }
        public string name { get; set; }
    }
}
