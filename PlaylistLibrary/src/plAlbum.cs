/*
 * Holds an album name, its compilation flag, an untyped track list that starts empty, and a
 * drawing rectangle.
 */
using System.Collections;
using System.Drawing;

namespace PlaylistLibrary
{
	public class plAlbum
	{
		public string		_album;
		public bool			_compilation;
		public ArrayList	_tracks;
		public Rectangle	_rectangle;

		public plAlbum(string album, bool compilation)
		{
			_album			= album;
			_compilation	= compilation;
			_tracks			= new ArrayList();
		}
	}
}
