/*
 * Holds a group of Track objects (an album, artist, genre or possible compilation) in an array
 * that is replaced, not resized, whenever a track is added or removed. The mutators edit that
 * array or the tracks in it. Each read-only property rescans every track on every access to
 * compute its aggregate. Rating relies on AbsoluteMaxTracks, which prefers a count stored by
 * SetAlbumTrackCount over counts inferred from track metadata.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace iTunesLibraryParser
{
	public class Playlist
	{
		public enum PlaylistClass
		{
			Album,
			Artist,
			Genre,
			PotentialCompilationAlbum
		}
		private string _id;
		private string _name;
		private Track[] _tracks;
		/// <summary>
		/// Zero means no count has been set, so AbsoluteMaxTracks falls back to track metadata.
		/// </summary>
		private int _albumTrackCount = 0;
		private PlaylistClass _pClass;

		public Playlist(string id, string name, PlaylistClass pClass, Track[] tracks)
		{
			_id = id;
			_name = name;
			_tracks = tracks;
			_pClass = pClass;
		}

		public PlaylistClass Class
		{
			get { return _pClass; }
		}
		/// <summary>
		/// Copies into a new array one slot longer, so each add costs time proportional to the
		/// current size.
		/// </summary>
		public void AddTrack(Track t)
		{
			Track[] tracks = new Track[_tracks.Length + 1];
			_tracks.CopyTo(tracks, 0);
			tracks[tracks.Length - 1] = t;
			_tracks = tracks;
		}

		/// <summary>
		/// Writes the count into every track as well as the playlist, so MaxTracks and
		/// AbsoluteMaxTracks both report it afterwards.
		/// </summary>
		public void SetAlbumTrackCount(int tc)
		{
			for (int i = 0; i < _tracks.Length; i++ )
			{
				_tracks[i].TrackCount = tc;
			}
			_albumTrackCount = tc;
		}
		/// <summary>
		/// Matches by reference and changes only the first occurrence.
		/// </summary>
		public void ChangeRating(Track t, int newRating)
		{
			for (int i = 0; i < _tracks.Length; i++)
			{
				if (_tracks[i] != null && _tracks[i] == t)
				{
					_tracks[i].Rating = newRating;
					break;
				}
			}
		}
		/// <summary>
		/// Matches the name exactly and case-sensitively, updating only the first hit.
		/// </summary>
		public void ChangeRating(string TrackName, int newRating)
		{
			for (int i = 0; i < _tracks.Length; i++)
			{
				if (_tracks[i] != null && _tracks[i].Name == TrackName)
				{
					_tracks[i].Rating = newRating;
					break;
				}
			}
		}

		public void RemoveTrack(string TrackName)
		{
			// 9999 is a not-found marker; only the first track with the given name is removed.
			int ind = 9999;
			for (int i = 0; i < _tracks.Length; i++)
			{
				if (_tracks[i] != null && _tracks[i].Name == TrackName)
				{
					ind = i;
					break;
				}
			}
			if (ind != 9999)
			{
				Track[] ntrx = new Track[_tracks.Length - 1];
				int j = 0;
				for (int i = 0; i < _tracks.Length; i++)
				{
					if (i != ind)
					{
						ntrx[j++] = _tracks[i];
					}
				}
				_tracks = ntrx;
			}
		}

		public int TrackCount
		{
			get { return _tracks.Length; }
		}

		public string Id
		{
			get { return _id; }
		}
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Keys are three digits of disc, three of track and three of insertion index, so disc 1
		/// track 5 added fourth gives "001005003". The index suffix keeps keys unique, so duplicate
		/// numbers do not collide.
		/// </summary>
		public Track[] Tracks()
		{
			// re-order tracks by disc and track number
			SortedList list = new SortedList();
			int count = 0;
			int tNum, dNum;
			foreach (Track t in _tracks)
			{
				try
				{
					tNum = t.TrackNumber;
					dNum = t.DiscNumber;
					// Zero numbers become 999 so that unnumbered tracks sort after numbered ones.
					if (tNum == 0) { tNum = 999; }
					if (dNum == 0) { dNum = 999; }
					list.Add(dNum.ToString("000") + tNum.ToString("000") + count.ToString("000"), t);
					count++;
				}
				catch (Exception ex)
				{
					// A failed track is logged and left out, and count is not advanced, so the
					// result matches the list's size.
					iTunesAlbumBrowser.Program.DoDebug(ex.Message);
				}
			}

			Track[] tracks = new Track[count];
			list.Values.CopyTo(tracks, 0);
			return tracks;
		}
		public Track[] RandomTracks()
		{
			// shuffle tracks
			SortedList list = new SortedList();
			int count = 0;
			// Seeded from the millisecond component only, so there are at most 1000 distinct
			// shuffles.
			Random random = new Random(DateTime.Now.Millisecond);
			foreach (Track t in _tracks)
			{
				try
				{
					// Orders by a random 0–99 prefix; the index suffix keeps keys unique and
					// breaks ties by original order.
					list.Add(random.Next(100).ToString("000") + count.ToString("000"), t);
					count++;
				}
				catch (Exception ex)
				{
					iTunesAlbumBrowser.Program.DoDebug(ex.Message);
				}
			}

			Track[] tracks = new Track[count];
			list.Values.CopyTo(tracks, 0);
			return tracks;
		}

		/// <summary>
		/// Latest track year, or 0 when there are no tracks.
		/// </summary>
		public int Year
		{
			get
			{
				int year = 0;
				foreach (Track t in _tracks)
				{
					if (t.Year > year)
					{
						year = t.Year;
					}
				}
				return year;
			}
		}
		/// <summary>
		/// Earliest DateAdded; an empty playlist yields DateTime.MinValue rather than MaxValue.
		/// </summary>
		public DateTime Added
		{
			get
			{
				DateTime oldest = DateTime.MaxValue;
				foreach (Track t in _tracks)
				{
					if (t.DateAdded < oldest)
					{
						oldest = t.DateAdded;
					}
				}
				if (oldest == DateTime.MaxValue)
				{
					oldest = DateTime.MinValue;
				}
				return oldest;
			}
		}
		/// <summary>
		/// Rating/20 turns a 0–100 rating into stars (80 gives 4); the result is a sum, not an
		/// average.
		/// </summary>
		public double Stars
		{
			get
			{
				double stars = 0;
				foreach (Track t in _tracks)
				{
					stars += (t.Rating / 20d);
				}
				return stars;
			}
		}
		/// <summary>
		/// With no tracks this is 0/0 in float arithmetic, which gives NaN.
		/// </summary>
		public float AlbumPlayCount
		{
			get
			{
				return (float)TrackPlayCount / TrackCount;
			}
		}

		public int TrackPlayCount
		{
			get
			{
				int total = 0;
				foreach (Track t in _tracks)
				{
					total += t.PlayCount;
				}
				return total;
			}
		}
		public double MaxStars
		{
			get
			{
				double stars = 0;
				foreach (Track t in _tracks)
				{
					if ((t.Rating / 20d) > stars) { stars = (t.Rating / 20d); }
				}
				return stars;
			}
		}
		public int MaxTracks
		{
			get
			{
				int mtrax = 0;
				foreach (Track t in _tracks)
				{
					if (t.TrackCount > 0 && t.TrackCount > mtrax) { mtrax = t.TrackCount; }
				}
				return mtrax;
			}
		}
		/// <summary>
		/// Example: with no stored count, tracks numbered 3 and 9 and four tracks present, the
		/// result is 9.
		/// </summary>
		public int AbsoluteMaxTracks
		{
			get
			{
				if (_albumTrackCount > 0)
				{
					return _albumTrackCount;
				}
				int mtrax = 0;
				foreach (Track t in _tracks)
				{
					if (t.TrackCount > 0 && t.TrackCount > mtrax) { mtrax = t.TrackCount; }
					if (t.TrackNumber > 0 && t.TrackNumber > mtrax) { mtrax = t.TrackNumber; }
				}
				if (TrackCount > mtrax)
				{
					mtrax = TrackCount;
				}
				return mtrax;
			}
		}
		public int TracksRated
		{
			get
			{
				int count = 0;
				double stars;
				foreach (Track t in _tracks)
				{
					stars = t.Rating / 20d;
					if (stars > 0) { count++; }
				}
				return count;
			}
		}
		/// <summary>
		/// Unrated tracks count as 2.25 and each missing track adds 2. Example: a count of 10,
		/// eight tracks present, six rated 80 and two unrated gives 24 + 4.5 + 4 = 32.5, and 32.5 /
		/// 10 = 3.25. The result is 0 if every track is unrated.
		/// </summary>
		public double Rating
		{
			get
			{
				double r = 0;
				// get ratings
				bool unrated = true;
				foreach (Track t in _tracks)
				{
					if (t.Rating != 0)
					{
						unrated = false;
						r += (double)t.Rating / 20;
					}
					else
					{
						r += 2.25f;
					}
				}
				// if album has missing tracks, add penalty
				int trax = AbsoluteMaxTracks;
				if (trax > TrackCount)
				{
					r += (trax - TrackCount) * 2d;
				}
				if (trax < 7)
				{
					r--;
					if (r <= 0) r = 1;
				}
				double ra = 0;
				if (!unrated)
				{
					ra = r / trax;
				}


				return Math.Round(ra, 2);
			}
		}

		public float AverageStars
		{
			get
			{
				return (float)Stars / _tracks.Length;
			}
		}

		public string Artist
		{
			get
			{
				if (_pClass == PlaylistClass.Genre)
				{
					return "Genre:";
				}
				string artist = "<none>";
				foreach (Track t in _tracks)
				{
					if (artist == "<none>")
					{
						artist = t.Artist;
					}
					else
					{
						if (artist.ToUpper() != t.Artist.ToUpper() && "THE " + artist.ToUpper() != t.Artist.ToUpper() && artist.ToUpper() != "THE " + t.Artist.ToUpper())
						{
							artist = "";
						}
					}
				}
				if (artist.ToLower() == "various artists" || artist.ToLower() == "various")
				{
					artist = "";
				}
				return artist;
			}
		}

		/// <summary>
		/// Each distinct non-empty genre is wrapped in pipes, e.g. "|Rock||Pop|", and Contains uses
		/// those pipes to skip duplicates.
		/// </summary>
		public string Genres
		{
			get
			{
				string genres = "";
				foreach (Track t in _tracks)
				{
					if (t.Genre != "" && !genres.Contains("|" + t.Genre + "|"))
					{
						genres = genres + "|" + t.Genre + "|";
					}
				}
				return genres;
			}
		}
	}
}
