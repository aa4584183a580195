using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TelemetryViewer.Models;
using ToastNotifications.Messages;

namespace TelemetryViewer.Managers
{
    /// <summary>
    /// Captures the user's live telemetry into the laps of a run, and replays stored laps. A
    /// message holds one 4-byte little-endian float per channel of the matrix, in its channel
    /// order, and config.freq messages come each second. Messages are read off the UI thread and
    /// handled on it, where the series, laps and map are bound.
    /// </summary>
    class Receiver : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public void PublicNotify(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        ToastNotifications.Notifier notifier;
        EventExplorer eventExplorerManager;
        Map mapManager;
        Matrices matricesManager;
        int system;
        Stream stream;

        // The lap in progress: its tree item, distance (m), time (s), sector and samples.
        TreeItem lapItem;
        double distance;
        double time;
        double sectorStart;
        double nextStep;
        int sector;
        bool pitAtStart;
        float lastTrigger;
        List<float[]> lapSamples;
        Stopwatch refreshWatch;
        Stopwatch resynkWatch;

        Matrix _matrix;
        public Matrix matrix { get { return _matrix; } set { _matrix = value; NotifyPropertyChanged("matrix"); } }
        List<Serie> _viewData;
        public List<Serie> viewData { get { return _viewData; } set { _viewData = value; NotifyPropertyChanged("viewData"); } }
        ViewConfig _viewConfig;
        public ViewConfig viewConfig { get { return _viewConfig; } set { _viewConfig = value; NotifyPropertyChanged("viewConfig"); } }
        ObservableCollection<TabConfig> _tabConfig;
        public ObservableCollection<TabConfig> tabConfig { get { return _tabConfig; } set { _tabConfig = value; NotifyPropertyChanged("tabConfig"); } }
        ObservableCollection<ReportConfig> _reportConfig;
        public ObservableCollection<ReportConfig> reportConfig { get { return _reportConfig; } set { _reportConfig = value; NotifyPropertyChanged("reportConfig"); } }
        ObservableCollection<Lap> _laps;
        public ObservableCollection<Lap> laps { get { return _laps; } set { _laps = value; NotifyPropertyChanged("laps"); } }
        ObservableCollection<LapReport> _lapsReport;
        public ObservableCollection<LapReport> lapsReport { get { return _lapsReport; } set { _lapsReport = value; NotifyPropertyChanged("lapsReport"); } }
        Lap _currentLap;
        public Lap currentLap { get { return _currentLap; } set { _currentLap = value; NotifyPropertyChanged("currentLap"); } }
        TreeItem _evnt;
        public TreeItem evnt { get { return _evnt; } set { _evnt = value; NotifyPropertyChanged("evnt"); } }
        TreeItem _session;
        public TreeItem session { get { return _session; } set { _session = value; NotifyPropertyChanged("session"); } }
        TreeItem _run;
        public TreeItem run { get { return _run; } set { _run = value; NotifyPropertyChanged("run"); } }
        bool _isCapturing;
        public bool isCapturing { get { return _isCapturing; } set { _isCapturing = value; NotifyPropertyChanged("isCapturing"); } }
        bool _isReceiving;
        public bool isReceiving { get { return _isReceiving; } set { _isReceiving = value; NotifyPropertyChanged("isReceiving"); } }
        bool _isConsulting;
        public bool isConsulting { get { return _isConsulting; } set { _isConsulting = value; NotifyPropertyChanged("isConsulting"); } }
        Visibility _spinner;
        public Visibility spinner { get { return _spinner; } set { _spinner = value; NotifyPropertyChanged("spinner"); } }
        Visibility _carOverPos;
        public Visibility carOverPos { get { return _carOverPos; } set { _carOverPos = value; NotifyPropertyChanged("carOverPos"); } }
        int _resynkTimer;
        public int resynkTimer { get { return _resynkTimer; } set { _resynkTimer = value; NotifyPropertyChanged("resynkTimer"); } }

        public Receiver(ToastNotifications.Notifier not, EventExplorer eventExplorer, Map map, Matrices matrices)
        {
            notifier = not;
            eventExplorerManager = eventExplorer;
            mapManager = map;
            matricesManager = matrices;
            viewData = new List<Serie>();
            viewConfig = new ViewConfig();
            laps = new ObservableCollection<Lap>();
            lapsReport = new ObservableCollection<LapReport>();
            spinner = Visibility.Collapsed;
            carOverPos = Visibility.Visible;
        }

        /// <summary>
        /// After login: the user's matrix, one serie per channel sharing a chart window of 60 s
        /// that moves by 10 s, and the chart and report settings.
        /// </summary>
        public void Setup(int _system)
        {
            system = _system;
            matrix = matricesManager.matrices.FirstOrDefault(m => m.id == system);
            viewConfig = new ViewConfig() { max = 60 * matrix.config.freq, step = 10 * matrix.config.freq, offset = 0 };
            viewData = matrix.channels.Select(c => new Serie(c, viewConfig)).ToList();
            tabConfig = eventExplorerManager.GetTabConfig();
            reportConfig = eventExplorerManager.GetReportConfig(null, matrix);
        }

        /// <summary>
        /// Opens the server's telemetry stream of the user's system, read as it comes.
        /// </summary>
        public void Connect()
        {
            var handler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual
            };

            HttpClient client = new HttpClient(handler);
            client.BaseAddress = new Uri(Properties.Settings.Default.serverUrl);

            try
            {
                HttpResponseMessage response = client.GetAsync("telemetry/" + system, HttpCompletionOption.ResponseHeadersRead).Result;
                if (response.IsSuccessStatusCode)
                {
                    stream = response.Content.ReadAsStreamAsync().Result;
                    isReceiving = true;
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        notifier.ShowError("The server sends no telemetry for this system!");
                    }));
                }
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    notifier.ShowError("An error occurred connecting to the telemetry!");
                }));
            }
        }

        /// <summary>
        /// Captures into the run: clears what is shown, opens its first lap and reads the stream
        /// off the UI thread while isCapturing.
        /// </summary>
        public void StartCapture(TreeItem evn, TreeItem ses, TreeItem rn)
        {
            evnt = evn;
            session = ses;
            run = rn;
            mapManager.Import(evn.circuit);
            Clear();
            // Connect found no stream.
            if (!isReceiving)
            {
                isCapturing = false;
                spinner = Visibility.Collapsed;
                return;
            }
            OpenLap();
            lastTrigger = float.NaN;
            refreshWatch = Stopwatch.StartNew();
            resynkWatch = Stopwatch.StartNew();
            Stream input = stream;
            int size = 4 * matrix.channels.Count;

            Task.Run(() =>
            {
                try
                {
                    while (isCapturing && input == stream)
                    {
                        byte[] mex = ReadMessage(input, size);
                        if (!isCapturing || input != stream)
                            break;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // A consult opened meanwhile has ended the capture.
                            if (isCapturing && input == stream)
                                Capture(mex);
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // A newer connection has replaced this one: it owns the flags now.
                    if (input != stream)
                        return;
                    isReceiving = false;
                    if (isCapturing)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            isCapturing = false;
                            spinner = Visibility.Collapsed;
                            notifier.ShowError(ex is CaptureTimeoutException ? "No telemetry received in the last seconds!" : "An error occurred reading the telemetry!");
                        }));
                    }
                }
                finally
                {
                    input?.Dispose();
                }
            });
        }

        /// <summary>
        /// One message, or CaptureTimeoutException when none comes within 5 seconds or the stream
        /// ends.
        /// </summary>
        static byte[] ReadMessage(Stream input, int size)
        {
            byte[] mex = new byte[size];
            int read = 0;
            while (read < size)
            {
                int n;
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                {
                    try
                    {
                        n = input.ReadAsync(mex, read, size - read, timeout.Token).GetAwaiter().GetResult();
                    }
                    catch (OperationCanceledException)
                    {
                        throw new CaptureTimeoutException();
                    }
                }
                if (n == 0)
                    throw new CaptureTimeoutException();
                read += n;
            }
            return mex;
        }

        /// <summary>
        /// Stores a message in the lap in progress and moves the series, the map, the sectors, the
        /// speed profile and the lap on by one sample.
        /// </summary>
        void Capture(byte[] mex)
        {
            TrackConfig cfg = matrix.config;
            EventExplorer.WriteMex(mex, evnt, session, run, lapItem);
            float[] vals = Parse(mex, 0);
            for (int i = 0; i < viewData.Count; i++)
                viewData[i].Add(vals[i]);
            if (lapSamples.Count == 0)
                pitAtStart = vals[Index(cfg.lapTypeCh)] > cfg.lapTypeTh;
            lapSamples.Add(vals);
            spinner = Visibility.Collapsed;

            double speed = vals[Index(cfg.speedCh)];
            time += 1.0 / cfg.freq;
            distance += speed / 3.6 / cfg.freq;
            Place(vals, distance);

            int newSector = mapManager.positionMode == 0 ? mapManager.getSectorId(distance) : mapManager.getSectorId(vals[Index(cfg.latCh)], vals[Index(cfg.lonCh)], sector, cfg.coordRadius);
            if (newSector != sector)
            {
                currentLap.sectorsTimes.Add(time - sectorStart);
                sectorStart = time;
                sector = newSector;
            }

            if (distance >= nextStep)
            {
                SpeedProfile sp = currentLap.speedProfile;
                sp.distances.Add(distance);
                sp.times.Add(time);
                sp.speeds.Add(speed);
                sp.deltaTimes.Add(Delta());
                nextStep += cfg.distStep;
            }

            float trigger = vals[Index(cfg.lapTrCh)];
            bool finished = cfg.lapMode == 0 ? mapManager.isLapFinish(distance) : !float.IsNaN(lastTrigger) && trigger != lastTrigger;
            lastTrigger = trigger;
            if (finished)
                EndLap(vals);

            if (refreshWatch.ElapsedMilliseconds >= cfg.refresh)
            {
                refreshWatch.Restart();
                NotifyPropertyChanged("viewData");
                NotifyPropertyChanged("currentLap");
            }
            if (resynkWatch.ElapsedMilliseconds >= 1000)
            {
                resynkWatch.Restart();
                resynkTimer++;
                // After 10 s without navigation a moved view returns to the newest data.
                if (resynkTimer >= 10 && viewConfig.offset != 0)
                {
                    viewConfig.offset = 0;
                    NotifyPropertyChanged("viewData");
                }
            }
        }

        /// <summary>
        /// The time behind (positive) or ahead of the best lap at the profile point just stored,
        /// against the best lap's point of the same index; NaN without one or past its end.
        /// </summary>
        double Delta()
        {
            Lap best = laps.FirstOrDefault(l => l.isBest);
            if (best == null)
                return double.NaN;
            int i = currentLap.speedProfile.times.Count - 1;
            return i < best.speedProfile.times.Count ? time - best.speedProfile.times[i] : double.NaN;
        }

        /// <summary>
        /// Closes the lap: its time, last sector, type, number and place, its report of every
        /// channel over its samples; both are written and shown, and the next lap opens.
        /// </summary>
        void EndLap(float[] vals)
        {
            currentLap.lapTime = time;
            currentLap.sectorsTimes.Add(time - sectorStart);
            bool pitAtEnd = vals[Index(matrix.config.lapTypeCh)] > matrix.config.lapTypeTh;
            currentLap.lapType = pitAtStart ? 1 : pitAtEnd ? 2 : 0;
            currentLap.number = lapItem.progr;
            currentLap.total = laps.Count + 1;
            LapReport report = new LapReport()
            {
                lap = currentLap,
                stats = matrix.channels.Select((c, i) => new ValueStats()
                {
                    name = c.name,
                    min = (decimal)lapSamples.Min(s => s[i]),
                    avg = (decimal)lapSamples.Average(s => s[i]),
                    max = (decimal)lapSamples.Max(s => s[i])
                }).ToList()
            };
            laps.Add(currentLap);
            MarkBest();
            EventExplorer.WriteLapDetail(currentLap, evnt, session, run, lapItem);
            EventExplorer.WriteLapReport(report, evnt, session, run, lapItem);
            lapsReport.Add(report);
            NotifyPropertyChanged("laps");
            NotifyPropertyChanged("lapsReport");
            OpenLap();
        }

        /// <summary>
        /// Adds the next lap to the run and starts it from distance, time and sector 0.
        /// </summary>
        void OpenLap()
        {
            lapItem = eventExplorerManager.getLap(eventExplorerManager.AddLap(run.id));
            currentLap = new Lap();
            lapSamples = new List<float[]>();
            distance = 0;
            time = 0;
            sector = 0;
            sectorStart = 0;
            nextStep = 0;
        }

        /// <summary>
        /// The fastest timed lap, and no other, is the best.
        /// </summary>
        void MarkBest()
        {
            Lap best = laps.Where(l => l.lapType == 0).OrderBy(l => l.lapTime).FirstOrDefault();
            foreach (Lap l in laps)
                l.isBest = l == best;
        }

        public void OpenLapCapture(TreeItem evn, TreeItem ses, TreeItem rn, TreeItem lap)
        {
            BeginConsult(evn, ses, rn);
            ConsultLap(rn, lap);
            EndConsult();
        }

        public void OpenRunCapture(TreeItem evn, TreeItem ses, TreeItem rn)
        {
            BeginConsult(evn, ses, rn);
            foreach (TreeItem lap in rn.Items)
                ConsultLap(rn, lap);
            EndConsult();
        }

        public void OpenSessionCapture(TreeItem evn, TreeItem ses)
        {
            BeginConsult(evn, ses, null);
            foreach (TreeItem rn in ses.Items)
                foreach (TreeItem lap in rn.Items)
                    ConsultLap(rn, lap);
            EndConsult();
        }

        /// <summary>
        /// A running capture ends first, as Disconnect ends it, so it never writes into the
        /// opened data.
        /// </summary>
        void BeginConsult(TreeItem evn, TreeItem ses, TreeItem rn)
        {
            isCapturing = false;
            isReceiving = false;
            isConsulting = true;
            evnt = evn;
            session = ses;
            run = rn;
            mapManager.Import(evn.circuit);
            Clear();
        }

        /// <summary>
        /// Replays a stored lap into the series and the map, and shows its detail and report
        /// where it has them.
        /// </summary>
        void ConsultLap(TreeItem rn, TreeItem lap)
        {
            string path = EventExplorer.GetLapPath(evnt, session, rn, lap);
            if (File.Exists(path))
            {
                byte[] data = File.ReadAllBytes(path);
                int size = 4 * matrix.channels.Count;
                double dist = 0;
                for (int p = 0; p + size <= data.Length; p += size)
                {
                    float[] vals = Parse(data, p);
                    for (int i = 0; i < viewData.Count; i++)
                        viewData[i].Add(vals[i]);
                    dist += vals[Index(matrix.config.speedCh)] / 3.6 / matrix.config.freq;
                    Place(vals, dist);
                }
            }
            Lap detail = EventExplorer.ReadLapDetail(evnt, session, rn, lap);
            LapReport report = EventExplorer.ReadLapReport(evnt, session, rn, lap);
            if (detail != null)
            {
                laps.Add(detail);
                currentLap = detail;
            }
            if (report != null)
                lapsReport.Add(report);
        }

        void EndConsult()
        {
            MarkBest();
            spinner = Visibility.Collapsed;
            NotifyPropertyChanged("viewData");
            NotifyPropertyChanged("laps");
            NotifyPropertyChanged("lapsReport");
        }

        void Clear()
        {
            foreach (Serie s in viewData)
                s.Clear();
            mapManager.positionsList.Clear();
            laps = new ObservableCollection<Lap>();
            lapsReport = new ObservableCollection<LapReport>();
            currentLap = null;
        }

        /// <summary>
        /// The car goes to its place by distance (positionMode 0) or by GPS (1).
        /// </summary>
        void Place(float[] vals, double dist)
        {
            if (mapManager.positionMode == 0)
                mapManager.setPosition(dist);
            else
                mapManager.setPosition(vals[Index(matrix.config.latCh)], vals[Index(matrix.config.lonCh)]);
        }

        int Index(string channel)
        {
            return matrix.channels.FindIndex(c => c.name == channel);
        }

        float[] Parse(byte[] data, int offset)
        {
            float[] vals = new float[matrix.channels.Count];
            for (int i = 0; i < vals.Length; i++)
                vals[i] = BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(offset + 4 * i, 4));
            return vals;
        }
    }
}
