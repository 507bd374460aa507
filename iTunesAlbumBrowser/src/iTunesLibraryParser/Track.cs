using System;
using iTunesLib;
using PlaylistLibrary;

namespace iTunesLibraryParser
{
	/// <summary>
	/// One track of the library file.
	/// </summary>
	public class Track
	{
		private string _name, _artist, _location, _genre, _album;
		private int _rating, _totalTime, _trackNumber, _trackCount, _discNumber, _year, _playCount;
		private DateTime _dateAdded;
		private bool _compilation;

		public Track(int index, int trackId, string name, string artist, string location, bool exists, int rating, string genre, string album, int totalTime, DateTime dateAdded, int trackNumber, int trackCount, int discNumber, int year, bool compilation, int playCount)
		{
			_name = name;
			_artist = artist;
			_location = location;
			_rating = rating;
			_genre = genre;
			_album = album;
			_totalTime = totalTime;
			_dateAdded = dateAdded;
			_trackNumber = trackNumber;
			_trackCount = trackCount;
			_discNumber = discNumber;
			_year = year;
			_compilation = compilation;
			_playCount = playCount;
		}

		/// <summary>
		/// The key of the album a track belongs to. A compilation is one album whatever the artists
		/// of its tracks, so its key leaves the artist out.
		/// </summary>
		public static string MakeAlbumKey(string artist, string album, bool compilation)
		{
			return (compilation ? "[COMPILATION]|" + album : artist + "|" + album).ToUpperInvariant();
		}

		public string AlbumKey { get { return MakeAlbumKey(_artist, _album, _compilation); } }
		public string Name { get { return _name; } }
		public string Artist { get { return _artist; } }
		public string Location { get { return _location; } }
		public string Genre { get { return _genre; } }
		public string Album { get { return _album; } }
		public int Rating { get { return _rating; } set { _rating = value; } }
		/// <summary>Length in seconds.</summary>
		public int TotalTime { get { return _totalTime; } }
		public DateTime DateAdded { get { return _dateAdded; } }
		public int TrackNumber { get { return _trackNumber; } }
		public int TrackCount { get { return _trackCount; } set { _trackCount = value; } }
		public int DiscNumber { get { return _discNumber; } }
		public int Year { get { return _year; } }
		public bool Compilation { get { return _compilation; } set { _compilation = value; } }
		public int PlayCount { get { return _playCount; } }

		/// <summary>The player's own track, or null when the player does not have it.</summary>
		public IITTrack ItunesTrack
		{
			get { return iTunesUtil.GetItunesTrackFromText(_artist, _name, _album); }
		}
	}
}
