// Stand-in for the music player's COM type library (iTunesLib). The player is a host program that
// cannot run here, so this plain assembly offers only the types and members the album browser calls.
// Every iTunesAppClass shares one player: its library is the library XML file the program parses
// (registry value XmlPath, else the program's default location), read the way the program reads it;
// the file's playlists are the user playlists. Ratings, lyrics, artwork and playlists are kept in
// memory and nothing is written back. It plays by a clock, without sound, moving on to the next
// entry at a track's end, and raises the play and stop events on a thread of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Xml;

namespace iTunesLib
{
    public enum ITPlayerState { ITPlayerStateStopped, ITPlayerStatePlaying }
    public enum ITPlaylistSearchField { ITPlaylistSearchFieldAll, ITPlaylistSearchFieldArtists }
    public enum ITPlaylistKind { ITPlaylistKindLibrary, ITPlaylistKindUser }
    public enum ITTrackKind { ITTrackKindFile }
    public enum ITCOMDisabledReason { ITCOMDisabledReasonOther }

    public delegate void _IiTunesEvents_OnPlayerPlayEventEventHandler(object iTrack);
    public delegate void _IiTunesEvents_OnPlayerStopEventEventHandler(object iTrack);
    public delegate void _IiTunesEvents_OnQuittingEventEventHandler();
    public delegate void _IiTunesEvents_OnCOMCallsDisabledEventEventHandler(ITCOMDisabledReason reason);
    public delegate void _IiTunesEvents_OnCOMCallsEnabledEventEventHandler();

