/*
 * Reads an iTunes library plist and groups its tracks into album, artist, genre and
 * potential-compilation Playlist tables, each keyed by an upper-cased string. ParseLibrary loads
 * the whole file into an XPathDocument, while ParseLibraryLines scans the raw text one line at a
 * time. Both reset the shared hashtables, counters and static SearchNames, turn each track dict
 * into a Track, pass it through RegisterTrackInAlbums, and finish with
 * evaluatePossibleCompilations to prune the compilation candidates. When ParseLibrary is given a
 * playlist name, tracks are only stored at first and are grouped later, and only if they belong to
 * that playlist. One of the parse methods must run before the Playlist properties or
 * PlaylistsSortedBy are used, because the tables are created only there.
 */
using System;
using System.Diagnostics;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using System.Web;
using System.Collections;
using iTunesAlbumBrowser;
using System.Globalization;
using Microsoft.Win32;

namespace iTunesLibraryParser
{
	/// <summary>
	/// Holds the result of parsing one library file in instance tables. Each parse call replaces
	/// every table, so earlier results are lost. SearchNames is static, so a parse on any instance
	/// replaces it for all of them.
	/// </summary>
	public class LibraryParser
	{
        /// <summary>
        /// Each value selects one branch in PlaylistsSortedBy, and that branch builds the string
        /// key the SortedList orders by.
        /// </summary>
        public enum SortByColumn
        {
            DateAdded = 0,
            Stars = 1,
            Rating = 2,
            Artist = 3,
            Name = 4,
            Tracks = 5,
            Year = 6,
            Plays = 7
        }

        #region Members
        /// <summary>
        /// The folder exactly as the plist stores it, as a still-encoded file URL. parseTrack
        /// compares raw track Location URLs against it, so both sides stay in the same encoding.
        /// </summary>
        private string _originalMusicFolder;
        /// <summary>
        /// The decoded local path form of the folder, set only by ParseLibrary. ParseLibraryLines
        /// never assigns it.
        /// </summary>
        private string _musicFolder;

        /// <summary>
        /// Keyed by TrackId.ToString(). getTracks looks tracks up with the integer text of playlist
        /// items, so the two key forms must match.
        /// </summary>
        public Hashtable _tracks;
		public Hashtable _artists;
		public Hashtable _albums;
        /// <summary>
        /// Keyed by the upper-cased album name alone, so albums with the same title are merged here
        /// even when their artists differ.
        /// </summary>
        public Hashtable _potentialCompilations;
        public Hashtable _genres;

        private string FileLocation;
		/// <summary>
		/// A star count. Track ratings use a 0 to 100 scale at 20 per star, so the default of 3
		/// means a rating of at least 60.
		/// </summary>
		private int MinStarsForBestOfArtist = 3;
		/// <summary>
		/// Maps each upper-cased genre to the spelling seen first. The Contains check before every
		/// Add keeps a repeated genre from throwing.
		/// </summary>
		public static SortedList SearchNames;

		/// <summary>
		/// total counts track dicts visited, including tracks that are later rejected. rated counts
		/// Rating values above zero as they are read, whether or not the track is kept.
		/// </summary>
		public int total = 0;
		public int rated = 0;					 
		/// <summary>
		/// A running position passed to each Track. It advances before the keep-or-drop test, so
		/// rejected tracks still use up a number.
		/// </summary>
		private int index = 0;
		
		#endregion
		#region Constructor

		public LibraryParser(string fileLocation)
		{
            FileLocation = fileLocation;
        }
		#endregion

		#region Public Functions

        /// <summary>
        /// Assigning null keeps the key, so _artists.Count still includes it and Artists returns an
        /// array with a null slot. If the key was absent, the indexer adds a new null entry.
        /// </summary>
        public void DeleteArtist(string artist)
        {
            _artists[artist] = null;
        }

        /// <summary>
        /// Same null-assignment behaviour as DeleteArtist. The key must be the album key the table
        /// was filled with, i.e. Track.AlbumKey.
        /// </summary>
        public void DeleteAlbum(string albumKey)
        {
            _albums[albumKey] = null;
        }

        /// <summary>
        /// Stays null until ParseLibrary finds the Music Folder key.
        /// </summary>
        public string MusicFolder
        {
            get
            {
                return _musicFolder;
            }
        }


        /// <summary>
        /// Builds a fresh array on each call, in hashtable order, which is unsorted. It includes
        /// any null left by DeleteAlbum.
        /// </summary>
        public Playlist[] Albums
        {
            get
            {
                Playlist[] plist = new Playlist[_albums.Count];
                _albums.Values.CopyTo(plist, 0);
                return plist;
            }
        }

        public Playlist[] PotentialCompilations
        {
            get
            {
                Playlist[] plist = new Playlist[_potentialCompilations.Count];
                _potentialCompilations.Values.CopyTo(plist, 0);
                return plist;
            }
        }

        public Playlist[] Artists
        {
            get
            {
                Playlist[] plist = new Playlist[_artists.Count];
                _artists.Values.CopyTo(plist, 0);
                return plist;
            }
        }

