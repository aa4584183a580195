/*
 * Holds one circuit's track as a list of vertices, each with x/y, latitude/longitude and a
 * distance d, and exposes it to WPF bindings through INotifyPropertyChanged. Import loads the
 * vertices from a .nsmf JSON file and an optional .nsmc JSON config. It copies offset, rotation,
 * sectors and real length into fields, and sizes the markers and start-line geometry from the
 * track length. setPosition then places the car, either by lap distance (scaled by autoGain and
 * shifted by offset) or by latitude/longitude measured from the first vertex. Each placement is
 * appended to positionsList. GetNewConfig copies the current settings into mapConfig, and
 * SetNewConfig applies mapConfig back and writes it to disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Linq;
using TelemetryViewer.Models;
using GeoCoordinatePortable;
using System.IO;
namespace TelemetryViewer.Managers
{
    class Map : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        Domains domainsManager;
        public int idCircuit;
        string _name;
        public int positionMode;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public string name { get { return _name; } set { _name = value; NotifyPropertyChanged("name"); } }
        MapConfig _mapConfig;
        public MapConfig mapConfig { get { return _mapConfig; } set { _mapConfig = value; NotifyPropertyChanged("mapConfig"); } }
        public List<double> sectors;
        int _rot;
        public int rot { get { return _rot; } set { _rot = value; NotifyPropertyChanged("rot"); } }
        double _circuitRealLen;
        public double circuitRealLen { get { return _circuitRealLen; } set { _circuitRealLen = value; NotifyPropertyChanged("circuitRealLen"); } }
        int _offset;
        /// <summary>
        /// Setting offset also raises startVertex and sectorVertices, because both are computed
        /// from it on every read.
        /// </summary>
        public int offset { get { return _offset; } set { _offset = value; NotifyAll(); } }
        void NotifyAll()
        {
            NotifyPropertyChanged("offset");
            NotifyPropertyChanged("startVertex");
            NotifyPropertyChanged("sectorVertices");
        }
        /// <summary>
        /// Index of the first vertex whose d reaches the offset once it is wrapped into the map
        /// length. C# % keeps the sign, so negative results are moved up by the length. With a last
        /// d of 2000, offset -300 gives 1700 and offset 2300 gives 300. A result of 0 becomes 2000,
        /// which is the last vertex. For a non-empty list the last vertex always meets the test, so
        /// FindIndex never returns -1 here.
        /// </summary>
        public int offsetIndex
        {
            get
            {
                if (mapVertex.Count > 0)
                    if (offset == 0)
                        return 0;
                    else
                    {
                        int modulOffset = offset % (int)mapVertex[mapVertex.Count - 1].d;
                        int newOffset = modulOffset > 0 ? modulOffset : (int)mapVertex[mapVertex.Count - 1].d + modulOffset;
                        return mapVertex.FindIndex(v => v.d >= newOffset);
                    }
                else
                    return 0;
            }
        }
        /// <summary>
        /// Map length in map units, taken as the d of the last vertex. It is 0 for an empty map.
        /// </summary>
        public double circuitLen { get { if (mapVertex.Count > 0) return mapVertex[mapVertex.Count - 1].d; else return 0; } }
        /// <summary>
        /// Start-line marker placed at the vertex at offsetIndex. Its angle a is the direction, in
        /// degrees, from that vertex to the next one, and after the last vertex it wraps to vertex
        /// 0. Atan2 yields (-180, 180]. Values below 90 are shifted by -180, so 45 becomes -135
        /// while 120 stays 120. An empty map gives an all-zero marker.
        /// </summary>
        public SectorVertex startVertex
        {
            get
            {
                if (mapVertex.Count > 0)
                {
                    double alpha;
                    if (offsetIndex < mapVertex.Count - 1)
                        alpha = Math.Atan2(mapVertex[offsetIndex + 1].y - mapVertex[offsetIndex].y, mapVertex[offsetIndex + 1].x - mapVertex[offsetIndex].x) * 180.0 / Math.PI;
                    else
                        alpha = Math.Atan2(mapVertex[0].y - mapVertex[offsetIndex].y, mapVertex[0].x - mapVertex[offsetIndex].x) * 180.0 / Math.PI;
                    return new SectorVertex()
                    {
                        id = 0,
                        x = mapVertex[offsetIndex].x,
                        y = mapVertex[offsetIndex].y,
                        lat = mapVertex[offsetIndex].lat,
                        lon = mapVertex[offsetIndex].lon,
                        d = mapVertex[offsetIndex].d,
                        a = alpha < 90 ? alpha - 180 : alpha
                    };
                }
                else
                    return new SectorVertex() { id = 0, x = 0, y = 0, lat = 0, lon = 0, d = 0, a = 0 };
            }
        }
        /// <summary>
        /// Builds a new collection on every read, with one marker per sector boundary. The id
        /// counts from 0 in the order of sectors. It is empty until both a track and sectors are
        /// loaded.
        /// </summary>
        public ObservableCollection<SectorVertex> sectorVertices
        {
            get
            {
                if (mapVertex.Count > 0 && sectors.Count > 0)
                {
                    ObservableCollection<SectorVertex> sects = new ObservableCollection<SectorVertex>();
                    int i = 0;
                    foreach (double s in sectors)
                    {
                        // Sector boundaries are stored in real-length units and scaled to map
                        // units here; circuitRealLen 4000 over a 2000-unit map turns 1000 into
                        // 500. The offset is in map units already, as in offsetIndex.
                        int val = (int)(s * circuitLen / circuitRealLen);
                        // A negative offset is first turned into its positive equivalent, then the
                        // scaled boundary is added and the sum wrapped. With a length of 2000,
                        // offset -100 and val 500, this gives (1900 + 500) % 2000 = 400.
                        int modulOffset = ((offset < 0 ? (int)circuitLen + offset : offset) + val) % (int)circuitLen;
                        // A wrapped value of 0 becomes the full length, so the last vertex is
                        // chosen instead of searching for d >= 0.
                        int newOffset = modulOffset > 0 ? modulOffset : (int)circuitLen + modulOffset;
                        // The first vertex at or past the boundary. The last vertex has d of at
                        // least the truncated length, so one is always found.
                        Vertex item = mapVertex.Where(x => x.d >= newOffset).FirstOrDefault();
                        int itemIndex = mapVertex.IndexOf(item);
                        // The direction is taken toward the following vertex, wrapping to vertex 0
                        // after the last, the same way as in startVertex.
                        Vertex nextItem = mapVertex[itemIndex < mapVertex.Count - 1 ? itemIndex + 1 : 0];
                        double alpha = Math.Atan2(nextItem.y - item.y, nextItem.x - item.x) * 180.0 / Math.PI;
                        // The angle gets the same below-90 shift as startVertex.
                        sects.Add(new SectorVertex() { id = i++, x = item.x, y = item.y, lat = item.lat, lon = item.lon, d = item.d, a = alpha < 90 ? alpha - 180 : alpha });
                    }
                    return sects;
                }
                else
                    return new ObservableCollection<SectorVertex>();
            }
        }
        Point _position;
        /// <summary>
        /// setPosition and Import raise carPosX and carPosY themselves after setting this.
        /// </summary>
        public Point position { get { return _position; } set { _position = value; NotifyPropertyChanged("position"); NotifyPropertyChanged("posX"); NotifyPropertyChanged("posY"); } }
        /// <summary>
        /// Trail of car positions: each successful setPosition call appends one point.
        /// </summary>
        public ObservableCollection<Point> positionsList { get; set; }
        public double carPosX { get { return position.X; } }
        public double carPosY { get { return position.Y; } }
        List<Vertex> _mapVertex;
        /// <summary>
        /// Raises points together with mapVertex, since points is rebuilt from it. thickness and
        /// markerSize get their values only in Import.
        /// </summary>
        public List<Vertex> mapVertex { get { return _mapVertex; } set { _mapVertex = value; NotifyPropertyChanged("mapVertex"); NotifyPropertyChanged("points"); NotifyPropertyChanged("thickness"); NotifyPropertyChanged("markerSize"); } }
        public int thickness { get; set; }
        public int markerSize { get; set; }
        public int sectorMarkerX { get; set; }
        public int sectorMarkerY { get; set; }
        public int sectorMarkerXOffset { get; set; }
        public int sectorMarkerYOffset { get; set; }
        public int sectorMarkerXCRot { get; set; }
        public int sectorMarkerYCRot { get; set; }
        public int startMarkerX { get; set; }
        public int startMarkerY { get; set; }
        public int startMarkerXOffset { get; set; }
        public int startMarkerYOffset { get; set; }
        public int startMarkerXCRot { get; set; }
        public int startMarkerYCRot { get; set; }
        public Geometry startBlack { get; set; }
        public Geometry startWhite { get; set; }
        public Rect startView { get; set; }
        /// <summary>
        /// A new PointCollection of the vertex x/y is built on each read. The empty setter discards
        /// any assigned value.
        /// </summary>
        public PointCollection points
        {
            get
            {
                PointCollection pc = new PointCollection();
                foreach (Vertex v in mapVertex)
                    pc.Add(new Point(v.x, v.y));
                return pc;
            }
            set { }
        }
        /// <summary>
        /// The bounds over all vertices are 0 when the map is empty, and Import raises them after
        /// loading.
        /// </summary>
        public double getMaxX { get { if (mapVertex.Count > 0) return mapVertex.Max(r => r.x); else return 0; } }
        public double getMinX { get { if (mapVertex.Count > 0) return mapVertex.Min(r => r.x); else return 0; } }
        public double getMaxY { get { if (mapVertex.Count > 0) return mapVertex.Max(r => r.y); else return 0; } }
        public double getMinY { get { if (mapVertex.Count > 0) return mapVertex.Min(r => r.y); else return 0; } }
        public double totAlpha;
        /// <summary>
        /// Index where the next distance-based search starts. setPosition moves it forward and
        /// resets it to 0 when the search finds nothing.
        /// </summary>
        int autoOffset;
        double lastDistance;
        /// <summary>
        /// Multiplier applied to incoming lap distances before they are compared with map
        /// distances.
        /// </summary>
        public double autoGain = 1.0;
        public double invert = -1.0;
        public double totS;
        /// <summary>
        /// True once the scaled distance passes the last vertex's d. The offset is not applied
        /// here. It needs at least one vertex.
        /// </summary>
        public bool isLapFinish(double distance)
        {
            double realDist = distance * autoGain;
            double circuitLen = mapVertex[mapVertex.Count - 1].d;
            if (realDist > circuitLen)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Places the car by lap distance. Offset, in map units like the scaled distance, is added
        /// to it and wrapped by the map length.
        /// </summary>
        public void setPosition(double distance)
        {
            double circuitLen = mapVertex[mapVertex.Count - 1].d;
            // A negative offset counts back from the map length: offset -100 on a 2000-unit map
            // gives 1900.
            int Offset = offset < 0 ? (int)circuitLen + offset : offset;
            // With a length of 2000, offset -100, distance 300 and autoGain 1, the sum is 2200,
            // which wraps to 200.
            double realDistance = distance * autoGain;

            int modDist = (int)realDistance + Offset;
            int newDist = modDist % (int)mapVertex.Last().d;

            // Only vertices from autoOffset onward are searched, and the last one whose d is below
            // the wrapped distance is taken.
            Vertex el = mapVertex.Skip(autoOffset).LastOrDefault(x => x.d < newDist);
            // When no vertex from autoOffset on lies below the target, for example after wrapping
            // to the start of the lap, the first vertex is used and the search restarts from index
            // 0.
            if (el == null)
            {
                el = mapVertex[0];
                autoOffset = 0;
            }
            else
                autoOffset = mapVertex.FindIndex(autoOffset, c => c.d == el.d);
            lastDistance = distance;
            // Subtracting half of markerSize centres the marker on the vertex. markerSize is
            // thickness * 6, so it is always even.
            position = new Point(el.x - markerSize / 2, el.y - markerSize / 2);
            positionsList.Add(new Point(position.X, position.Y));
            NotifyPropertyChanged("carPosX");
            NotifyPropertyChanged("carPosY");
        }
        /// <summary>
        /// Turns latitude/longitude into metres from the first vertex along each axis. Coordinates
        /// outside ±90/±180 leave position and positionsList unchanged.
        /// </summary>
        public void setPosition(double lat, double lon)
        {
            double y = 0;
            double x = 0;

            // Little sanity check on the coordinates
            if (lat <= 90 && lat >= -90 && lon >= -180 && lon <= 180)
            {
                GeoCoordinate current = new GeoCoordinate(lat, lon);
                GeoCoordinate lostLon = new GeoCoordinate(mapVertex[0].lat, lon);
                GeoCoordinate lostLat = new GeoCoordinate(lat, mapVertex[0].lon);
                // The north–south distance is measured against a point on the reference latitude.
                // It is negated, so points north of the first vertex get smaller y, which is
                // higher in WPF coordinates.
                y = -Math.Sign(lat - mapVertex[0].lat) * current.GetDistanceTo(lostLon);
                // The east–west distance is measured against a point on the reference longitude,
                // positive to the east.
                x = Math.Sign(lon - mapVertex[0].lon) * current.GetDistanceTo(lostLat);
                position = new Point(x - markerSize / 2, y - markerSize / 2);
                positionsList.Add(new Point(position.X, position.Y));
                NotifyPropertyChanged("carPosX");
                NotifyPropertyChanged("carPosY");
            }
        }
        /// <summary>
        /// Counts the boundaries whose scaled map position lies below the scaled distance. With
        /// boundaries 1000 and 2500, a real length of 4000 and a map length of 2000, they sit at
        /// 500 and 1250. A distance of 800 then returns 1, and a distance before 500 returns 0. The
        /// offset is not applied here.
        /// </summary>
        public int getSectorId(double distance) { return sectors.FindLastIndex(x => (x * circuitLen / circuitRealLen < distance * autoGain)) + 1; }
        /// <summary>
        /// Returns id + 1 for the first sector marker within radius metres of the point. If none is
        /// that close, or any exception is thrown, it returns currentSector unchanged.
        /// sectorVertices is rebuilt on each call.
        /// </summary>
        public int getSectorId(double lat, double lon, int currentSector, int radius)
        {
            try
            {
                SectorVertex sector = sectorVertices.Where(x =>
                {
                    GeoCoordinate pos1 = new GeoCoordinate(lat, lon);
                    GeoCoordinate pos2 = new GeoCoordinate(x.lat, x.lon);
                    return pos1.GetDistanceTo(pos2) < Convert.ToDouble(radius);
                }).FirstOrDefault();
                return sector == null ? currentSector : sector.id + 1;
            }
            catch { return currentSector; }
        }

        /// <summary>
        /// Starts with empty lists, so the Count-guarded getters work before Import. Circuit 0 and
        /// an empty name are the initial values.
        /// </summary>
        public Map(Domains _d)
        {
            domainsManager = _d;
            mapVertex = new List<Vertex>();
            positionsList = new ObservableCollection<Point>();
            sectors = new List<double>();
            idCircuit = 0;
            name = "";
            positionMode = 0;
        }

        public void Import(int circuitId)
        {
            mapVertex = new List<Vertex>();
            // Name and path come from the circuits list entry that matches circuitId. The file
            // lives under the relative .\Maps folder.
            name = domainsManager.circuits.FirstOrDefault(c => c.id == circuitId).name;
            string path = domainsManager.circuits.FirstOrDefault(c => c.id == circuitId).path;
            string newPath = @".\Maps\" + path + ".nsmf";
            // A missing track file makes File.Open throw, and the exception is not caught here. A
            // track that fails to parse sets mapVertex to null.
            using (StreamReader sr = new StreamReader(File.Open(newPath, FileMode.Open, FileAccess.Read)))
            {
                string json = sr.ReadToEnd();
                try { mapVertex = ((Track)System.Text.Json.JsonSerializer.Deserialize(json, typeof(Track))).vertex;  }
                catch (Exception) { mapVertex = null; }
                finally { sr.Close(); }
            }
            //carico config da file
            newPath = @".\Maps\" + path + ".nsmc";
            mapConfig = new MapConfig();
            // The config file is optional. If it is absent or cannot be parsed, a default config
            // carrying only the circuit id is used.
            if (File.Exists(newPath))
            {
                using (StreamReader sr = new StreamReader(File.Open(newPath, FileMode.Open, FileAccess.Read)))
                {
                    string json = sr.ReadToEnd();
                    try
                    {
                        mapConfig = (MapConfig)System.Text.Json.JsonSerializer.Deserialize(json, typeof(MapConfig));
                    }
                    catch (Exception) { mapConfig = new MapConfig() { id = circuitId }; }
                    finally { sr.Close(); }
                }
            }
            else
                mapConfig = new MapConfig() { id = circuitId };
            positionMode = mapConfig.positionMode;
            idCircuit = mapConfig.id;
            rot = mapConfig.rotation;
            // Going through the offset setter raises offset, startVertex and sectorVertices.
            offset = mapConfig.offset;
            sectors = new List<double>(mapConfig.sectors);
            // A stored real length of 0 means the map length is used, which makes the sector scale
            // factor 1.
            circuitRealLen = mapConfig.circuitRealLen == 0 ? mapVertex.Last().d : mapConfig.circuitRealLen;

            // Marker sizes follow the map length in truncated integer steps. A length of 4200
            // gives thickness 8 and markerSize 48. Sector markers are then 8 by 64, with offsets
            // -4 and -32 and a rotation centre at 4,32.
            thickness = (int)(mapVertex.Last().d / 500);
            markerSize = thickness * 6;

            sectorMarkerX = thickness;
            sectorMarkerY = thickness * 8;
            sectorMarkerXOffset = sectorMarkerX / -2;
            sectorMarkerYOffset = sectorMarkerY / -2;
            sectorMarkerXCRot = sectorMarkerX / 2;
            sectorMarkerYCRot = sectorMarkerY / 2;

            // The start marker is three times as wide as thickness and four times as tall as it is
            // wide. Thickness 8 gives 24 by 96, with offsets -12 and -48.
            startMarkerX = thickness * 3;
            startMarkerY = thickness * 4 * 3;
            startMarkerXOffset = startMarkerX / -2;
            startMarkerYOffset = startMarkerY / -2;
            startMarkerXCRot = startMarkerX / 2;
            startMarkerYCRot = startMarkerY / 2;

            // The path data uses integer quarters and halves of startMarkerX. For a width of 24
            // the coordinates are 0, 6 and 12.
            startBlack = Geometry.Parse("M" + (startMarkerX / 4).ToString() + "," + (startMarkerX / 4).ToString() +
                " L0," + (startMarkerX / 4).ToString() +
                " 0," + (startMarkerX / 2).ToString() +
                " " + (startMarkerX / 4).ToString() + "," + (startMarkerX / 2).ToString() +
                " " + (startMarkerX / 4).ToString() + "," + (startMarkerX / 4).ToString() +
                " " + (startMarkerX / 2).ToString() + "," + (startMarkerX / 4).ToString() +
                " " + (startMarkerX / 2).ToString() + ",0 " +
                (startMarkerX / 4).ToString() + ",0 Z");

            startWhite = Geometry.Parse("M0,0 L0," + (startMarkerX / 4).ToString() +
                " 0," + (startMarkerX / 2).ToString() +
                " 0," + (startMarkerX / 4).ToString() + "," + (startMarkerX / 2).ToString() +
                "," + (startMarkerX / 4).ToString() + "  " + (startMarkerX / 2).ToString() +
                "," + (startMarkerX / 2).ToString() + "  " + (startMarkerX / 4).ToString() +
                "," + (startMarkerX / 2).ToString() + "  " + (startMarkerX / 4).ToString() +
                ",0 Z");

            // A square view box the width of the start marker.
            startView = new Rect(0, 0, startMarkerX, startMarkerX);

            // The car starts at the start vertex, centred in the same way as in setPosition.
            position = new Point(mapVertex[offsetIndex].x - markerSize / 2,
                                 mapVertex[offsetIndex].y - markerSize / 2);

            // Most of the derived values were set through auto-properties that raise nothing
            // themselves, so every bound name is raised here.
            NotifyPropertyChanged("carPosX");
            NotifyPropertyChanged("carPosY");
            NotifyPropertyChanged("points");
            NotifyPropertyChanged("getMaxX");
            NotifyPropertyChanged("getMinX");
            NotifyPropertyChanged("getMinY");
            NotifyPropertyChanged("getMaxY");
            NotifyPropertyChanged("thickness");
            NotifyPropertyChanged("markerSize");
            NotifyPropertyChanged("sectorMarkerX");
            NotifyPropertyChanged("sectorMarkerY");
            NotifyPropertyChanged("sectorMarkerXOffset");
            NotifyPropertyChanged("sectorMarkerYOffset");
            NotifyPropertyChanged("sectorMarkerXCRot");
            NotifyPropertyChanged("sectorMarkerYCRot");
            NotifyPropertyChanged("startView");
            NotifyPropertyChanged("startBlack");
            NotifyPropertyChanged("startWhite");
            NotifyPropertyChanged("startMarkerX");
            NotifyPropertyChanged("startMarkerY");
            NotifyPropertyChanged("startMarkerXOffset");
            NotifyPropertyChanged("startMarkerYOffset");
            NotifyPropertyChanged("startMarkerXCRot");
            NotifyPropertyChanged("startMarkerYCRot");
            NotifyPropertyChanged("offset");
            NotifyPropertyChanged("circuitLen");
            NotifyPropertyChanged("sectorVertices");

        }

        /// <summary>
        /// Snapshots the current settings into a new mapConfig. The sectors list is copied, so
        /// editing the config does not change sectors until SetNewConfig.
        /// </summary>
        public void GetNewConfig()
        {
            mapConfig = new MapConfig()
            {
                id = idCircuit,
                offset = offset,
                rotation = rot,
                sectors = new List<double>(sectors),
                positionMode = positionMode,
                circuitRealLen = circuitRealLen
            };
        }
        /// <summary>
        /// Applies mapConfig back to the fields, then overwrites the circuit's .nsmc file, whose
        /// path comes from the circuit whose id matches mapConfig.id.
        /// </summary>
        public void SetNewConfig()
        {
            idCircuit = mapConfig.id;
            offset = mapConfig.offset;
            rot = mapConfig.rotation;
            sectors = new List<double>(mapConfig.sectors);
            positionMode = mapConfig.positionMode;
            string path = domainsManager.circuits.FirstOrDefault(c => c.id == mapConfig.id).path;
            using (StreamWriter sw = new StreamWriter(File.Open(@".\Maps\" + path + ".nsmc", FileMode.Create, FileAccess.Write)))
            {
                string json = (System.Text.Json.JsonSerializer.Serialize(mapConfig));
                sw.Write(json + " ");
                sw.Close();
            }
            NotifyPropertyChanged("offset");
            NotifyPropertyChanged("sectorVertices");
        }
    }
}
