/*
 * Finds one iTunes library track by artist, name and album, and returns null when nothing matches,
 * when several hits have no exact match, or when anything throws.
 */
using System;
using iTunesLib;

namespace PlaylistLibrary
{
	public class iTunesUtil
	{
		public static IITTrack GetItunesTrackFromText(string artist, string name, string album)
		{
			iTunesAppClass		iTunesApp;
			IITTrackCollection	iTunesTracks;
			IITTrack			iTunesTrack;

			try
			{
				iTunesApp		= new iTunesAppClass();
				// Searches every field for the three values joined by spaces.
				iTunesTracks	= iTunesApp.LibraryPlaylist.Search(artist + " " + name + " " + album, ITPlaylistSearchField.ITPlaylistSearchFieldAll);
				
				if(iTunesTracks != null && iTunesTracks.Count == 1)
				{
					// COM collection indexing starts at 1.
					iTunesTrack		= iTunesTracks[1];
				}
				else if(iTunesTracks != null && iTunesTracks.Count > 1)
				{
					iTunesTrack		= null;
					foreach(IITTrack iTunesTrack2 in iTunesTracks)
					{
						// Takes the first hit whose artist, name and album all match, ignoring
						// case.
						if(iTunesTrack2.Artist.ToUpper() == artist.ToUpper() && iTunesTrack2.Name.ToUpper() == name.ToUpper() && iTunesTrack2.Album.ToUpper() == album.ToUpper())
						{
							iTunesTrack		= iTunesTrack2;
							break;
						}
					}
				}
				else
				{
					iTunesTrack		= null;
				}
			}
			catch(System.Exception)
			{
				iTunesTrack		= null;
			}
			
			return iTunesTrack;
		}
	}
}