        public Playlist[] Genres
        {
            get
            {
                Playlist[] plist = new Playlist[_genres.Count];
                _genres.Values.CopyTo(plist, 0);
                return plist;
            }
        }
        /// <summary>
        /// Sorts by using a SortedList whose string keys encode the chosen column. Numeric columns
        /// meant to show the largest first are subtracted from a constant and zero-padded, so
        /// ascending string order gives descending numeric order. Any type other than
        /// PotentialCompilationAlbum, Album or Artist falls through to Genres.
        /// </summary>
        public Playlist[] PlaylistsSortedBy(Playlist.PlaylistClass type, SortByColumn by, int minimumTracks)
        {
            SortedList plist = new SortedList();
            int ctr = 0;
            Playlist[] list;
            if (type== Playlist.PlaylistClass.PotentialCompilationAlbum)
            {
                list = this.PotentialCompilations;
            }
            else if (type == Playlist.PlaylistClass.Album)
            {
                list = this.Albums;
            }
            else if (type == Playlist.PlaylistClass.Artist)
            {
                list = this.Artists;
            }
            else // Genre
            {
                list = this.Genres;
            }
            foreach(Playlist p in list)
            {
                    
                // SortedList.Add throws on a duplicate key, and the catch swallows it before ctr++
                // runs. ctr therefore always equals the number of entries in plist, so sorted is
                // sized exactly. A null entry left by DeleteArtist or DeleteAlbum is also dropped
                // here.
                try
                {
                    // An album below minimumTracks is still kept when it has every track of a
                    // known total. With minimumTracks 5, an album holding 3 of 3 tracks passes,
                    // but one with MaxTracks 0 has no known total and does not.
                    if (p.TrackCount >= minimumTracks || (type == Playlist.PlaylistClass.Album && p.TrackCount==p.MaxTracks && p.MaxTracks>0))
                    {
                        if (by == SortByColumn.DateAdded)
                        {
                            // The key is the age since adding, so the smallest age, the newest
                            // playlist, sorts first. For example, 2 days, 3 hours and 5 minutes
                            // gives "000002" + "0000003" + "0000005". Artist and name follow to
                            // break ties.
                            TimeSpan ts = DateTime.Now - p.Added;
                            plist.Add(ts.Days.ToString("000000") + ts.Hours.ToString("0000000") + ts.Minutes.ToString("0000000") + " " + p.Artist + p.Name, p);
                        }
                        else if (by == SortByColumn.Stars)
                        {
                            // 5 stars gives "4" and 0 stars gives "9", so the highest ratings come
                            // first.
                            plist.Add((9 - p.Stars).ToString("0") + " " + p.Artist + p.Name, p);
                        }
                        else if (by == SortByColumn.Rating)
                        {
                            // A rating of 80 gives "019.0000" and a rating of 40 gives "059.0000",
                            // so the higher rating sorts first.
                            plist.Add((99.0 - p.Rating).ToString("000.0000") + " " + p.Artist + p.Name, p);
                        }
                        else if (by == SortByColumn.Artist)
                        {
                            // A missing year becomes 9999, so undated albums come after an
                            // artist's dated ones. With the leading "THE " removed, "The Beatles"
                            // from 1969 yields a key that starts "BEATLES1969", which files it
                            // under B.
                            int year = (p.Year == 0 ? 9999 : p.Year);
                            string prefixedArtist = p.Artist.ToUpper();
                            if (prefixedArtist.StartsWith("THE "))
                            {
                                prefixedArtist = prefixedArtist.Substring(4);
                            }
                            // An empty artist gets a "zzz" prefix, which moves it behind most
                            // artist names.
                            if (p.Artist == "")
                            {
                                plist.Add("zzz" + p.Name, p);
                            }
                            else if (p.Artist == "Various Artists")
                            {
                                plist.Add(prefixedArtist + p.Name, p);
                            }
                            else
                            {
                                plist.Add(prefixedArtist + year.ToString() + p.Name, p);
                            }
                        }
                        else if (by == SortByColumn.Name)
                        {
                            // A leading "THE " is ignored here too, and the artist is appended so
                            // that playlists with the same name still get distinct keys.
                            string prefixedName = p.Name.ToUpper();
                            if(prefixedName.StartsWith("THE "))
                            {
                                prefixedName = prefixedName.Substring(4);
                            }
                            plist.Add(prefixedName + p.Artist, p);
                        }
                        else if (by == SortByColumn.Plays)
                        {
                            // 120 plays gives 9879, formatted "9879.0000", so the most played come
                            // first.
                            plist.Add((9999 - p.AlbumPlayCount).ToString("0000.0000") + p.Artist + p.Name, p);
                        }
                        else if (by == SortByColumn.Tracks)
                        {
                            // 12 tracks gives "9987" and 3 tracks gives "9996", so larger
                            // playlists come first.
                            plist.Add((9999-p.TrackCount).ToString("0000") + p.Artist + p.Name, p);
                        }
                        else if (by == SortByColumn.Year)
                        {
                            // 1999 gives "8000" and 2005 gives "7994", so the newest come first. A
                            // year of 0 gives 9999 and sorts last.
                            int year = 9999-p.Year;
                            plist.Add(year.ToString("0000") + " " + p.Artist + p.Name, p);
                        }
                        ctr++;
                    }
                }
                catch {}
            }        
        
            Playlist[] sorted = new Playlist[ctr];
            plist.Values.CopyTo(sorted,0);
            return sorted;
        }

