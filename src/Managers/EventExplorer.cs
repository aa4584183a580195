/*
 * Keeps a four-level hierarchy of events, sessions, runs and laps in a SQLite database, mirrors it
 * in an in-memory tree for binding, and maps each level to nested folders under .\Data where the
 * lap data files live. Each add, rename or remove opens its own connection through Dapper and
 * changes a row, plus a folder for events, sessions and runs, then rebuilds the entire tree with
 * UpdateEventTree, which raises a change notification. The get methods read a row to learn its
 * parent, then walk the rebuilt tree so they return the bound instance. Static helpers read and
 * write per-lap files (raw appended bytes, lap detail JSON, report JSON), and further methods
 * load, reset and save report and tab settings as JSON files under .\Config.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Runtime.CompilerServices;
using TelemetryViewer.Models;
using System.IO;
using System.Data.SQLite;
using System.Configuration;
using System.Data;

namespace TelemetryViewer.Managers
{
    /// <summary>
    /// Any TreeItem taken from tree goes stale after a change method runs, because the rebuild
    /// creates new objects. Fetch it again through the get methods before reading it or setting its
    /// flags. Errors inside the try blocks end that step early and are not rethrown, and the tree
    /// is still rebuilt afterwards.
    /// </summary>
    class EventExplorer : INotifyPropertyChanged
    {
        /// <summary>
        /// These are relative paths, so they resolve against the process working directory. Every
        /// event folder is a child of basePath, and both settings files sit in basePathConfig.
        /// </summary>
        private static string basePath = @".\Data";
        private static string basePathConfig = @".\Config";
        private List<TreeItem> _tree;
        /// <summary>
        /// The list is replaced as a whole on each rebuild rather than edited in place, so a bound
        /// view gets one notification carrying a fresh list of fresh items.
        /// </summary>
        public List<TreeItem> tree
        {
            get
            {
                return _tree;
            }
            set
            {
                _tree = value;
                NotifyPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void NotifyPropertyChanged ([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The tree is loaded before the two folders are created, so the database load does not
        /// depend on them. CreateDirectory is only reached when a folder is absent.
        /// </summary>
        public EventExplorer()
        {
            this.tree = new List<TreeItem>();
            UpdateEventTree();
            if(!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }
            if(!Directory.Exists(basePathConfig))
            {
                Directory.CreateDirectory(basePathConfig);
            }
        }
        /// <summary>
        /// Rebuilds the whole hierarchy with one query per level per parent: events with the newest
        /// id first, each event's sessions with the newest id first, then runs and laps in
        /// ascending progr. AddRun and AddLap rely on that ascending order to treat the last child
        /// as the one with the highest progr. If any query throws, the method returns before
        /// assigning tree, so the previous tree stays in place. Example: 2 events with 3 sessions
        /// each and 2 runs per session take 1 + 2 + 6 + 12 = 21 queries.
        /// </summary>
        public void UpdateEventTree()
        {
            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    // Dapper maps the selected columns onto TreeItem members by name.
                    List<TreeItem> lst = cnn.Query<TreeItem>("select * from Event order by id desc").AsList();

                    foreach(TreeItem Event in lst)
                    {
                        List<TreeItem> sessions = cnn.Query<TreeItem>("select *  from Session where Parent = @id order by id desc", new { id = Event.id }).AsList();
                        // Each parent gets its own ObservableCollection holding only its children.
                        // Those children are then filled in place before tree is assigned.
                        Event.Items = new System.Collections.ObjectModel.ObservableCollection<TreeItem>(sessions);
                        foreach (TreeItem s in Event.Items)
                        {
                            List<TreeItem> runs = cnn.Query<TreeItem>("select * from Run where Parent = @id order by progr asc", new { id = s.id }).AsList();
                            s.Items = new System.Collections.ObjectModel.ObservableCollection<TreeItem>( runs );
                            foreach (TreeItem r in s.Items)
                            {
                                List<TreeItem> laps = cnn.Query<TreeItem>("select * from Lap where Parent = @id order by progr asc", new { id = r.id }).AsList();
                                r.Items = new System.Collections.ObjectModel.ObservableCollection<TreeItem>( laps );
                            }
                        }
                    }
                    // This line is reached only when every query succeeded, and the setter raises
                    // PropertyChanged.
                    tree = lst;
                }
                catch (Exception e)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Returns the new event's id, or -1 when an event in the current tree already has that
        /// exact name or when the insert fails. The duplicate check compares names case-sensitively
        /// in memory, not in the database. The folder name is the sanitized name, so on Windows
        /// "A/B" becomes the folder "A_B".
        /// </summary>
        public int AddEvent(string _name, int _circuit)
        {
            int id = -1;
            TreeItem newEvent = new TreeItem()
            {
                name = _name,
                type = 1, //tipologia 1 - evento
                path = SanitizeFileName(_name),
                circuit = _circuit,
                date = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            if (tree.FindAll(x => x.name == newEvent.name).Count == 0)
            {
                using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
                {
                    try
                    {
                        cnn.Execute("insert into Event (name , type , path, circuit , date) values (@name , @type , @path , @circuit , @date)", newEvent);
                        // sqlite_sequence holds the highest AUTOINCREMENT value used for each
                        // table, which right after this insert is the new row's id.
                        id = int.Parse(cnn.ExecuteScalar("select seq from sqlite_sequence where name = 'Event'").ToString());
                        // The folder is made only after the row is in, so a failed insert creates
                        // no folder. An existing folder with the same path is reused.
                        if (!Directory.Exists(basePath + @"\" + newEvent.path))
                        {
                            Directory.CreateDirectory(basePath + @"\" + newEvent.path);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    // The tree is rebuilt even when the insert failed, so it reflects the database
                    // after every call.
                    UpdateEventTree();
                }
            }
            return id;
        }
        /// <summary>
        /// Renames an event and sets its circuit. oldEvent is taken from the tree before any change
        /// so its old path is known for the folder move. date is filled in, but the update
        /// statement does not write it, so the stored date stays as it was at creation. The id must
        /// belong to an event in the current tree.
        /// </summary>
        public void ModEvent(string _name, int _circuit, int id)
        {
            TreeItem oldEvent = getEvent(id);
            TreeItem newEvent = new TreeItem()
            {
                id = oldEvent.id,
                name = _name,
                type = 1, //tipologia 1 - evento
                path = SanitizeFileName(_name),
                circuit = _circuit,
                date = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            // A new name that another event already has skips the whole update, circuit
            // included. The event itself is left out, so it may keep its name.
            if (tree.FindAll(x => x.name == newEvent.name && x.id != newEvent.id).Count == 0)
            {
                using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
                {
                    try
                    {
                        cnn.Execute("update Event set name = @name , path = @path , circuit = @circuit where id = @id ", newEvent);
                        // The folder moves only when no folder with the new path exists. If the
                        // sanitized path is unchanged, the row is updated and the folder stays.
                        // This happens with the same name, or with a name differing only in
                        // characters that both become '_'.
                        if (!Directory.Exists(basePath + @"\" + newEvent.path))
                        {
                            Directory.Move(basePath + @"\" + oldEvent.path, basePath + @"\" + newEvent.path);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    UpdateEventTree();
                }
            }
        }
        /// <summary>
        /// Returns the new session id, or -1 when the event already has a session with exactly that
        /// name or the insert fails. The check looks only inside the given event, so two events may
        /// each hold a session with the same name. _event must be an event in the current tree.
        /// </summary>
        public int AddSession(string _name, int _event)
        {
            int id = -1;
            TreeItem newSession = new TreeItem()
            {
                name = _name,
                type = 2, //tipologia 2 - sessione
                path = SanitizeFileName(_name),
                parent = _event,
                date = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            TreeItem Event = this.getEvent(_event);
            if (Event.Items.AsList().FindAll(x => x.name == _name).Count == 0)
            {
                using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
                {
                    try
                    {
                        cnn.Execute("insert into Session (name , type , path , parent , date) values (@name , @type , @path , @parent , @date)", newSession);
                        id = int.Parse(cnn.ExecuteScalar("select seq from sqlite_sequence where name = 'Session'").ToString());
                        // Session folders nest inside their event folder, as in
                        // .\Data\EventPath\SessionPath.
                        if (!Directory.Exists(basePath + @"\" + Event.path + @"\" + newSession.path))
                        {
                            Directory.CreateDirectory(basePath + @"\" + Event.path + @"\" + newSession.path);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    UpdateEventTree();
                }
            }
            return id;
        }
        /// <summary>
        /// Renames a session and moves its folder within the event folder. The name check covers
        /// every session of the event, this one included, so passing the session's current name
        /// leaves both the row and the folder as they are. The statement writes only name and path,
        /// so _event selects the folder and the name list but does not reassign the session's
        /// parent.
        /// </summary>
        public void ModSession(string _name, int _event, int id)
        {
            TreeItem oldSession = getSession(id);
            TreeItem newSession = new TreeItem()
            {
                id = oldSession.id,
                name = _name,
                type = 2, //tipologia 2 - sessione
                path = SanitizeFileName(_name),
                parent = _event,
                date = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            TreeItem Event = tree.Find(x => x.id == _event);
            if (Event.Items.AsList().FindAll(x => x.name == _name).Count == 0)
            {
                using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
                {
                    try
                    {
                        cnn.Execute("update Session set name = @name , path = @path  where id = @id ", newSession);
                        if (!Directory.Exists(basePath + @"\" + Event.path + @"\" + newSession.path))
                        {
                            Directory.Move(basePath + @"\" + Event.path + @"\" + oldSession.path, basePath + @"\" + Event.path + @"\" + newSession.path);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    UpdateEventTree();
                }
            }
        }
        /// <summary>
        /// Appends a run to a session, numbering it one past the last run's progr, or 1 for an
        /// empty session. Example: runs with progr 1, 2 and 5 give progr 6, with name and path
        /// Run_0006. PadLeft only adds zeros, so progr 12345 yields Run_12345. Returns the new id,
        /// or -1 on failure.
        /// </summary>
        public int AddRun( int _session)
        {
            int id = -1;
            TreeItem newRun = new TreeItem()
            {
                name = "",
                type = 3, //tipologia 3 - run
                path = "", //un run avrà sempre lo stesso nome quindi va bene così
                parent = _session,
                progr = 0,
                date = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            
            TreeItem Session = getSession(_session);
            TreeItem Event = getEvent(Session.parent);
            int nextProgr = 1;
            
            if (Session.Items.Count > 0)
            {
                // The Count check above ensures LastOrDefault returns a run here. Because runs are
                // sorted by ascending progr, that run has the highest number.
                nextProgr = Session.Items.AsList().LastOrDefault().progr + 1;
            }
            newRun.progr = nextProgr;

            // The generated name contains no invalid file name characters, so sanitizing leaves it
            // unchanged and path ends up equal to name.
            newRun.path = SanitizeFileName("Run_" + newRun.progr.ToString().PadLeft(4, '0'));
            newRun.name = "Run_" + newRun.progr.ToString().PadLeft(4, '0');

            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    cnn.Execute("insert into Run (name , type , path , parent, progr , date) values (@name , @type , @path , @parent , @progr , @date) ", newRun);
                    id = int.Parse(cnn.ExecuteScalar("select seq from sqlite_sequence where name = 'Run'").ToString());
                    // File.Exists is false for a directory, so this test passes even when the run
                    // folder is there. CreateDirectory then returns without error for an existing
                    // folder. All of the run's lap files are written into this folder.
                    if (!File.Exists(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + newRun.path))
                    {
                        Directory.CreateDirectory(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + newRun.path);
                    }
                }
                catch (Exception e)
                {
                }
                UpdateEventTree();
            }
            return id;
        }
        /// <summary>
        /// Appends a lap to a run with progr one past the run's last lap, or 1 for an empty run, so
        /// laps 1 to 3 give Lap_0004. No folder or file is made here. The lap's files appear when
        /// WriteMex, WriteLapDetail or WriteLapReport first writes them, inside the run folder
        /// created by AddRun.
        /// </summary>
        public int AddLap(int _run)
        {
            int id = -1;

            TreeItem newLap = new TreeItem()
            {
                name = "",
                type = 4, //tipologia 4 - lap
                path = "", //name e path potrebbero avere lo stesso valore ma siccome mi creo il path generico  mantengo i due concetti
                parent = _run,
                progr = 0,
                date = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };

            TreeItem Run = getRun(_run);
            TreeItem Session = getSession(Run.parent);
            TreeItem Event = getEvent(Session.parent);
            int nextProgr = 1;

            if (Run.Items.Count > 0)
            {
                nextProgr = Run.Items.AsList().LastOrDefault().progr + 1; //Progressivo che follow i lap di quel run
            }

            newLap.progr = nextProgr;
            newLap.path = SanitizeFileName("Lap_" + newLap.progr.ToString().PadLeft(4, '0'));
            newLap.name = "Lap_" + newLap.progr.ToString().PadLeft(4, '0');
            
            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    cnn.Execute("insert into Lap (name , type , path , parent, progr , date) values (@name , @type , @path , @parent , @progr , @date) ", newLap);
                    id = int.Parse(cnn.ExecuteScalar("select seq from sqlite_sequence where name = 'Lap'").ToString());
                }
                catch (Exception e)
                {

                }
                UpdateEventTree();
            }
            return id;
        }
        /// <summary>
        /// Checks the in-memory tree only, so the answer reflects the database as of the last
        /// rebuild.
        /// </summary>
        public bool ifExsistEvent(int _id)
        {
            return tree.FindIndex(x => x.id == _id) >= 0;
        }
        /// <summary>
        /// Returns null when no top-level item has that id.
        /// </summary>
        public TreeItem getEvent(int _id)
        {
            return tree.Find(x => x.id == _id);
        }
        /// <summary>
        /// Reads the session row only to learn its parent event, then returns the matching object
        /// from tree, so flag changes on the result reach the bound view. Returns null when the
        /// event is found but does not hold that session. The id must exist in the Session table.
        /// </summary>
        public TreeItem getSession(int _id)
        {
            TreeItem sessionToUpdate = null;
            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    sessionToUpdate = cnn.QuerySingleOrDefault<TreeItem>("select  * from Session where id = @id", new { id = _id });
                }
                catch(Exception e)
                {

                }
            }
            TreeItem Event = tree.Find(x => x.id == sessionToUpdate.parent);
            return Event.Items.AsList().Find(x => x.id == sessionToUpdate.id);
        }

        /// <summary>
        /// Resolves the run's session with getSession, which queries again, then walks event,
        /// session and run in the tree. Each call costs two database reads.
        /// </summary>
        public TreeItem getRun(int _id)
        {
            TreeItem RunToUpdate = null;
            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    RunToUpdate = cnn.QuerySingleOrDefault<TreeItem>("select * from Run where id = @id", new { id = _id });
                }
                catch (Exception e)
                {

                }
            }

            TreeItem Session = getSession(RunToUpdate.parent);
            return  tree.Find(x => x.id == Session.parent).Items.AsList().Find(x => x.id == Session.id).Items.AsList().Find(x => x.id == RunToUpdate.id);
        }

        /// <summary>
        /// Resolves through getRun and then calls getSession a second time for the same session.
        /// One call therefore costs four database reads: lap, run, session, session.
        /// </summary>
        public TreeItem getLap(int _id)
        {
            TreeItem LapToUpdate = null;
            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    LapToUpdate = cnn.QuerySingleOrDefault<TreeItem>("select * from Lap where id = @id", new { id = _id });
                }
                catch (Exception e)
                {

                }
            }
            TreeItem Run = getRun(LapToUpdate.parent);
            TreeItem Session = getSession(Run.parent);
            return tree.Find(x => x.id == Session.parent).Items.AsList().Find(x => x.id == Session.id).Items.AsList().Find(x => x.id == Run.id).Items.AsList().Find(x => x.id == LapToUpdate.id);
        }
        /// <summary>
        /// Deletes only the Event row matched on e's id, then removes the event folder and
        /// everything inside it. No Session, Run or Lap rows are deleted by this statement.
        /// </summary>
        public void RemoveEvent(TreeItem e)
        {
            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    // Dapper reads the @id parameter from the id member of the item passed in.
                    cnn.Execute("delete from Event where id = @id", e);
                    if(Directory.Exists(basePath + @"\" + e.path))
                    {
                        Directory.Delete(basePath + @"\" + e.path, true);
                    }
                }
                catch (Exception ex)
                {
                }
                UpdateEventTree();
            }
        }
        /// <summary>
        /// The parent event is found before the delete because its path is needed to locate the
        /// folder. After the rebuild, the event is fetched again from the new tree and expanded and
        /// selected, since the object found earlier is no longer part of tree.
        /// </summary>
        public void RemoveSession(TreeItem s)
        {
            TreeItem Event = tree.Find(x => x.id == s.parent);
            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    cnn.Execute("delete from Session where id = @id", s);
                    if (Directory.Exists(basePath + @"\" + Event.path + @"\" + s.path))
                    {
                        Directory.Delete(basePath + @"\" + Event.path + @"\" + s.path, true);
                    }
                }
                catch (Exception e)
                {
                }
                UpdateEventTree();
                TreeItem newEvent = tree.Find(x => x.id == s.parent);
                if (newEvent != null)
                {
                    newEvent.isExpanded = true;
                    newEvent.isSelected = true;
                }
            }
        }

        /// <summary>
        /// Session and event are resolved before the delete because both paths are needed for the
        /// run folder. After the rebuild, the session is looked up again so the flags land on the
        /// object now in tree.
        /// </summary>
        public void RemoveRun(TreeItem r)
        {
            TreeItem Session = getSession(r.parent);
            TreeItem Event = tree.Find(x => x.id == Session.parent);
            
            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    cnn.Execute("delete from Run where id = @id", r);
                    if (Directory.Exists(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + r.path))
                    {
                        Directory.Delete(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + r.path , true);
                    }
                }
                catch (Exception e)
                {
                }
                UpdateEventTree();
                TreeItem newSession = getSession(r.parent);
                if (newSession != null)
                {
                    newSession.isExpanded = true;
                    newSession.isSelected = true;
                }
            }
        }

        /// <summary>
        /// Deletes a lap row and its three data files (.nsll, .nsld, .nslr). There is no lap folder
        /// to remove. Run, session and event are resolved first because the files sit in their
        /// nested folders. Each file is deleted only when present, so a lap that has no data yet is
        /// handled.
        /// </summary>
        public void RemoveLap(TreeItem l)
        {
            TreeItem Run = getRun(l.parent);
            TreeItem Session = getSession(Run.parent);
            TreeItem Event = tree.Find(x => x.id == Session.parent);

            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                try
                {
                    cnn.Execute("delete from Lap where id = @id", l);
                    if (File.Exists(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + Run.path + @"\" + l.path + ".nsll"))
                    {
                        File.Delete(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + Run.path + @"\" + l.path + ".nsll");
                    }
                    if(File.Exists(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + Run.path + @"\" + l.path + ".nsld"))
                    {
                        File.Delete(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + Run.path + @"\" + l.path + ".nsld");
                    }
                    if (File.Exists(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + Run.path + @"\" + l.path + ".nslr"))
                    {
                        File.Delete(basePath + @"\" + Event.path + @"\" + Session.path + @"\" + Run.path + @"\" + l.path + ".nslr");
                    }
                }
                catch (Exception e)
                {
                }
                UpdateEventTree();
                // The rebuild replaced the run object, so it is fetched again before it is
                // expanded and selected.
                TreeItem newRun = getRun(l.parent);
                if (newRun != null)
                {
                    newRun.isExpanded = true;
                    newRun.isSelected = true;
                }
            }
        }
        /// <summary>
        /// Reads the DataDBString entry from the application configuration file. Every method opens
        /// a fresh connection with it.
        /// </summary>
        static string LoadConnectionString()
        {
            return ConfigurationManager.ConnectionStrings["DataDBString"].ConnectionString;
        }
        /// <summary>
        /// Replaces each character that is not allowed in a file name on the current platform with
        /// '_'. On Windows, "Day 1: Wet" becomes "Day 1_ Wet". Different names can map to the same
        /// path.
        /// </summary>
        static string SanitizeFileName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }
        /// <summary>
        /// Gives the same .nsll path that WriteMex appends to and RemoveMex trims, built from the
        /// paths of the four items from event down to lap.
        /// </summary>
        public static string GetLapPath( TreeItem ev , TreeItem s , TreeItem r, TreeItem l)
        {
            return basePath + @"\" +ev.path + @"\" + s.path + @"\" + r.path + @"\" + l.path + ".nsll";
        }
        /// <summary>
        /// Adds mex to the end of the lap's .nsll file, creating the file if it is absent.
        /// BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the file is
        /// the plain concatenation of every message written. The run folder must already exist.
        /// </summary>
        public static void WriteMex( byte[] mex , TreeItem ev, TreeItem s, TreeItem r, TreeItem l)
        {
            string filePath = basePath + @"\" + ev.path + @"\" + s.path + @"\" + r.path + @"\" + l.path + ".nsll";
            if (File.Exists(filePath))
            {
                using (var stream = File.Open(filePath, FileMode.Append, FileAccess.Write))
                {

                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(mex);
                        writer.Close();
                    }
                }
            }
            else
            {
                // OpenOrCreate on a new file starts at position 0, which gives the same result as
                // the Append branch.
                using (var stream = File.Open( filePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(mex);
                        writer.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Cuts the last n bytes off the .nsll file, undoing a WriteMex of n bytes. Example: a
        /// 100-byte file with n = 20 ends at 80 bytes. n must be between 0 and the current length.
        /// Nothing happens when the file is missing.
        /// </summary>
        public static void RemoveMex(int n, TreeItem ev, TreeItem s, TreeItem r, TreeItem l)
        {
            string filePath = basePath + @"\" + ev.path + @"\" + s.path + @"\" + r.path + @"\" + l.path + ".nsll";
            if (File.Exists(filePath))
            {
                using (FileStream fs = File.OpenWrite(filePath))
                {
                    fs.SetLength(fs.Length - n);
                }
            }
        }
        /// <summary>
        /// Replaces the .nsld file with the lap serialized as JSON. Truncate empties an existing
        /// file first so no bytes from a longer earlier version remain, and a new file is created
        /// with OpenOrCreate.
        /// </summary>
        public static void WriteLapDetail(Lap lap, TreeItem ev, TreeItem s, TreeItem r, TreeItem l)
        {
            string filePath = basePath + @"\" + ev.path + @"\" + s.path + @"\" + r.path + @"\" + l.path + ".nsld";
            if (File.Exists(filePath))
            {
                using (var stream = File.Open(filePath, FileMode.Truncate, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(JsonSerializer.Serialize(lap));
                        writer.Close();
                    }
                }
            }
            else
            {
                using (var stream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(JsonSerializer.Serialize(lap));
                        writer.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the .nslr file with the report as JSON, using the same Truncate-or-create
        /// scheme as WriteLapDetail.
        /// </summary>
        public static void WriteLapReport(LapReport lapReport, TreeItem ev, TreeItem s, TreeItem r, TreeItem l)
        {
            string filePath = basePath + @"\" + ev.path + @"\" + s.path + @"\" + r.path + @"\" + l.path + ".nslr";
            if (File.Exists(filePath))
            {
                using (var stream = File.Open(filePath, FileMode.Truncate, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(JsonSerializer.Serialize(lapReport));
                        writer.Close();
                    }
                }
            }
            else
            {
                using (var stream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(JsonSerializer.Serialize(lapReport));
                        writer.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the .nslr file is missing or its content does not deserialize as a
        /// LapReport.
        /// </summary>
        public static LapReport ReadLapReport(TreeItem ev, TreeItem s, TreeItem r, TreeItem l)
        {
            LapReport lr = null;
            string filePath = basePath + @"\" + ev.path + @"\" + s.path + @"\" + r.path + @"\" + l.path + ".nslr";
            if (!File.Exists(filePath)) return lr;
            
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string jsonString = reader.ReadToEnd();
                    try
                    {
                        lr = (LapReport)JsonSerializer.Deserialize(jsonString, typeof(LapReport));
                    }
                    catch(Exception e)
                    {
                        lr = null;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            return lr;
        }
        /// <summary>
        /// Returns null when the .nsld file is missing or its content does not deserialize as a
        /// Lap.
        /// </summary>
        public static Lap ReadLapDetail(TreeItem ev, TreeItem s, TreeItem r, TreeItem l)
        {
            Lap lp = null;
            string filePath = basePath + @"\" + ev.path + @"\" + s.path + @"\" + r.path + @"\" + l.path + ".nsld";
            if (!File.Exists(filePath)) return lp;
            //L'errore avviene quando il file di detaglio di un lap non è coerente col lap, ovvero dati caricati non coerenti
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string jsonString = reader.ReadToEnd();
                    try
                    {
                        lp = (Lap)JsonSerializer.Deserialize(jsonString, typeof(Lap));
                    }
                    catch (Exception e)
                    {
                        lp = null;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            return lp;
        }
        /// <summary>
        /// Loads the report column settings from the single ReportConfig.nsrc file, which is the
        /// same for every event. On the first call, with no file, it builds one entry per matrix
        /// channel, with the short name as description, every statistic off and active set, and
        /// saves it. Later calls read the file and do not consult the matrix, so new channels
        /// appear only after ResetReportConfig.
        /// </summary>
        public ObservableCollection<ReportConfig> GetReportConfig(TreeItem _event, Matrix _matrix)
        {
            ObservableCollection<ReportConfig> rc = new ObservableCollection<ReportConfig>();
            string filePath =  basePathConfig + @"\ReportConfig.nsrc";
            if (!File.Exists(filePath))
            {
                foreach(Channel c in _matrix.channels)
                {
                    rc.Add(new ReportConfig
                    {
                        name = c.name,
                        description = c.shortname,
                        avg = false,
                        min = false,
                        max = false,
                        active = true
                    });
                }
                // FileMode.Create truncates, so the defaults become the whole file.
                using (var stream = File.Open(filePath, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(JsonSerializer.Serialize(rc));
                        writer.Close();
                    }
                }
            }
            else
            {
                using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string jsonString = reader.ReadToEnd();
                        try
                        {
                            rc = (ObservableCollection<ReportConfig>)JsonSerializer.Deserialize(jsonString, typeof(ObservableCollection<ReportConfig>));
                        }
                        catch (Exception e)
                        {
                            // The null reaches the caller and the file is left unchanged, so the
                            // same content is read on the next call.
                            rc = null;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }
            return rc;
        }
        /// <summary>
        /// Overwrites ReportConfig.nsrc with the list as JSON. The trailing space is whitespace
        /// after the JSON value, which System.Text.Json accepts when GetReportConfig reads the file
        /// back.
        /// </summary>
        public void SaveReportConfig(TreeItem _event, ObservableCollection<ReportConfig> rc)
        {
            using (var stream = File.Open(basePathConfig + @"\ReportConfig.nsrc", FileMode.Create, FileAccess.Write)) //Ogni stint ha un config diverso, se do 2 stint legge lo stesso file
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    string filecontent = JsonSerializer.Serialize(rc);
                    writer.Write(filecontent + " ");
                    writer.Close();
                }
            }

        }
        /// <summary>
        /// Builds the default layout in memory without saving it. There are four tabs, each with
        /// four chart slots numbered 0 to 3 and nothing enabled. Only Tab 1 gets 15 alarm and 15
        /// coded slots with ids 0 to 14, and the other tabs get empty lists. GetTabConfig builds
        /// the same defaults, so a change here should be matched there.
        /// </summary>
        public ObservableCollection<TabConfig> ResetTabConfig()
        {
            ObservableCollection<TabConfig> tabConfigs = new ObservableCollection<TabConfig>();
            //chart chart1
            ObservableCollection<ChartConfig> chartConfig = new ObservableCollection<ChartConfig>();

            for (int i = 0; i < 4; i++)
            {
                chartConfig.Add(new ChartConfig { Id = i, FirstEnable = false, SecondEnable = false, FirstName = "", SecondName = "" });
            }
            //chart chart2
            ObservableCollection<ChartConfig> chartConfig1 = new ObservableCollection<ChartConfig>();
            for (int i = 0; i < 4; i++)
            {
                chartConfig1.Add(new ChartConfig { Id = i, FirstEnable = false, SecondEnable = false, FirstName = "", SecondName = "" });
            }
            //chart chart3
            ObservableCollection<ChartConfig> chartConfig2 = new ObservableCollection<ChartConfig>();
            for (int i = 0; i < 4; i++)
            {
                chartConfig2.Add(new ChartConfig { Id = i, FirstEnable = false, SecondEnable = false, FirstName = "", SecondName = "" });
            }
            //chart chart4
            ObservableCollection<ChartConfig> chartConfig3 = new ObservableCollection<ChartConfig>();
            for (int i = 0; i < 4; i++)
            {
                chartConfig3.Add(new ChartConfig { Id = i, FirstEnable = false, SecondEnable = false, FirstName = "", SecondName = "" });
            }
            //alarm tab1
            ObservableCollection<AlarmConfig> alarmConfig = new ObservableCollection<AlarmConfig>();
            for (int i = 0; i < 15; i++)
            {
                alarmConfig.Add(new AlarmConfig { Id = i, Enable = false, Name = "" });
            }
            //coded tab1
            ObservableCollection<AlarmConfig> codedConfig = new ObservableCollection<AlarmConfig>();
            for (int i = 0; i < 15; i++)
            {
                codedConfig.Add(new AlarmConfig { Id = i, Enable = false, Name = "" });
            }
            tabConfigs.Add(new TabConfig { Id = 0, Active = false, Title = "Tab 1", chartConfig = chartConfig, alarmConfig = alarmConfig, codedConfig = codedConfig });
            tabConfigs.Add(new TabConfig { Id = 1, Title = "Tab 2", Active = false, chartConfig = chartConfig1, alarmConfig = new ObservableCollection<AlarmConfig>(), codedConfig = new ObservableCollection<AlarmConfig>() });
            tabConfigs.Add(new TabConfig { Id = 2, Title = "Tab 3", Active = false, chartConfig = chartConfig2, alarmConfig = new ObservableCollection<AlarmConfig>(), codedConfig = new ObservableCollection<AlarmConfig>() });
            tabConfigs.Add(new TabConfig { Id = 3, Title = "Tab 4", Active = false, chartConfig = chartConfig3, alarmConfig = new ObservableCollection<AlarmConfig>(), codedConfig = new ObservableCollection<AlarmConfig>() });
            return tabConfigs;
        }
        /// <summary>
        /// Rebuilds the report settings from the current matrix channels and overwrites
        /// ReportConfig.nsrc, replacing any saved choices. Unlike ResetTabConfig, it also saves the
        /// result.
        /// </summary>
        public ObservableCollection<ReportConfig> ResetReportConfig(Matrix _matrix)
        {
            ObservableCollection<ReportConfig> rc = new ObservableCollection<ReportConfig>();
            string filePath = basePathConfig + @"\ReportConfig.nsrc";
            foreach (Channel c in _matrix.channels)
            {
                rc.Add(new ReportConfig
                {
                    name = c.name,
                    description = c.shortname,
                    avg = false,
                    min = false,
                    max = false,
                    active = true
                });
            }
            using (var stream = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(JsonSerializer.Serialize(rc));
                    writer.Close();
                }
            }
            return rc;
        }

        /// <summary>
        /// Loads tab settings from ChartConfig.nsrc. On first use, it builds the same defaults as
        /// ResetTabConfig and writes them before returning. Returns null when the file content does
        /// not parse.
        /// </summary>
        public ObservableCollection<TabConfig> GetTabConfig()
        {
            ObservableCollection<TabConfig>  tabConfigs = null;
            string filePath = basePathConfig + @"\ChartConfig.nsrc";
            if (!File.Exists(filePath))
            {
                tabConfigs = new ObservableCollection<TabConfig>();
                //chart chart1
                ObservableCollection<ChartConfig> chartConfig = new ObservableCollection<ChartConfig>();

                for (int i = 0; i < 4; i++)
                {
                    chartConfig.Add(new ChartConfig { Id = i, FirstEnable = false, SecondEnable = false, FirstName = "", SecondName = "" });
                }
                //chart chart2
                ObservableCollection<ChartConfig> chartConfig1 = new ObservableCollection<ChartConfig>();
                for (int i = 0; i < 4; i++)
                {
                    chartConfig1.Add(new ChartConfig { Id = i, FirstEnable = false, SecondEnable = false, FirstName = "", SecondName = "" });
                }
                //chart chart3
                ObservableCollection<ChartConfig> chartConfig2 = new ObservableCollection<ChartConfig>();
                for (int i = 0; i < 4; i++)
                {
                    chartConfig2.Add(new ChartConfig { Id = i, FirstEnable = false, SecondEnable = false, FirstName = "", SecondName = "" });
                }
                //chart chart4
                ObservableCollection<ChartConfig> chartConfig3 = new ObservableCollection<ChartConfig>();
                for (int i = 0; i < 4; i++)
                {
                    chartConfig3.Add(new ChartConfig { Id = i, FirstEnable = false, SecondEnable = false, FirstName = "", SecondName = "" });
                }
                //alarm tab1
                ObservableCollection<AlarmConfig> alarmConfig = new ObservableCollection<AlarmConfig>();
                for (int i = 0; i < 15; i++)
                {
                    alarmConfig.Add(new AlarmConfig { Id = i, Enable = false, Name = "" });
                }
                //coded tab1
                ObservableCollection<AlarmConfig> codedConfig = new ObservableCollection<AlarmConfig>();
                for (int i = 0; i < 15; i++)
                {
                    codedConfig.Add(new AlarmConfig { Id = i, Enable = false, Name = "" });
                }
                tabConfigs.Add(new TabConfig { Id = 0, Active = false, Title = "Tab 1", chartConfig = chartConfig, alarmConfig = alarmConfig, codedConfig = codedConfig });
                tabConfigs.Add(new TabConfig { Id = 1, Title = "Tab 2", Active = false, chartConfig = chartConfig1, alarmConfig = new ObservableCollection<AlarmConfig>(), codedConfig= new ObservableCollection<AlarmConfig>() });
                tabConfigs.Add(new TabConfig { Id = 2, Title = "Tab 3", Active = false, chartConfig = chartConfig2, alarmConfig = new ObservableCollection<AlarmConfig>(), codedConfig = new ObservableCollection<AlarmConfig>() });
                tabConfigs.Add(new TabConfig { Id = 3, Title = "Tab 4", Active = false, chartConfig = chartConfig3, alarmConfig = new ObservableCollection<AlarmConfig>(), codedConfig = new ObservableCollection<AlarmConfig>() });

                using (var stream = File.Open(filePath, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(JsonSerializer.Serialize(tabConfigs));
                        writer.Close();
                    }
                }
            }
            else
            {
                using (var stream = File.Open( filePath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string jsonString = reader.ReadToEnd();
                        try
                        {
                            tabConfigs = (ObservableCollection<TabConfig>)JsonSerializer.Deserialize(jsonString, typeof(ObservableCollection<TabConfig>));
                        }
                        catch(Exception e)
                        {
                            tabConfigs = null;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }
            return tabConfigs;
        }
        /// <summary>
        /// Overwrites ChartConfig.nsrc with the tabs as JSON plus a trailing space, as
        /// SaveReportConfig does. Disposing the writer flushes it before the stream closes.
        /// </summary>
        public void SaveTabConfig(ObservableCollection<TabConfig> cc)
        {
            using (var stream = File.Open(basePathConfig + @"\ChartConfig.nsrc", FileMode.Create, FileAccess.Write)) //Ogni stint ha un config diverso, se do 2 stint legge lo stesso file
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    string filecontent = JsonSerializer.Serialize(cc);
                    writer.Write(filecontent + " ");
                }
            }
        }

    }
}
