/*
 * Holds a saved play queue as one table of track rows with typed columns: artist, album, track, a
 * double rating, an int length in seconds, a tag and two flags. A row is added in one call with
 * all eight values and read back through read-only typed properties. No primary key is set, so the
 * same track may appear more than once and there is no Find method.
 */
using System;
using System.Data;

namespace PlaylistLibrary
{
    /// <summary>
    /// A saved play queue (the .pls files): one row per queued track.
    /// </summary>
    public class SavedPlaylist : DataSet
    {
        public DBTrackDataTable DBTrack;

        public SavedPlaylist()
        {
            DataSetName = "SavedPlaylist";
            DBTrack = new DBTrackDataTable();
            Tables.Add(DBTrack);
        }

        public class DBTrackDataTable : DataTable
        {
            public DBTrackDataTable() : base("DBTrack")
            {
                // The column order here is the order AddDBTrackRow relies on.
                Columns.Add("Artist", typeof(string));
                Columns.Add("Album", typeof(string));
                Columns.Add("Track", typeof(string));
                Columns.Add("Stars", typeof(double));
                Columns.Add("Secs", typeof(int));
                Columns.Add("Tag", typeof(string));
                Columns.Add("PartOfAlbum", typeof(bool));
                Columns.Add("Compilation", typeof(bool));
            }

            protected override Type GetRowType() { return typeof(DBTrackRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DBTrackRow(builder); }

            public void AddDBTrackRow(string Artist, string Album, string Track, double Stars, int Secs, string Tag, bool PartOfAlbum, bool Compilation)
            {
                // Rows.Add fills columns by position, so the arguments must stay in the same order
                // as the columns in the constructor.
                Rows.Add(Artist, Album, Track, Stars, Secs, Tag, PartOfAlbum, Compilation);
            }
        }

        public class DBTrackRow : DataRow
        {
            internal DBTrackRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// The getters cast directly, so reading a column that holds DBNull throws
            /// InvalidCastException; the IsXxxNull methods below let callers check first. Stars,
            /// Secs and PartOfAlbum have no such check here.
            /// </summary>
            public string Artist { get { return (string)this["Artist"]; } }
            public string Album { get { return (string)this["Album"]; } }
            public string Track { get { return (string)this["Track"]; } }
            public double Stars { get { return (double)this["Stars"]; } }
            public int Secs { get { return (int)this["Secs"]; } }
            public string Tag { get { return (string)this["Tag"]; } }
            public bool PartOfAlbum { get { return (bool)this["PartOfAlbum"]; } }
            public bool Compilation { get { return (bool)this["Compilation"]; } }
            public bool IsArtistNull() { return IsNull("Artist"); }
            public bool IsAlbumNull() { return IsNull("Album"); }
            public bool IsTrackNull() { return IsNull("Track"); }
            public bool IsTagNull() { return IsNull("Tag"); }
            public bool IsCompilationNull() { return IsNull("Compilation"); }
        }
    }
}