        /// <summary>
        /// Joins the user's My Music folder with a fixed relative path using literal backslashes.
        /// It does not check that the file exists.
        /// </summary>
        public static string getDefaultLibraryLocation()
        {
            string p = Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
            return p + "\\iTunes\\iTunes Music Library.xml";
        }
        #endregion
        #region parseLibrary
        /// <summary>
        /// Builds all tables from the XML file. With an empty or null playlistName every accepted
        /// track is grouped during the track pass. Otherwise tracks are only stored, and
        /// searchforPlaylist groups those of the playlist whose name matches exactly. Throws if the
        /// root dict has no Music Folder entry, and errors from opening or loading the XML
        /// propagate to the caller.
        /// </summary>
        public void ParseLibrary(string playlistName, int minStarsForBestOfArtist)
		{
            Program.DoDebug("ParseLibrary");
            _tracks = new Hashtable();
            _artists = new Hashtable();
            _albums = new Hashtable();
            _potentialCompilations = new Hashtable();
            _genres = new Hashtable();
            SearchNames = new SortedList();
            index = 0;

            MinStarsForBestOfArtist = minStarsForBestOfArtist;

		    total=0;
		    rated=0;			 
				

		
            // Failures while writing debug output are swallowed so that logging cannot stop the
            // parse.
            try
            {
                Program.DoDebug("Culture: " + CultureInfo.CurrentCulture.EnglishName);
                Program.DoDebug("UICulture: " + CultureInfo.CurrentUICulture.EnglishName);
                Program.DoDebug("DateTimeFormatInfo: " + DateTimeFormatInfo.CurrentInfo.UniversalSortableDateTimePattern);
                Program.DoDebug("DateSeparator: " + DateTimeFormatInfo.CurrentInfo.DateSeparator);
                Program.DoDebug("TimeSeparator: " + DateTimeFormatInfo.CurrentInfo.TimeSeparator);

                Program.DoDebug("Opening " + FileLocation);

            }
            catch
            {
            }
            XmlTextReader reader = new XmlTextReader(FileLocation);
            // With no resolver, the reader does not fetch the external DTD the plist declares, or
            // any other external resource.
            reader.XmlResolver=null;
            XPathDocument doc = new XPathDocument( reader );
            // The XPathDocument already holds the whole file in memory, so the reader can be
            // closed before navigation starts.
            reader.Close();
	        XPathNavigator nav = doc.CreateNavigator();
			
		    /////// Find Music Folder Property at the root of the document
		    XPathNodeIterator li=nav.Select("/plist/dict");			
            li.MoveNext();
            // The root dict's children alternate between key elements and value elements. Once the
            // key text "Music Folder" is found, MoveNext steps onto the value that follows it.
            li=li.Current.SelectChildren(XPathNodeType.All);
            Program.DoDebug("Parsing " + FileLocation);
	        while(li.MoveNext())
		    {
			    if(li.Current.Value.Equals("Music Folder"))
			    {
				    if(li.MoveNext())
				    {
					    _originalMusicFolder=li.Current.Value;
						_musicFolder = _originalMusicFolder.Replace("file://localhost//","//");
                        _musicFolder = _musicFolder.Replace("file://localhost/", string.Empty);
				        // UrlDecode turns '+' into a space, so each '+' is swapped for a marker
				        // before decoding and restored afterwards. A folder named "Rock+Roll"
				        // therefore keeps its plus sign.
				        _musicFolder = HttpUtility.UrlDecode(_musicFolder.Replace("+", "<PLUS>")).Replace("<PLUS>", "+");
                        _musicFolder = _musicFolder.Replace('/', Path.DirectorySeparatorChar);					
					    break;
				    }
			    }
		    }
	        if (_musicFolder == null)
	        {
		        throw new Exception("Unable to parse Music Library element from iTunes Music Library");
	        }				
						
	
	        /////// Iterate the list of songs
	        li = nav.Select("/plist/dict/dict/dict");
	        // Each /plist/dict/dict/dict node is one track's dict inside the library's Tracks
	        // dict.
	        while(li.MoveNext())
	        {
                parseTrack(playlistName, li.Current.SelectChildren(XPathNodeType.All));                   			
		        total++;
	        }

	        /////// Search for playlists
	        /////// if no playlist name was given, then we have processed all albums and artists already
            if (playlistName != null && playlistName != "")
            {
                // Each node here is one playlist dict from the Playlists array. It is only read
                // when a playlist name was given.
                li = nav.Select("/plist/dict/array/dict");
                while (li.MoveNext())
                {
                    searchforPlaylist(playlistName, li.Current.SelectChildren(XPathNodeType.All));
                }
            }	    
	        

            // Runs after both passes, because the compilation candidates are only complete once
            // every track has been registered.
            evaluatePossibleCompilations();
            Program.DoDebug("End ParseLibrary");
        }

