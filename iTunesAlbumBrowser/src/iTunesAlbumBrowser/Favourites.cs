/*
 * Defines two small DataSets, both keyed on artist plus album: one lists tagged albums and the
 * other stores a track count for each album. In both, the composite primary key keeps each
 * artist/album pair unique. Find returns null for an unknown pair, and adding a pair that is
 * already present throws a ConstraintException.
 */
using System;
using System.Data;

namespace iTunesAlbumBrowser
{
    /// <summary>
    /// The albums the user tagged, saved per user as &lt;user&gt;_Tags.xml.
    /// </summary>
    public class Favourites : DataSet
    {
        public FavouritesDataTable _Favourites;

        public Favourites()
        {
            DataSetName = "Favourites";
            _Favourites = new FavouritesDataTable();
            Tables.Add(_Favourites);
        }

        public class FavouritesDataTable : DataTable
        {
            public FavouritesDataTable() : base("Favourites")
            {
                // The table has only the two key columns, so a row's presence is the whole record;
                // both values must be non-null.
                PrimaryKey = new DataColumn[] { Columns.Add("Artist", typeof(string)), Columns.Add("Album", typeof(string)) };
            }

            protected override Type GetRowType() { return typeof(FavouritesRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FavouritesRow(builder); }
            /// <summary>
            /// The values are passed in key order, artist then album. Returns null when the album
            /// is not tagged.
            /// </summary>
            public FavouritesRow FindByArtistAlbum(string artist, string album) { return (FavouritesRow)Rows.Find(new object[] { artist, album }); }
            public void AddFavouritesRow(string artist, string album) { Rows.Add(artist, album); }
        }

        public class FavouritesRow : DataRow
        {
            internal FavouritesRow(DataRowBuilder builder) : base(builder) { }
        }
    }

    /// <summary>
    /// The album track counts the user has already been asked about, saved as TrackCounts.xml.
    /// </summary>
    public class TrackCounts : DataSet
    {
        public TrackCountsDataTable _TrackCounts;

        public TrackCounts()
        {
            DataSetName = "TrackCounts";
            _TrackCounts = new TrackCountsDataTable();
            Tables.Add(_TrackCounts);
        }

        public class TrackCountsDataTable : DataTable
        {
            public TrackCountsDataTable() : base("TrackCounts")
            {
                // The key columns are created inline as in Favourites. TrackCount is the only
                // non-key column.
                PrimaryKey = new DataColumn[] { Columns.Add("Artist", typeof(string)), Columns.Add("Album", typeof(string)) };
                Columns.Add("TrackCount", typeof(int));
            }

            /// <summary>
            /// No row type is overridden here, so this returns a plain DataRow, and the count is
            /// read as (int)row["TrackCount"].
            /// </summary>
            public DataRow FindByArtistAlbum(string artist, string album) { return Rows.Find(new object[] { artist, album }); }
            /// <summary>
            /// Rows.Add fills columns by position, so the arguments follow the column order:
            /// artist, album, then the count.
            /// </summary>
            public void AddTrackCountsRow(string artist, string album, int trackCount) { Rows.Add(artist, album, trackCount); }
        }
    }
}
