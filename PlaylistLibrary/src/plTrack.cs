/*
 * Holds one track's artist, album, title, star rating, seconds, an untyped tag, several flags and
 * a drawing rectangle.
 */
using System.Drawing;

namespace PlaylistLibrary
{
	public class plTrack
	{
		public string		_track;
		public string		_album;
		public bool			_compilation;
		public string		_artist;
		public double		_stars;
		public int			_secs;
		public object		_tag;
		public bool			_partOfAlbum;
		public Rectangle	_rectangle;
		public bool			_played;
		public bool			_autoQueued;

		/// <summary>
		/// The constructor leaves _rectangle empty and sets neither _played nor _autoQueued, so
		/// both start false.
		/// </summary>
		public plTrack(string artist, string album, bool compilation, string track, double stars, int secs, object tag, bool partOfAlbum)
		{
			_artist			= artist;
			_album			= album;
			_compilation	= compilation;
			_track			= track;
			_stars			= stars;
			_secs			= secs;
			_tag			= tag;
			_partOfAlbum	= partOfAlbum;
		}
	}
}