		/// <summary>
		/// Walks one track dict's children as key/value pairs. Each child's text is compared with
		/// the known key names, and a match reads the following sibling as its value. Unmatched
		/// keys are passed over. A failed int.Parse aborts the whole track: it is logged, and
		/// neither stored nor grouped.
		/// </summary>
		private void parseTrack(string playlistName, XPathNodeIterator nodeIterator)
		{
				try
				{
                    // A fixed culture makes date parsing independent of the machine's regional
                    // settings.
                    CultureInfo culture = new CultureInfo("en-GB");
					int TrackId=0;	
					string Name=null;
					string Artist="";
					string Location=null;
					bool Exists=false;
					int Rating=0;
					string Genre="";
					string Album="";
					int Length=0;
                    DateTime dateAdded = DateTime.MinValue;
					int TrackNumber = 0;
					int TracksInAlbum = 0;
					int DiskNumber = 0;
					int Year = 0;
                    bool compilation = false;
                    bool disabled = false;
                    int playCount = 0;

					while(nodeIterator.MoveNext())
					{
						string val=nodeIterator.Current.Value;
                        if (val.Equals("Track ID"))
						{
							if(nodeIterator.MoveNext())
							{
								TrackId=int.Parse(nodeIterator.Current.Value);
							}
						}
						else if(val.Equals("Name"))
						{
							if(nodeIterator.MoveNext())
							{
                                Name = nodeIterator.Current.Value; 
							}
						}
                        else if (val.Equals("Album Artist"))
                        {
                            if (nodeIterator.MoveNext())
                            {
                                // An empty Album Artist never replaces Artist. Otherwise,
                                // whichever of the two keys appears later in the dict wins.
                                if (nodeIterator.Current.Value != "")
                                {
                                    Artist = nodeIterator.Current.Value;
                                }
                            }
                        }
						else if(val.Equals("Artist"))
						{
							if(nodeIterator.MoveNext())
							{
								Artist=nodeIterator.Current.Value;
							}
						}
						else if(val.Equals("Location"))
						{
							if(nodeIterator.MoveNext())
							{
								string location=nodeIterator.Current.Value;								
								// Exists is true when the raw location URL contains the raw music
								// folder URL, meaning the file lies inside the library folder. The
								// test runs before decoding, so both strings are still in the same
								// encoding.
								Exists=location.IndexOf(_originalMusicFolder)!=-1;																
								location=location.Replace("file://localhost//","//");
                                location=location.Replace("file://localhost/", string.Empty);
								location=location.Replace("+","<PLUS>");
								location=HttpUtility.UrlDecode(location);
								// Removes a trailing '/' such as the one on folder URLs, so the
								// path does not end in a separator.
								if(location.Length>0 && location[location.Length-1]=='/')
								{
									location=location.Substring(0,location.Length-1);
								}
                                location = location.Replace('/', Path.DirectorySeparatorChar);
								location=location.Replace("<PLUS>","+");
                                Location = location;
							}
						}
                        else if (val.Equals("Rating"))
						{
							if(nodeIterator.MoveNext())
							{
								Rating=int.Parse(nodeIterator.Current.Value);
								if(Rating > 0)
								{
									rated++;
								}
							}
						}
						else if(val.Equals("Total Time"))
						{
							if(nodeIterator.MoveNext())
							{
								// Total Time is in milliseconds, so integer division gives whole
								// seconds: 431066 becomes 431.
								Length=int.Parse(nodeIterator.Current.Value) / 1000;		
							}
						}
						else if(val.Equals("Genre"))
						{
							if(nodeIterator.MoveNext())
							{
								Genre = nodeIterator.Current.Value;
								if(!SearchNames.Contains(Genre.ToUpper()))
								{
									SearchNames.Add(Genre.ToUpper(),Genre);
								}
							}
						}	
						else if(val.Equals("Album"))
						{
							if(nodeIterator.MoveNext())
							{
								Album=nodeIterator.Current.Value;
							}
						}
						else if(val.Equals("Track Number"))
						{
							if(nodeIterator.MoveNext())
							{
								TrackNumber = int.Parse(nodeIterator.Current.Value);
							}						
						}
						else if(val.Equals("Track Count"))
						{
							if(nodeIterator.MoveNext())
							{
								TracksInAlbum = int.Parse(nodeIterator.Current.Value);
							}						
						}
						else if(val.Equals("Disc Number"))
						{
							if(nodeIterator.MoveNext())
							{
								DiskNumber = int.Parse(nodeIterator.Current.Value);
							}						
						}
                        else if (val.Equals("Year"))
                        {
                            if (nodeIterator.MoveNext())
                            {
                                Year = int.Parse(nodeIterator.Current.Value);
                            }
                        }
                        else if (val.Equals("Date Added")) 
                        {
                            if (nodeIterator.MoveNext())
                            {
                                try
                                {
                                    // If the date fails to parse, the error is only logged.
                                    // dateAdded stays MinValue and the track is still kept.
                                    dateAdded = DateTime.Parse(nodeIterator.Current.Value, culture.DateTimeFormat);
                                }
                                catch (Exception e)
                                {
                                    Program.DoDebug("ERROR on decoding date added: " + e.Message);
                                }
                            }
                        }
                        else if (val.Equals("Compilation"))
                        {
                            if (nodeIterator.MoveNext())
                            {
                                try
                                {
                                    // The plist stores booleans as empty <true/> or <false/>
                                    // elements, so the element's name carries the value rather
                                    // than its text. Boolean.Parse("true") gives true.
                                    compilation = Boolean.Parse(nodeIterator.Current.Name);
                                }
                                catch
                                {
                                    compilation = false;
                                }
                            }
                        }
                        else if (val.Equals("Disabled"))
                        {
                            if (nodeIterator.MoveNext())
                            {
                                try
                                {
                                    disabled = Boolean.Parse(nodeIterator.Current.Name);
                                }
                                catch
                                {
                                    disabled = false;
                                }
                            }
                        }
                        else if(val.Equals("Play Count"))
                        {
                            if (nodeIterator.MoveNext())
                            {
                                playCount = int.Parse(nodeIterator.Current.Value);                            
                            }
                        }
                    }				

                    index++;

                    // Disabled tracks and tracks with no Name or Location are dropped, but they
                    // have already been counted in total, index and rated.
                    if (Name != null && Artist != null && Location != null && disabled == false)
                    {
                        Track t = new Track(index, TrackId, Name, Artist, Location, Exists, Rating, Genre, Album, Length, dateAdded, TrackNumber, TracksInAlbum, DiskNumber, Year, compilation, playCount);
                        if (playlistName == null || playlistName == "")
                        {
                            RegisterTrackInAlbums(t);                            
                            // Hashtable.Add throws on a repeated Track ID. The outer catch logs
                            // the error, and by then RegisterTrackInAlbums has already run for
                            // this track.
                            _tracks.Add(TrackId.ToString(), t);
                        }
                        else
                        {
                            _tracks.Add(TrackId.ToString(), t);
                        } 
                    }
				}
				catch(Exception e)
				{
                    try
                    {
                        Program.DoDebug("ERROR on track: " + e.Message);
                        Program.DoDebug(". TRACE:" + e.StackTrace); 
                    }
                    catch
                    {
                    }
				}
		}