    public interface IITTrack
    {
        string Name { get; }
        string Artist { get; }
        string Album { get; }
        string Genre { get; }
        bool Compilation { get; set; }
        int Rating { get; set; }
        int Duration { get; }
        string Time { get; }
        int TrackNumber { get; }
        int TrackCount { get; }
        int DiscNumber { get; }
        int DiscCount { get; }
        int Year { get; }
        int PlayedCount { get; }
        DateTime DateAdded { get; }
        DateTime PlayedDate { get; }
        bool Enabled { get; set; }
        int PlayOrderIndex { get; }
        IITArtworkCollection Artwork { get; }
        void Play();
        void Delete();
        IITArtwork AddArtworkFromFile(string filePath);
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }
        string Lyrics { get; set; }
        ITTrackKind Kind { get; }
    }

    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
        IITTrack this[int index] { get; }
    }

    public interface IITOperationStatus
    {
        IITTrackCollection Tracks { get; }
    }

    public interface IITPlaylist
    {
        string Name { get; }
        ITPlaylistKind Kind { get; }
        IITTrackCollection Tracks { get; }
        void Delete();
    }

    public interface IITUserPlaylist : IITPlaylist
    {
        IITOperationStatus AddFile(string filePath);
        IITTrack AddTrack(ref object iTrackToAdd);
    }

    public interface IITArtwork
    {
        void SaveArtworkToFile(string filePath);
    }

    public interface IITArtworkCollection
    {
        int Count { get; }
        IITArtwork this[int index] { get; }
    }

    /// <summary>What the player knows of one library track, shared by all its playlist entries.</summary>
    class TrackData
    {
        public string Name = "", Artist = "", Album = "", Genre = "", Location = "", Lyrics = "";
        public bool Compilation, Enabled = true;
        public int Rating, Duration, TrackNumber, TrackCount, DiscNumber, DiscCount, Year, PlayedCount;
        public DateTime DateAdded, PlayedDate;
        public List<byte[]> Artwork = new List<byte[]>();
    }

    /// <summary>A track as it stands in one playlist (the library is a playlist too).</summary>
    class PlayerTrack : IITFileOrCDTrack, IITArtworkCollection, IITArtwork
    {
        public TrackData Data;
        public PlayerPlaylist Owner;
        byte[] picture;

        public PlayerTrack(TrackData data, PlayerPlaylist owner) { Data = data; Owner = owner; }

        public string Name { get { return Data.Name; } }
        public string Artist { get { return Data.Artist; } }
        public string Album { get { return Data.Album; } }
        public string Genre { get { return Data.Genre; } }
        public string Location { get { return Data.Location; } }
        public bool Compilation { get { return Data.Compilation; } set { Data.Compilation = value; } }
        public int Rating { get { return Data.Rating; } set { Data.Rating = Math.Max(0, Math.Min(100, value)); } }
        public string Lyrics { get { return Data.Lyrics; } set { Data.Lyrics = value; } }
        public bool Enabled { get { return Data.Enabled; } set { Data.Enabled = value; } }
        public int Duration { get { return Data.Duration; } }
        public string Time { get { return Data.Duration / 60 + ":" + (Data.Duration % 60).ToString("00"); } }
        public int TrackNumber { get { return Data.TrackNumber; } }
        public int TrackCount { get { return Data.TrackCount; } }
        public int DiscNumber { get { return Data.DiscNumber; } }
        public int DiscCount { get { return Data.DiscCount; } }
        public int Year { get { return Data.Year; } }
        public int PlayedCount { get { return Data.PlayedCount; } }
        public DateTime DateAdded { get { return Data.DateAdded; } }
        public DateTime PlayedDate { get { return Data.PlayedDate; } }
        /// <summary>
        /// Every track reports the file kind, whereas the player also has CD, URL, device and
        /// shared-library tracks.
        /// </summary>
        public ITTrackKind Kind { get { return ITTrackKind.ITTrackKindFile; } }
        /// <summary>
        /// There is no shuffle here, so this is simply the 1-based place in the playlist. In the
        /// player it follows the playlist's play order, which shuffle changes.
        /// </summary>
        public int PlayOrderIndex { get { lock (Player.Lock) return Owner.Entries.IndexOf(this) + 1; } }

        public void Play() { Player.Play(this); }

        public void Delete()
        {
            lock (Player.Lock)
            {
                if (Owner == Player.Library)
                    foreach (PlayerPlaylist p in Player.AllPlaylists())
                        p.Entries.RemoveAll(t => t.Data == Data);
                else
                    Owner.Entries.Remove(this);
            }
        }

        public IITArtworkCollection Artwork { get { return this; } }
        int IITArtworkCollection.Count { get { return Data.Artwork.Count; } }
        IITArtwork IITArtworkCollection.this[int index] { get { return new PlayerTrack(Data, Owner) { picture = Data.Artwork[index - 1] }; } }
        public void SaveArtworkToFile(string filePath) { File.WriteAllBytes(filePath, picture); }

        public IITArtwork AddArtworkFromFile(string filePath)
        {
            Data.Artwork.Add(File.ReadAllBytes(filePath));
            return Artwork[Data.Artwork.Count];
        }

        public override string ToString() { return Location; }
    }

    /// <summary>Tracks of a playlist as they stand now, or a fixed list of search results.</summary>
    class PlayerTracks : IITTrackCollection, IITOperationStatus
    {
        List<PlayerTrack> tracks;
        public PlayerTracks(List<PlayerTrack> tracks) { this.tracks = tracks; }
        public int Count { get { lock (Player.Lock) return tracks.Count; } }
        public IITTrack this[int index] { get { lock (Player.Lock) return tracks[index - 1]; } }
        public IITTrackCollection Tracks { get { return this; } }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
                yield return this[i];
        }
    }

    public class PlayerPlaylist : IITUserPlaylist
    {
        internal List<PlayerTrack> Entries = new List<PlayerTrack>();
        string name;
        ITPlaylistKind kind;

        internal PlayerPlaylist(string name, ITPlaylistKind kind) { this.name = name; this.kind = kind; }
        public string Name { get { return name; } }
        public ITPlaylistKind Kind { get { return kind; } }
        public IITTrackCollection Tracks { get { return new PlayerTracks(Entries); } }
        public void Delete() { lock (Player.Lock) Player.UserPlaylists.Remove(this); }

        internal PlayerTrack Append(TrackData data)
        {
            PlayerTrack t = new PlayerTrack(data, this);
            lock (Player.Lock) Entries.Add(t);
            return t;
        }

        /// <summary>
        /// The file is added before this returns, and the status already holds the finished track.
        /// The player's AddFile may still be running when it returns, and its status has an
        /// InProgress property that this one lacks.
        /// </summary>
        public IITOperationStatus AddFile(string filePath)
        {
            TrackData data = Player.FindOrAddFile(filePath);
            PlayerTrack t = this == Player.Library ? Player.Library.Entries.Find(e => e.Data == data) : Append(data);
            return new PlayerTracks(new List<PlayerTrack> { t });
        }

        public IITTrack AddTrack(ref object iTrackToAdd)
        {
            return Append(((PlayerTrack)iTrackToAdd).Data);
        }

        public IITTrackCollection Search(string searchText, ITPlaylistSearchField searchFields)
        {
            string[] words = searchText.ToUpper().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<PlayerTrack> hits;
            lock (Player.Lock)
                hits = Entries.FindAll(t => Array.TrueForAll(words, w =>
                    t.Artist.ToUpper().Contains(w) || (searchFields == ITPlaylistSearchField.ITPlaylistSearchFieldAll
                        && (t.Name.ToUpper().Contains(w) || t.Album.ToUpper().Contains(w)))));
            return hits.Count == 0 ? null : new PlayerTracks(hits);
        }
    }

    public class PlaylistCollection : IEnumerable
    {
        /// <summary>
        /// Only user playlists are found and listed here. The player's library source also holds
        /// the library playlist and its own special playlists.
        /// </summary>
        public IITPlaylist get_ItemByName(string name)
        {
            lock (Player.Lock)
                return Player.UserPlaylists.Find(p => p.Name == name);
        }

        public IEnumerator GetEnumerator()
        {
            lock (Player.Lock)
                return new List<PlayerPlaylist>(Player.UserPlaylists).GetEnumerator();
        }
    }

    public class Source
    {
        public PlaylistCollection Playlists { get { return new PlaylistCollection(); } }
    }

    public class Window
    {
        /// <summary>
        /// Visible is only stored; no equalizer window opens or closes, as one does in the player.
        /// </summary>
        public bool Visible { get; set; }
    }

    /// <summary>The one player that every iTunesAppClass talks to.</summary>
    static class Player
    {
        public static readonly object Lock = new object();
        public static PlayerPlaylist Library = new PlayerPlaylist("Library", ITPlaylistKind.ITPlaylistKindLibrary);
        public static List<PlayerPlaylist> UserPlaylists = new List<PlayerPlaylist>();
        public static ITPlayerState State = ITPlayerState.ITPlayerStateStopped;
        public static PlayerTrack Current;
        public static int Position, Volume = 100;
        public static bool ForceToForeground, FullScreenVisuals, VisualsEnabled;
        public static Window EQ = new Window();
        public static event _IiTunesEvents_OnPlayerPlayEventEventHandler PlayEvent;
        public static event _IiTunesEvents_OnPlayerStopEventEventHandler StopEvent;
        static int currentIndex;
        static Queue<Action> events = new Queue<Action>();
        static Timer clock;

        static Player()
        {
            object path = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\iTunesAlbumBrowser", "XmlPath", null)
                ?? Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + "\\iTunes\\iTunes Music Library.xml";
            Load(path.ToString());
            Thread raiser = new Thread(RaiseEvents) { IsBackground = true, Name = "player events" };
            raiser.Start();
            clock = new Timer(Tick, null, 1000, 1000);
        }

        public static List<PlayerPlaylist> AllPlaylists()
        {
            List<PlayerPlaylist> all = new List<PlayerPlaylist>(UserPlaylists);
            all.Add(Library);
            return all;
        }

        /// <summary>Reads the tracks and playlists of the library file as the album browser does.</summary>
        static void Load(string path)
        {
            if (!File.Exists(path))
                return;
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(path);
            Dictionary<string, TrackData> byId = new Dictionary<string, TrackData>();
            foreach (XmlNode dict in doc.SelectNodes("/plist/dict/dict/dict"))
            {
                TrackData t = new TrackData();
                string id = null;
                bool disabled = false;
                for (XmlNode key = dict.FirstChild; key != null && key.NextSibling != null; key = key.NextSibling.NextSibling)
                {
                    XmlNode value = key.NextSibling;
                    string v = value.InnerText;
                    switch (key.InnerText)
                    {
                        case "Track ID": id = v; break;
                        case "Name": t.Name = v; break;
                        case "Artist": t.Artist = v; break;
                        // Artist takes the album artist whenever one is set, so the Artist
                        // property gives the album artist. In the player, Artist is the track's
                        // own artist, and the album artist is a separate property.
                        case "Album Artist": if (v != "") t.Artist = v; break;
                        case "Album": t.Album = v; break;
                        case "Genre": t.Genre = v; break;
                        case "Location": t.Location = DecodeLocation(v); break;
                        case "Rating": t.Rating = int.Parse(v); break;
                        case "Total Time": t.Duration = int.Parse(v) / 1000; break;
                        case "Track Number": t.TrackNumber = int.Parse(v); break;
                        case "Track Count": t.TrackCount = int.Parse(v); break;
                        case "Disc Number": t.DiscNumber = int.Parse(v); break;
                        case "Disc Count": t.DiscCount = int.Parse(v); break;
                        case "Year": t.Year = int.Parse(v); break;
                        case "Play Count": t.PlayedCount = int.Parse(v); break;
                        case "Date Added": t.DateAdded = DateTime.Parse(v); break;
                        case "Play Date UTC": t.PlayedDate = DateTime.Parse(v); break;
                        case "Compilation": t.Compilation = value.Name == "true"; break;
                        case "Disabled": disabled = value.Name == "true"; break;
                    }
                }
                t.Enabled = !disabled;
                if (id != null)
                    byId[id] = t;
                Library.Append(t);
            }
            foreach (XmlNode dict in doc.SelectNodes("/plist/dict/array/dict"))
            {
                XmlNode name = dict.SelectSingleNode("key[.='Name']/following-sibling::*[1]");
                if (name == null || dict.SelectSingleNode("key[.='Master']") != null)
                    continue;
                PlayerPlaylist p = new PlayerPlaylist(name.InnerText, ITPlaylistKind.ITPlaylistKindUser);
                foreach (XmlNode item in dict.SelectNodes("array/dict/integer"))
                    if (byId.ContainsKey(item.InnerText))
                        p.Append(byId[item.InnerText]);
                UserPlaylists.Add(p);
            }
        }

        static string DecodeLocation(string location)
        {
            location = location.Replace("file://localhost//", "//").Replace("file://localhost/", "");
            location = HttpUtility.UrlDecode(location.Replace("+", "<PLUS>"));
            location = location.TrimEnd('/').Replace('/', Path.DirectorySeparatorChar);
            return location.Replace("<PLUS>", "+");
        }

        public static TrackData FindOrAddFile(string filePath)
        {
            lock (Lock)
            {
                PlayerTrack known = Library.Entries.Find(t => t.Location == filePath);
                if (known != null)
                    return known.Data;
                TrackData data = new TrackData { Location = filePath, Name = Path.GetFileNameWithoutExtension(filePath), DateAdded = DateTime.Now };
                Library.Append(data);
                return data;
            }
        }

        public static void Play(PlayerTrack t)
        {
            lock (Lock)
            {
                Current = t;
                currentIndex = t.Owner.Entries.IndexOf(t);
                Position = 0;
                State = ITPlayerState.ITPlayerStatePlaying;
            }
            Raise(true, t);
        }

        public static void PlayPause()
        {
            PlayerTrack t = Current;
            if (t == null)
                return;
            bool playing = State == ITPlayerState.ITPlayerStatePlaying;
            State = playing ? ITPlayerState.ITPlayerStateStopped : ITPlayerState.ITPlayerStatePlaying;
            Raise(!playing, t);
        }

        public static void Stop()
        {
            PlayerTrack t = Current;
            State = ITPlayerState.ITPlayerStateStopped;
            Current = null;
            if (t != null)
                Raise(false, t);
        }

        /// <summary>Moves by step entries in the playlist being played; past either end it stops.</summary>
        public static void Move(int step)
        {
            PlayerTrack next = null;
            lock (Lock)
            {
                if (Current == null)
                    return;
                List<PlayerTrack> entries = Current.Owner.Entries;
                int i = entries.IndexOf(Current);
                i = i >= 0 ? i + step : (step > 0 ? currentIndex : currentIndex - 1);
                if (i >= 0 && i < entries.Count)
                    next = entries[i];
            }
            if (next == null)
                Stop();
            else if (State == ITPlayerState.ITPlayerStatePlaying)
                Play(next);
            else
                lock (Lock) { Current = next; currentIndex = next.Owner.Entries.IndexOf(next); Position = 0; }
        }

        static void Tick(object state)
        {
            bool ended;
            lock (Lock)
            {
                if (State != ITPlayerState.ITPlayerStatePlaying || Current == null)
                    return;
                Position++;
                ended = Position >= Current.Duration;
            }
            if (ended)
                Move(1);
        }

        static void Raise(bool play, PlayerTrack t)
        {
            lock (events)
            {
                events.Enqueue(() =>
                {
                    Delegate handlers = play ? (Delegate)PlayEvent : StopEvent;
                    if (handlers != null)
                        foreach (Delegate d in handlers.GetInvocationList())
                            try { d.DynamicInvoke(t); } catch { }
                });
                Monitor.Pulse(events);
            }
        }

        static void RaiseEvents()
        {
            while (true)
            {
                Action next;
                lock (events)
                {
                    while (events.Count == 0)
                        Monitor.Wait(events);
                    next = events.Dequeue();
                }
                next();
            }
        }
    }

    public class iTunesAppClass
    {
        public event _IiTunesEvents_OnPlayerPlayEventEventHandler OnPlayerPlayEvent { add { Player.PlayEvent += value; } remove { Player.PlayEvent -= value; } }
        public event _IiTunesEvents_OnPlayerStopEventEventHandler OnPlayerStopEvent { add { Player.StopEvent += value; } remove { Player.StopEvent -= value; } }
        /// <summary>
        /// These three events are never raised here. The player raises them when it is about to
        /// quit, and when a modal dialog holds back COM calls and later lets them through again.
        /// </summary>
        public event _IiTunesEvents_OnQuittingEventEventHandler OnQuittingEvent;
        public event _IiTunesEvents_OnCOMCallsDisabledEventEventHandler OnCOMCallsDisabledEvent;
        public event _IiTunesEvents_OnCOMCallsEnabledEventEventHandler OnCOMCallsEnabledEvent;

        public PlayerPlaylist LibraryPlaylist { get { return Player.Library; } }
        public Source LibrarySource { get { return new Source(); } }
        public IITTrack CurrentTrack { get { return Player.Current; } }
        public IITPlaylist CurrentPlaylist { get { PlayerTrack t = Player.Current; return t == null ? null : t.Owner; } }
        public ITPlayerState PlayerState { get { return Player.State; } }
        public int PlayerPosition { get { return Player.Position; } set { Player.Position = value; } }
        public int SoundVolume { get { return Player.Volume; } set { Player.Volume = Math.Max(0, Math.Min(100, value)); } }
        public Window EQWindow { get { return Player.EQ; } }
        /// <summary>
        /// These flags are only stored and change nothing. In the player they decide whether it
        /// comes to the front for dialogs and whether its visuals are shown, full screen or not.
        /// </summary>
        public bool ForceToForegroundOnDialog { get { return Player.ForceToForeground; } set { Player.ForceToForeground = value; } }
        public bool FullScreenVisuals { get { return Player.FullScreenVisuals; } set { Player.FullScreenVisuals = value; } }
        public bool VisualsEnabled { get { return Player.VisualsEnabled; } set { Player.VisualsEnabled = value; } }

        public void PlayPause() { Player.PlayPause(); }
        public void Stop() { Player.Stop(); }
        public void NextTrack() { Player.Move(1); }
        public void PreviousTrack() { Player.Move(-1); }

        public IITPlaylist CreatePlaylist(string playlistName)
        {
            PlayerPlaylist p = new PlayerPlaylist(playlistName, ITPlaylistKind.ITPlaylistKindUser);
            lock (Player.Lock) Player.UserPlaylists.Add(p);
            return p;
        }
    }
}