		/// <summary>
		/// Adds a track to its album and, unless it is flagged as a compilation, to the candidate
		/// table keyed by its upper-cased album name. It joins the artist and genre tables only
		/// when its rating reaches MinStarsForBestOfArtist * 20. An existing Playlist gets the
		/// track through AddTrack, and a new key gets a new Playlist built with a one-track array.
		/// </summary>
		public void RegisterTrackInAlbums(Track t)
		{				
			// A track with an empty Album skips album and compilation grouping, but it can still
			// enter the artist and genre tables below.
			if(t.Name!=null && t.Album!="")
			{
                string key = t.AlbumKey;
                if (_albums.Contains(key))
                {
					((Playlist) _albums[key]).AddTrack(t);
				}
				else
				{
					// If this is a new album, then add it

					_albums.Add(key,
                        new Playlist(key, t.Album, Playlist.PlaylistClass.Album, new Track[1] { t }));
                }

                /////// For the PotentialCompilations (these are Albums which could be Compilations. 
                /////// This means they are Albums not marked as Compilations, but with the same Album
                /////// name accross several tracks

                if (!t.Compilation) // don't bother if this track is already marked as a compilation 
                {
                    // Because this key ignores the artist, tracks with the same album title from
                    // many artists collect into one candidate here.
                    if (_potentialCompilations.Contains(t.Album.ToUpper()))
                    {
                        ((Playlist)_potentialCompilations[t.Album.ToUpper()]).AddTrack(t);
                    }
                    else
                    {
                        // If this is a new album, then add it

                        _potentialCompilations.Add(t.Album.ToUpper(),
                            new Playlist(t.Album.ToUpper(), t.Album, Playlist.PlaylistClass.Album, new Track[1] { t }));
                    }
                }
			}

            // With MinStarsForBestOfArtist at 3, only tracks rated 60 or more are added to the
            // artist and genre tables.
            if (t.Artist != "" && t.Rating >= MinStarsForBestOfArtist * 20)
			{
                string key = t.Artist.ToUpper();
                // Merges "The X" with "X" into whichever spelling arrived first. If "THE BEATLES"
                // exists, "Beatles" joins it. If "BEATLES" exists, "The Beatles" joins it. With
                // neither present, the key is used as it stands.
                if (_artists.Contains("THE " + key))
                {
                    key = "THE " + key;
                }
                else if (key.StartsWith("THE ") && _artists.Contains(key.Substring(4)))
                {
                    key = key.Substring(4);
                }
                if (_artists.Contains(key))
                {
					((Playlist) _artists[key]).AddTrack(t);
				}
				else
				{
					// Artist playlists are created with an empty name and the upper-cased artist
					// as the key.
					_artists.Add(key,
                        new Playlist(key, "", Playlist.PlaylistClass.Artist, new Track[1] { t } ));
				}
			}

			// Genres use the same rating threshold as artists, so unrated tracks never reach the
			// genre table.
			if(t.Genre!="" && t.Rating>=MinStarsForBestOfArtist*20)			
			{
                string key = t.Genre.ToUpper();
                if (_genres.Contains(key))
                {				
					((Playlist) _genres[key]).AddTrack(t);
				}
				else
				{
					// If this is a new Genre, then add it

					_genres.Add(key,
						new Playlist(key,t.Genre,Playlist.PlaylistClass.Genre,new Track[1]{t}));
				}
			}
		}

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a candidate is removed when its Artist is a real
        /// name other than Various Artists, or when it has fewer than 5 tracks. An 8-track
        /// candidate with Artist "Various Artists" or "" is kept, an 8-track one by a single named
        /// artist is removed, and a 3-track one is always removed.
        /// </summary>
        private void evaluatePossibleCompilations()
        {
            Program.DoDebug("evaluatePossibleCompilations");
            // PotentialCompilations returns a copied array, so removing from _potentialCompilations
            // while looping does not disturb the enumeration.
            foreach (Playlist p in PotentialCompilations)
            {
                if (p.Artist.ToUpper() != "VARIOUS ARTISTS" && p.Artist != "" || p.TrackCount < 5)
                {
                    // Removal works only if p.Name upper-cased equals the key the candidate was
                    // stored under, the upper-cased album name.
                    _potentialCompilations.Remove(p.Name.ToUpper());
                }
            }
            Program.DoDebug("end evaluatePossibleCompilations");
        }
		/// <summary>
		/// Reads one playlist dict for its Name, its Playlist ID and the Track IDs of its items.
		/// Tracks are grouped only when the name matches playlistName exactly, including case, and
		/// the playlist has an ID and at least one item.
		/// </summary>
		private void searchforPlaylist(string playlistName, XPathNodeIterator nodeIterator)
		{
			string id=null;
			string name=null;
			ArrayList idList = new ArrayList();

			while(nodeIterator.MoveNext())
			{
				// Unlike parseTrack, this loop tests element names ("key", "array") and reads the
				// text only of key elements.
				string cur=nodeIterator.Current.Name;
				if(cur.Equals("key"))
				{
					string key=nodeIterator.Current.Value;					
					if(key.Equals("Name"))
					{
						if(nodeIterator.MoveNext())
						{
							name=nodeIterator.Current.Value;
						}
					}
					else if(key.Equals("Playlist ID"))
					{
						if(nodeIterator.MoveNext())
						{
							id=nodeIterator.Current.Value;
						}
					}
				}
				// This will be true with a playlist item.  Parse out all playlist track items
				// for later use.
				else if(cur.Equals("array"))
				{
					// Each item is a dict holding a Track ID integer. Its text, e.g. "118", has
					// the same form as the _tracks keys.
					XPathNodeIterator li = nodeIterator.Current.Select("dict/integer");
					while(li.MoveNext())
					{
                        idList.Add(li.Current.Value);
					}
				}
			}
            
			if(id!=null && name!=null && idList.Count>0 && name==playlistName)
			{
				Track[] list = getTracks(idList);
				foreach(Track t in list)
				{
					if(t!=null)
					{
						// IDs with no stored track come back as null and are skipped. That covers
						// disabled tracks and tracks that failed to parse.
						RegisterTrackInAlbums(t);
					}
				}				
			}
		}
		/// <summary>
		/// Returns an array with the same length and order as trackIds. An ID missing from _tracks
		/// leaves null in its slot, because the Hashtable indexer returns null for an unknown key.
		/// </summary>
		private Track[] getTracks(IList trackIds)
		{
			Track[] list = new Track[trackIds.Count];

			int i=0;
			foreach(string id in trackIds)
			{
				list[i++]=(Track) _tracks[id];
			}

			return list;
		}		
        /// <summary>
        /// Text-based alternative to ParseLibrary that needs no XML parser. It expects each key and
        /// its value on the same line, groups every accepted track (there is no playlist filter),
        /// and stops at the Playlists key. It never reads Music Folder and marks every location as
        /// existing. An exception on any line is swallowed, and only that line is skipped.
        /// </summary>
        public void ParseLibraryLines(int minStarsForBestOfArtist)
        {
            StreamReader reader = new StreamReader(FileLocation);
            string line;

            _tracks = new Hashtable();
            _artists = new Hashtable();
            _albums = new Hashtable();
            _potentialCompilations = new Hashtable();
            _genres = new Hashtable();
            SearchNames = new SortedList();
            index = 0;

            MinStarsForBestOfArtist = minStarsForBestOfArtist;
            total = 0;
            rated = 0;


            Program.DoDebug("Opening " + FileLocation);

            /*
              <key>Track ID</key><integer>118</integer>
                <key>Name</key><string>Hey Jude</string>
                <key>Artist</key><string><![CDATA[The Beatles]]></string>
                <key>Album</key><string><![CDATA[Past Masters]]></string>
                <key>Genre</key><string><![CDATA[Rock & Roll]]></string>
                <key>Total Time</key><integer>431066</integer>
                <key>Year</key><integer>2000</integer>
                <key>Date Added</key><date>2002-01-14T01:47:49Z</date>
                <key>Play Count</key><integer>4</integer>
		
             * */
            int trackId = 0;
            string name = null;
            string artist = "";
            string album = "";
            string genre="";
            int length=0;
            int track=0;
            int tracksInAlbum=0;
            int diskNumber=0;
            DateTime dateAdded = DateTime.MinValue;
            int rating = 0;
            string location = null;
            bool exists = false;
            int year=0;
            bool compilation = false;
            bool disabled = false;
            bool insideTrack = false;
            int playCount=0;
            bool insidePlaylists = false;

            // The loop stops on the read that follows the line where the Playlists key set
            // insidePlaylists, so playlist entries are never scanned.
            while ((line = reader.ReadLine()) != null && !insidePlaylists)
            {
                try
                {
                    // A closing dict while inside a track finishes that track. It is checked
                    // before key parsing so a track is built from the fields gathered so far. The
                    // reset below prepares the fields for the next track. The Tracks dict's own
                    // closing tag is ignored because insideTrack is already false by then.
                    if (insideTrack && line.IndexOf("</dict>")>-1)
                    {
                        
                        insideTrack = false;
                        total++;
                        index++;
                        if (name != null && artist != null && location != null && disabled == false)
                        {
                            Track t = new Track(index, trackId, name, artist, location, exists, rating, genre, album, length, dateAdded, track, tracksInAlbum, diskNumber, year, compilation, playCount);
                            
                            RegisterTrackInAlbums(t);
                            _tracks.Add(trackId.ToString(), t);
                        }
                        trackId = 0;
                        name = null;
                        artist = "";
                        location = null;
                        exists = false;
                        rating = 0;
                        genre = "";
                        album = "";
                        length = 0;
                        dateAdded = DateTime.MinValue;
                        track = 0;
                        tracksInAlbum = 0;
                        diskNumber = 0;
                        year = 0;
                        compilation = false;
                        disabled = false;
                        playCount = 0;
                    }
                    int iKeyFrom = line.IndexOf("<key>");
                    int iKeyTo = line.IndexOf("</key>");
                    string key;
                    string value;
                    string type;
                    if (iKeyFrom > -1 && iKeyTo > iKeyFrom)
                    {
                        // For "<key>Track ID</key><integer>118</integer>", iKeyFrom is 0 and
                        // iKeyTo is 13, so the substring starts at 5 with length 8 and gives
                        // "Track ID".
                        key = line.Substring(iKeyFrom + 5, iKeyTo - iKeyFrom - 5);
                        if (key.ToUpper() == "PLAYLISTS")
                        {
                            insidePlaylists = true;
                        }

                        // The Track ID key opens a new track, and this same line is then read as
                        // its first field.
                        if (key.ToUpper() == "TRACK ID")
                        {
                            insideTrack = true;
                        }
                        if (insideTrack)
                        {
                            // Determine value type
                            int iAngleBrac = line.IndexOf("<", iKeyTo + 6);
                            int iAngleBrac2 = line.IndexOf(">", iAngleBrac);
                            // The type is the element name just after "</key>": "<integer>" gives
                            // "integer" and "<true/>" gives "true/".
                            if (iAngleBrac > -1 && iAngleBrac2 > iAngleBrac)
                            {
                                type = line.Substring(iAngleBrac + 1, iAngleBrac2 - iAngleBrac - 1);
                            }
                            else
                            {
                                type = "";
                            }
                            // Boolean values are self-closing elements, so the trailing '/' is
                            // removed and the element name itself becomes the text that
                            // Convert.ToBoolean parses for the Compilation and Disabled keys.
                            if (type.ToLower() == "true/")
                            {
                                type = "true";
                            }
                            else if (type.ToLower() == "false/")
                            {
                                type = "false";
                            }


                            int iValueFrom = line.IndexOf(">", iKeyTo + 6);
                            // The value is the text between the next '>' and the following '<', so
                            // "<integer>118</integer>" gives "118"; in a CDATA section it is the text
                            // up to "]]>", so "<string><![CDATA[Rock & Roll]]></string>" gives
                            // "Rock & Roll".
                            bool cdata = iValueFrom > -1 && string.CompareOrdinal(line, iValueFrom + 1, "<![CDATA[", 0, 9) == 0;
                            if (cdata)
                            {
                                // iValueFrom points at the '>' ending the element tag. Adding 9
                                // moves it to the last '[' of "<![CDATA[", so iValueFrom + 1 is
                                // the first data character.
                                iValueFrom += 9;
                            }
                            int iValueTo = line.IndexOf(cdata ? "]]>" : "<", iValueFrom);
                            // An empty or self-closing element such as "<true/>" has no following
                            // '<' on the line, so the value becomes "".
                            if (iValueFrom > -1 && iValueTo > iValueFrom)
                            {
                                value = line.Substring(iValueFrom + 1, iValueTo - iValueFrom - 1);
                            }
                            else
                            {
                                value = "";
                            }

                            if (key.ToUpper() == "TRACK ID")
                            {
                                // Convert.ToInt32 throws on an empty or non-numeric value. The
                                // per-line catch then skips the line, and the field keeps its
                                // previous value.
                                trackId = Convert.ToInt32(value);
                            }

                            else if (key.ToUpper() == "NAME")
                            {
                                // xmlDecode turns only the reference "&#38;" back into '&'. Any
                                // other escaped text is kept as written.
                                name = xmlDecode(value);
                            }

                            else if (key.ToUpper() == "ARTIST")
                            {
                                artist = xmlDecode(value);
                            }

                            else if (key.ToUpper() == "ALBUM")
                            {
                                album = xmlDecode(value);
                            }

                            else if (key.ToUpper() == "GENRE")
                            {
                                genre = xmlDecode(value);
                                if (SearchNames.Contains(genre.ToUpper()))
                                {
                                    // This genre is already listed, so continue skips the Add,
                                    // which would throw on a duplicate key.
                                    continue;
                                }
                                SearchNames.Add(genre.ToUpper(), genre);
                            }

                            else if (key.ToUpper() == "TOTAL TIME")
                            {
                                // Milliseconds to whole seconds, as in parseTrack: 431066 becomes
                                // 431.
                                length = Convert.ToInt32(value) / 1000;
                            }

                            else if (key.ToUpper() == "DISC NUMBER")
                            {
                                diskNumber = Convert.ToInt32(value);
                            }

                            else if (key.ToUpper() == "TRACK NUMBER")
                            {
                                track =  Convert.ToInt32(value);
                            }

                            else if (key.ToUpper() == "TRACK COUNT")
                            {
                                tracksInAlbum = Convert.ToInt32(value);
                            }

                            else if (key.ToUpper() == "YEAR")
                            {
                                year = Convert.ToInt32(value);
                            }

                            else if (key.ToUpper() == "DATE ADDED")
                            {
                                // Convert.ToDateTime uses the current culture, unlike the fixed
                                // en-GB culture in parseTrack. If parsing fails, the line is
                                // skipped and the date stays MinValue.
                                dateAdded = Convert.ToDateTime(value);
                            }

                            else if (key.ToUpper() == "PLAY COUNT")
                            {
                                playCount = Convert.ToInt32(value);
                            }
                            else if (key.ToUpper() == "COMPILATION")
                            {
                                try
                                {
                                    // For any non-boolean element, type holds a name such as
                                    // "integer", so ToBoolean throws and the flag falls back to
                                    // false.
                                    compilation = Convert.ToBoolean(type);
                                }
                                catch
                                {
                                    compilation = false;
                                }
                            }

                            else if (key.ToUpper() == "DISABLED")
                            {
                                try
                                {
                                    disabled = Convert.ToBoolean(type);
                                }
                                catch
                                {
                                    disabled = false;
                                }
                            }

                            else if (key.ToUpper() == "RATING")
                            {
                                rating = Convert.ToInt32(value);
                                if (rating > 0)
                                {
                                    rated++;
                                }
                            }
                            else if (key.ToUpper() == "LOCATION")
                            {
                                location = value;
                                // exists is set to true for every location here, with no check
                                // against the music folder.
                                exists = true;
                                location = location.Replace("file://localhost//", "//");
                                location = location.Replace("file://localhost/", string.Empty);
                                location = location.Replace("+", "<PLUS>");
                                location = HttpUtility.UrlDecode(location);
                                if (location.Length > 0 && location[location.Length - 1] == '/')
                                {
                                    location = location.Substring(0, location.Length - 1);
                                }
                                location = location.Replace('/', Path.DirectorySeparatorChar);
                                location = location.Replace("<PLUS>", "+");
                                // The same decoding as parseTrack, with '+' protected from
                                // UrlDecode, followed by xmlDecode because this text has not been
                                // through an XML parser.
                                location = xmlDecode(location);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            
            reader.Close();
            reader.Dispose();
            // Prunes the candidates in the same way as at the end of ParseLibrary, once all track
            // lines have been read.
            evaluatePossibleCompilations();
        
        }
        /// <summary>
        /// Handles one numeric character reference only: "Rock &amp;#38; Roll" becomes "Rock &amp;
        /// Roll".
        /// </summary>
        private string xmlDecode(string orig)
        {
            return orig.Replace("&#38;", "&");
        }
        #endregion
        
    }
}
