/*
 * Handles the main form's menu, tooltip and rating-star events and builds the full-screen
 * now-playing view as HTML and image files written into htmlFolder and shown in the fullNP
 * browser. EnterFS sets FullScreenNP and calls makeFullScreenNP, which composes np.htm, np.css,
 * frames.htm, lists.htm and cover images from the current iTunes track, nowPlayingAlbum, lastLinks
 * and lastReview, then navigates fullNP to frames.htm. ClickLink, SetNPRating and PopAlbumFromHtml
 * are public so script in the hosted page can call them through window.external. PopAlbumFromHtml
 * relies on morePlaylists, which GetMoreFromArtistAsHtml refills on every page build. DoPlot and
 * GetAlbums decide which albums are listed, from filterText and the sort radio buttons.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using CustomControlLibrary;
using iTunesLibraryParser;
using iTunesLib;

namespace iTunesAlbumBrowser
{
	public partial class MainForm: System.Windows.Forms.Form
	{
		/// <summary>
		/// Rebuilds the iTunes user playlist named tapName from the tagged albums. Any playlist of
		/// that name is deleted and a fresh one is created. Then each track of each AlbumControl
		/// whose (artist, album) pair is a row of the favourites table is added. trackAdded is
		/// keyed on the track location, so a file shared by two tagged albums is added once. Tracks
		/// with an empty location are skipped, and an exception on one track is swallowed so the
		/// rest are still added. tc counts only added tracks, for the closing message.
		/// </summary>
		private void buildTAP_Click(object sender, System.EventArgs e)
		{
			try {
				const string tapName = "iTAB Tagged Albums";
				Hashtable trackAdded = new Hashtable();
			ShowMsg("Building playlist \"" + tapName + "\" ...");
			// DoEvents lets the status message paint before the long run of COM calls holds the UI
			// thread.
			Application.DoEvents();
			int tc = 0;
			Cursor.Current = Cursors.WaitCursor;
			IITUserPlaylist tap = (IITUserPlaylist)myiTunes.LibrarySource.Playlists.get_ItemByName(tapName);
			if (tap != null) {
				tap.Delete();
			}
			tap = (IITUserPlaylist)myiTunes.CreatePlaylist(tapName);
			SaveFavourites();
			AlbumControl ac;
			foreach (DictionaryEntry entry in allAlbumControls) {
				if (entry.Value is AlbumControl) {
					ac = (AlbumControl)entry.Value;
					// Rows.Contains with an object array matches the table's primary key, which
					// must be (artist, album) in that order.
					if (_favourites._Favourites.Rows.Contains(new object[]{ac.PlayList.Artist, ac.PlayList.Name})) {
						foreach (Track t in ac.PlayList.Tracks()) {
							try {
							if (t.Location != "" && ! trackAdded.ContainsKey(t.Location)) {
								// Locations containing "C:" are added by path. Others use the
								// attached iTunes track object when there is one, and fall back to
								// the path when there is not.
								if (t.Location.Contains("C:")) {
									tap.AddFile(t.Location);
								} else if (t.ItunesTrack != null) {
									// AddTrack takes its argument by reference as an object, so
									// the track is first copied into a local of type object.
									object ot = t.ItunesTrack;
									tap.AddTrack(ref ot);
								} else {
									tap.AddFile(t.Location);
								}
								trackAdded.Add(t.Location, null);
								tc++;
							}
							} catch {}
						}
					}
				}
			}
			ShowMsg("Built playlist \"" + tapName + "\" (" + tc.ToString() + " tracks).");
			} finally {
				// Runs even when an iTunes call throws, so the wait cursor set above is always
				// reset.
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Each hover resets the tooltip, so it shows the label's current text even if that text
		/// changed since the last hover.
		/// </summary>
		private void txt_artist_MouseEnter(object sender, System.EventArgs e)
		{
			toolTip1.SetToolTip(txt_artist, "Artist: " + txt_artist.Text);
		}

		private void txt_album_MouseEnter(object sender, System.EventArgs e)
		{
			toolTip1.SetToolTip(txt_album, "Album: " + txt_album.Text);
		}

		private void txt_song_MouseEnter(object sender, System.EventArgs e)
		{
			toolTip1.SetToolTip(txt_song, "Track: " + txt_song.Text);
		}

		private void enterLicenceKeyToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// On OK the program is marked as licensed and not beta. PlotAlbums then redraws the
			// album view under the new state.
			LicenseKey dlg = new LicenseKey();
			DialogResult res = dlg.ShowDialog();
			if (res == DialogResult.OK) {
				Program.Licenced = true;
				Program.Beta = false;
				PlotAlbums();
			}
		}

		private void moveFolder(string oldDir, string newDir)
		{
			// Any exception from MoveTo, such as a missing source or an existing target, is
			// ignored, so the caller gets no signal of failure.
			try {
				DirectoryInfo di = new DirectoryInfo(oldDir);
				di.MoveTo(newDir);
			}catch{}
		}

		
		/// <summary>
		/// Removes the cover of the album the menu acts on and creates an empty file under the
		/// cover name with ".jpg" replaced by ".xxx". clearRefreshToolStripMenuItem_Click deletes
		/// both instead. Errors are logged, and the control is refreshed either way.
		/// </summary>
		private void clearToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Does nothing unless srcControl is an AlbumControl.
			if (srcControl is AlbumControl) {
				AlbumControl ac = (AlbumControl)srcControl;
				Playlist p = ac.PlayList;
				string fileName = ArtworkManager.CoverFileName(p.Artist, p.Name);
				try {
					File.Delete(fileName);
					File.Create(fileName.Replace(".jpg", ".xxx")).Close();
				} catch (Exception ee) {
					Program.DoDebug(ee.Message);
				}
				ac.Refresh();
			}
		}

		private void onlineDocumentationToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			string url = "http://docs.example/iTAB.htm";
			Process.Start(url);			
		}

		/// <summary>
		/// Sets Enabled to false on every track of the album that has an attached iTunes track;
		/// tracks without one are skipped. It then removes the AlbumControl from its parent and
		/// from bufferedAlbumControls, disposes it, and redraws the current page with
		/// ShowPage(currentAlbum).
		/// </summary>
		private void hideAlbumuncheckTracksInITunesToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (srcControl is AlbumControl) {
				AlbumControl ac = (AlbumControl)srcControl;
				Playlist p = ac.PlayList;
				Cursor.Current = Cursors.WaitCursor;

				IITTrack t;
				foreach (Track track in p.Tracks()) {
					t = track.ItunesTrack;
					if (t != null) {
						t.Enabled = false;
						Program.DoDebug("# . Disabled in iTunes");
					}
				}
				ac.Parent.Controls.Remove(ac);
				bufferedAlbumControls.Remove(ac);
				ac.Dispose();
				ShowPage(currentAlbum);
				ShowMsg(p.Artist + " - " + p.Name + " : disabled in iTunes.");
				Cursor.Current = Cursors.Default;
			}
		}

		private void txtLyrics_TextChanged(object sender, System.EventArgs e)
		{
		}

		private void txtLyrics_Validated(object sender, System.EventArgs e)
		{
			try {
				// Only file or CD tracks carry Lyrics, and the placeholder text is never written
				// back as lyrics.
				if (nowPlayingTrack is IITFileOrCDTrack && txtLyrics.Text != "[Click and create lyrics]") {
					IITFileOrCDTrack track = (IITFileOrCDTrack)nowPlayingTrack;
					// A write happens only when the text differs from beforeLyricsText.
					// beforeLyricsText is then updated, so a second Validated with the same text
					// writes nothing. Any COM error is swallowed.
					if (txtLyrics.Text != beforeLyricsText) {
						track.Lyrics = txtLyrics.Text;
						ShowMsg(track.Artist + " - " + track.Name + " : lyrics saved.");
					}
					beforeLyricsText = txtLyrics.Text;
				}
			} catch {
			}
		}

		private void txtLyrics_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Selecting the whole placeholder on click lets typing replace it. This keeps the
			// placeholder out of the text that Validated saves.
			if (txtLyrics.Text == "[Click and create lyrics]") {
				txtLyrics.SelectAll();
			}
		}

		private void playIcon_Click(object sender, System.EventArgs e)
		{
		}

		private void mainPlaylist_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Deletes both the cover file and its ".xxx" companion. File.Delete does not throw for a
		/// missing file, so the second delete still runs when the first file is absent.
		/// </summary>
		private void clearRefreshToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (srcControl is AlbumControl) {
				AlbumControl ac = (AlbumControl)srcControl;
				Playlist p = ac.PlayList;
				string fileName = ArtworkManager.CoverFileName(p.Artist, p.Name);
				try {
					File.Delete(fileName);
					File.Delete(fileName.Replace(".jpg", ".xxx"));
				} catch (Exception ee) {
					Program.DoDebug(ee.Message);
				}
				ac.Refresh();
			}
		}

		/// <summary>
		/// Shows progress messages and the wait cursor around a GetAlbums call, and logs the end
		/// time.
		/// </summary>
		private void generateCatalogToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			Program.DoDebug("GENERATE CATALOG");
			Cursor.Current = Cursors.WaitCursor;
			ShowMsg("Generating Catalog for current view ...", true);
			// make sure all albums are loaded first
			Playlist[] pl = GetAlbums();
			ShowMsg("Generating Catalog for current view ...", true);
			Cursor.Current = Cursors.Default;
			Program.DoDebug("GENERATE CATALOG (end) @ " + DateTime.Now.ToLongTimeString());
			ShowMsg("Catalog Generated");
		}

		/// <summary>
		/// Uses only the album when the artist is null or empty, and only the artist when the album
		/// is empty. Otherwise it uses "Artist - Album". After tofilename, spaces are removed,
		/// letters are upper-cased and ".png" is appended. Folder is joined without a separator, so
		/// it must end with one.
		/// </summary>
		public static string ThumbnailName(string Folder, string Artist, string Album)
		{
			string name;
			if (Artist == null || Artist == "") {
				name = tofilename(Album);
			} else if (Album == null || Album == "") {
				name = tofilename(Artist);
			} else {
				name = tofilename(Artist + " - " + Album);
			}
			return Folder + name.Replace(" ","").ToUpper() + ".png";
		}

		/// <summary>
		/// The target is folderName + destFile with no separator added. An existing file is kept
		/// unless overwrite is true, and any write error is ignored.
		/// </summary>
		private void CopyStringToHtmlFolder(string folderName, string src, string destFile, bool overwrite)
		{
			string destination = folderName + destFile;
			if (!File.Exists(destination) || overwrite) {
				try {
				StreamWriter sw = new StreamWriter(destination);
				sw.Write(src);
				sw.Close();
				}catch {}
			}
		}

		/// <summary>
		/// The save format comes from destFile's extension, compared case-insensitively. Names
		/// ending in anything other than .jpg, .gif or .png are not written. Save errors reach the
		/// caller, unlike in the string version.
		/// </summary>
		private void CopyImageToHtmlFolder(string folderName, Image i, string destFile, bool overwrite)
		{
			string destination = folderName + destFile;
			if (!File.Exists(destination) || overwrite) {
				if (destFile.ToLower().EndsWith(".jpg")) {
					i.Save(destination, System.Drawing.Imaging.ImageFormat.Jpeg );
				}
				else if (destFile.ToLower().EndsWith(".gif")) {
					i.Save(destination, System.Drawing.Imaging.ImageFormat.Gif );
				}
				else if (destFile.ToLower().EndsWith(".png")) {
					i.Save(destination, System.Drawing.Imaging.ImageFormat.Png );
				}
			}
		}


		//********************************************************************
		//*** btns
		//********************************************************************
		private bool DoPlot(ArtworkManager az, Playlist p)
		{
			// An empty filter, "Possible Compilations" (which GetAlbums handles by switching
			// playlist class) or a non-empty FilterPlaylistName lets every album through. The
			// three named filters test for a cover from az or for a favourites row. Any other text
			// starts from false, and the album passes if any one of the tests below matches.
			bool plot = true;
			// not interested in default filter
			if ( filterText.Text != "" && filterText.Text != "Possible Compilations" && ! (FilterPlaylistName != "") ) {
				if (filterText.Text == "Albums with Covers") {
					if (az.GetCover(p, false, false) == null) {
						plot = false;
					}
				} else if (filterText.Text == "Albums without Covers") {
					if (az.GetCover(p, false, false) != null) {
						plot = false;
					}
				} else {
					if (filterText.Text == "Tagged Albums") {
						if (!(_favourites._Favourites.Rows.Contains(new object[] {p.Artist, p.Name}))) {
							plot = false;
						}
					} else {
						// Free text matches artist, album name or genres, ignoring case.
						plot = false;
				        if (p.Artist.ToLower().Contains(filterText.Text.ToLower())) {
					        plot = true;
				        }
				        if (p.Name.ToLower().Contains(filterText.Text.ToLower())) {
					        plot = true;
				        }
				        if (p.Genres.ToLower().Contains(filterText.Text.ToLower())) {
					        plot = true;
						}
						// A four-character filter equal to the year, such as "1994", also matches.
						if (filterText.Text.Length == 4 && p.Year.ToString() == filterText.Text) {
							plot = true;
						}
				        // For a decade filter, "1980s" with year 1987 compares "198" with "198"
				        // and finds the suffix "0s", so it passes. Years below 1000 are skipped,
				        // so Substring(0, 3) always has three digits to take.
				        if (filterText.Text.Length == 5 && p.Year > 999 && p.Year.ToString().Substring(0, 3) == filterText.Text.Substring(0, 3) && filterText.Text.Substring(3, 2).ToLower() == "0s") {
					        plot = true;
						}
				        // A quoted filter such as "\"love\"" has its quotes stripped and is
				        // matched against each track name. The track loop runs only when no
				        // earlier test matched.
				        if (! plot && filterText.Text.StartsWith("\"") &&  filterText.Text.EndsWith("\"")) {
							foreach (Track t in p.Tracks()) {
								if (t.Name.ToLower().Contains(filterText.Text.Substring(1,filterText.Text.Length-2).ToLower())) {
									plot = true;
								}
							}
						}
						// A filter of one to five asterisks is found in "*****" and keeps albums
						// whose AverageStars is at least the asterisk count. For example, "***"
						// keeps albums averaging 3 or more.
						string stars = "*****";
				        if (p.AverageStars >= filterText.Text.Length && stars.IndexOf(filterText.Text)> -1) {
							plot = true;
						}
					}
				}
			}
			return plot;
		}

		private Playlist[] GetAlbums()
		{
			// Album views require AlbumMinTracks tracks and other views ArtistMinTracks. The
			// "Possible Compilations" filter switches to potential-compilation albums with the
			// album minimum. The sort column follows the checked radio button, and Year is used
			// when none of the six others is checked.
			Playlist.PlaylistClass pt = playlistType;
			int minTracks;
			if (pt == Playlist.PlaylistClass.Album) {
				minTracks = AlbumMinTracks;
			} else {
				minTracks = ArtistMinTracks;
			}
			if (filterText.Text == "Possible Compilations") {
				pt = Playlist.PlaylistClass.PotentialCompilationAlbum;
				minTracks = AlbumMinTracks;
			}
			Program.DoDebug(". Get sorted playlists @ " + DateTime.Now.ToLongTimeString());
			Playlist[] pl;
			if (rbAlbum.Checked) {
				pl = lp.PlaylistsSortedBy(pt, LibraryParser.SortByColumn.Name, minTracks);
			} else if (rbArtist.Checked) {
				pl = lp.PlaylistsSortedBy(pt, LibraryParser.SortByColumn.Artist, minTracks);
			} else if (rbDate.Checked) {
				pl = lp.PlaylistsSortedBy(pt, LibraryParser.SortByColumn.DateAdded, minTracks);
			} else if (rbRanking.Checked) {
				pl = lp.PlaylistsSortedBy(pt, LibraryParser.SortByColumn.Rating, minTracks);
			} else if (rbTracks.Checked) {
				pl = lp.PlaylistsSortedBy(pt, LibraryParser.SortByColumn.Tracks, minTracks);
			} else if (rbPlays.Checked) {
				pl = lp.PlaylistsSortedBy(pt, LibraryParser.SortByColumn.Plays, minTracks);
			} else {
				pl = lp.PlaylistsSortedBy(pt, LibraryParser.SortByColumn.Year, minTracks);
			}
			return pl;
		}
		public bool ClickLink(string url) 
		{
			// The hosted page's links call this overload, which never forces an external open.
			return ClickLink(url, false);
		}
		/// <summary>
		/// In full-screen mode, frames.htm is rewritten with url in place of np.htm and fullNP
		/// reloads it. Otherwise, when OpenLinks is set, url opens in mainBrowser on the front web
		/// panel. Both cases return false, which an onClick written as "return
		/// window.external.ClickLink(...)" uses to cancel the page's own navigation. Otherwise,
		/// forceOpen hands url to the shell, and true lets the page follow the link itself.
		/// </summary>
		public bool ClickLink(string url, bool forceOpen)
		{
			if (FullScreenNP) {
				fullNP.DocumentText = "";
				// The frame source that named np.htm now names url, so the clicked link replaces
				// the now-playing frame.
				string html = Properties.Resources.frames.Replace("np.htm", url);
				CopyStringToHtmlFolder(htmlFolder, html, "frames.htm", true);
				fullNP.Navigate(new Uri(htmlFolder + "frames.htm"));
				fullNP.Refresh();
				return false;
			}						
			else if (OpenLinks) {
				mainBrowser.DocumentText = "";
				mainBrowser.Url = new Uri(url);
				webPanel.BringToFront();
				mainBrowser.Focus();
				return false;
			}
			else if (forceOpen) {
				Process.Start(url);
			}
			return true;
		}
		private void closeWeb_Click(object sender, System.EventArgs e)
		{
			// Also used by backLabel_LinkClicked once mainBrowser has no history to go back to.
			mainBrowser.DocumentText = "Loading...";
			pagedPanel.Focus();
			webPanel.SendToBack();
		}

		private void backLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (mainBrowser.CanGoBack) {
				mainBrowser.GoBack();
			} else {
				mainBrowser.DocumentText = "Loading...";
				pagedPanel.Focus();
				webPanel.SendToBack();
			}
		}

		private void txt_artist_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Spaces in the artist become '+' in the web address. forceOpen makes the link open
			// externally when neither full-screen mode nor OpenLinks applies.
			ClickLink("http://www.last.fm/music/" + txt_artist.Text.Replace(' ', '+') + "/+wiki", true);
		}

		private void toggleFS_Click(object sender, System.EventArgs e)
		{
			EnterFS();
		}
		private void makeFullScreenNP(bool withPageEnterEffect)
		{
			// Fills the npskel template's [ARTIST], [ALBUM], [TRACK], [STARS], [INFO], [LYRICS]
			// and [REVIEWS] markers. Sections without content are hidden by replacing their css
			// visibility markers with display:none. It writes the images, lists.htm, frames.htm,
			// np.css and np.htm, and only then navigates fullNP to frames.htm. If detailMain is
			// hidden, it leaves full-screen mode instead.
			if (! detailMain.Visible) {
				ExitFS();
				return;
			}
			string html = Properties.Resources.npskel;
			string css = Properties.Resources.npcss;
			// Each doubled "&&" in the shown text is collapsed to "&" before the text is
			// HTML-encoded below.
			string artist = txt_artist.Text.Replace("&&", "&");
			string album = txt_album.Text.Replace("&&", "&");
			string track = txt_song.Text.Replace("&&", "&");

			Color coverBackground = Color.White;
			ArtworkManager az = new ArtworkManager();
				Image im;
				// Compilation covers are looked up with an empty artist. The cover is scaled to a
				// 219x219 thumbnail.
				if (nowPlayingTrack.Compilation) {
					im = Imaging.GenerateThumbnail(az.GetCover("", nowPlayingTrack.Album, false, false), new Size(219,219));
				} else {
					im = Imaging.GenerateThumbnail(az.GetCover(GetArtist(nowPlayingTrack), nowPlayingTrack.Album, false, false), new Size(219,219));
				}
			if (im != null) {
				// The cover is drawn onto the orig resource image at (28, 2) and written as
				// orig.png. A reflection of the top third of that image is drawn into a bitmap a
				// quarter as tall and written as ref.png.
				Image i = Properties.Resources.orig;
				Graphics g = Graphics.FromImage(i);
				g.DrawImage(im, 28, 2, 219,219);
				g.Dispose();
				CopyImageToHtmlFolder(htmlFolder, i, "orig.png", true);

				using (Bitmap b = new Bitmap(i.Width, i.Height/4)) {
					using (Graphics gb = Graphics.FromImage(b)) {
						gb.Clear(coverBackground);
						Rectangle reflectRect = new Rectangle(0, 0, i.Width, i.Height/3);
						Imaging.DrawReflection(gb, i, coverBackground, reflectRect, 100);
						CopyImageToHtmlFolder(htmlFolder, b, "ref.png", true);
					}
				}
				i.Dispose();
				im.Dispose();
			} else {
				css = css.Replace("/*coverVisibility*/", "display:none;");
			}
				html = html.Replace("[ARTIST]", System.Net.WebUtility.HtmlEncode(artist));
				// The album gets the track's artist in parentheses when it differs, ignoring case,
				// from the artist in txt_artist. For example, artist text "Various" and track
				// artist "Nina" give "Album (Nina)".
				html = html.Replace("[ALBUM]", System.Net.WebUtility.HtmlEncode(album + (artist.ToUpper() == GetArtist(nowPlayingTrack).ToUpper()?"":" ("+GetArtist(nowPlayingTrack)+")")));
				html = html.Replace("[TRACK]", System.Net.WebUtility.HtmlEncode(track));
				StringBuilder sbStars = new StringBuilder();
				// Rating runs from 0 to 100, with 20 per star. Rating 70 gives 70/20 = 3 full
				// stars and a half star (70 % 20 = 10), then dots from (70+10)/20+1 = 5 to 5,
				// which is one dot and five symbols in all. Rating 60 gives three stars and dots
				// from 4 to 5. Each symbol calls SetNPRating with its position, and the leading
				// blank div calls it with 0.
				int starIdx = nowPlayingTrack.Rating;
				int starCount = starIdx/20;
				sbStars.Append("<div style='display:inline;' onClick=\"window.external.SetNPRating(0)\">&nbsp;</div>");
				for (int j = 1; j <= starCount; j++) {
					sbStars.Append("<img src='star.jpg' onClick=\"window.external.SetNPRating("+j.ToString()+")\">");
				}
				if (nowPlayingTrack.Rating % 20 != 0)
					sbStars.Append("<img src='halfstar.jpg' onClick=\"window.external.SetNPRating("+(starCount+1).ToString()+")\">");
				for (int j = (starIdx + 10)/20+1; j<=5; j++) {
					sbStars.Append("<img src='dot.jpg' onClick=\"window.external.SetNPRating("+j.ToString()+")\">");
				}
				html = html.Replace("[STARS]", sbStars.ToString());

				StringBuilder sbInfo = new StringBuilder();
				Playlist pl;
				// [INFO] stays empty when no album is playing. Otherwise it reads, for example,
				// "Score: 4.20, 8 tracks (of 12), 31 plays, 1994". The "(of n)" part appears only
				// when AbsoluteMaxTracks exceeds TrackCount, and the year only for album views
				// with a non-zero year.
				if (nowPlayingAlbum != null) {
					pl = nowPlayingAlbum;
					sbInfo.AppendFormat("Score: {0}, ", pl.Rating.ToString("0.00"));
					int ptc = pl.AbsoluteMaxTracks;
					sbInfo.AppendFormat("{0} tracks{1}, {2} plays", pl.TrackCount.ToString(), ptc>pl.TrackCount?" (of "+ptc.ToString()+")":"", pl.TrackPlayCount.ToString());
					if (playlistType == Playlist.PlaylistClass.Album && pl.Year != 0) {
						sbInfo.AppendFormat(", {0}", pl.Year.ToString());
					}
				}
				html = html.Replace("[INFO]", sbInfo.ToString());


				if (npLyrics.Enabled && txtLyrics.Text != "" && ! txtLyrics.Text.StartsWith("[Click")) {
					// Carriage returns become <br> after encoding, and the line feed that follows
					// each one is left in place.
					html = html.Replace("[LYRICS]", System.Net.WebUtility.HtmlEncode(txtLyrics.Text).Replace(Convert.ToChar(13).ToString(), "<br>"));
				} else {
					css = css.Replace("/*lyricsVisibility*/", "display:none;");
				}

				if (npReviews.Enabled && lastReview != "") {
					// lastReview is inserted as HTML, without encoding.
					html = html.Replace("[REVIEWS]", lastReview);
				} else {
					css = css.Replace("/*reviewsVisibility*/", "display:none;");
				}

				string tmpLinks;
				string rows = "";
				string framesText = Properties.Resources.frames ;
				if (withPageEnterEffect) {
					// The Page-Enter meta tag is an Internet Explorer page transition, giving a
					// two-second blend as the frameset loads.
					string pageEffect = "<meta http-equiv=\"Page-Enter\" content=\"blendtrans(duration=2.0)\">" ;
					framesText = framesText.Replace("<!--PAGE-ENTER-EFFECT-->", pageEffect);
				}

				if (lastLinks != "") {
					StringBuilder sbTmpLinks = new StringBuilder();
					tmpLinks = lastLinks;
					
					int tlIndexStart = tmpLinks.IndexOf("<!--TRACKS_START-->");
					// 17 is the length of "<!--TRACKS_END-->", so tlIndexEnd points just past it
					// and rows keeps both markers. The block is cut from the links page and later
					// moved into np.htm.
					int tlIndexEnd = tmpLinks.IndexOf("<!--TRACKS_END-->")+17;
					if (tlIndexStart > 0 && tlIndexEnd > 0 && tlIndexEnd > tlIndexStart) {
						rows = tmpLinks.Substring(tlIndexStart, tlIndexEnd - tlIndexStart);
						// Substring(0, tlIndexStart-1) also drops the one character just before
						// the start marker.
						tmpLinks = tmpLinks.Substring(0, tlIndexStart-1) + tmpLinks.Substring(tlIndexEnd);
					}

					// The link back to np.htm returns ClickLink's result, which is false in
					// full-screen mode, so the page does not follow the href itself.
					tmpLinks = tmpLinks.Replace("<BODY>", "<BODY><div class='subheading'>Links</div>"+
						"<a href=\"np.htm\" onClick=\"return window.external.ClickLink('np.htm')\">Now Playing in iTAB</a>"+
						"<br><br>");
					sbTmpLinks.Append(tmpLinks);

					CopyStringToHtmlFolder(htmlFolder, HTMLEncodeSpecialChars(sbTmpLinks.ToString()), "lists.htm", true);
				} else {
					// Without links, the links frame gets 0% width and the now-playing frame fills
					// the window.
					framesText = framesText.Replace("cols=\"25%, 75%\"","cols=\"0%, 100%\"");
				}

				CopyStringToHtmlFolder(htmlFolder, framesText, "frames.htm", true);
				if (rows != "")
				{
					// The track rows lose their list markup, get a subheading, and are placed just
					// before the now-playing end marker.
					rows = rows.Replace("<b>Tracks:</b>", "<div class='subheading'>Amazon Track Listing</div>")
								.Replace("<ul>", "").Replace("</ul>", "").Replace("<li>", " ").Replace("</li>", "");
					html = html.Replace("</div><!--NowPlayingEnd-->", rows+"</div><!--NowPlayingEnd-->");
				}
				html = html.Replace("</body>", GetMoreFromArtistAsHtml(txt_artist.Text) + "</body>");

				html = html.Replace("><", ">\n<");
				CopyStringToHtmlFolder(htmlFolder, css, "np.css", true);
				// HTMLEncodeSpecialChars leaves the written page as plain ASCII, with every other
				// character as a numeric entity.
				CopyStringToHtmlFolder(htmlFolder, HTMLEncodeSpecialChars(html), "np.htm", true);
				fullNP.Navigate(new Uri(htmlFolder+"frames.htm"));
		}


		private string GetMoreFromArtistAsHtml(string pArtist)
		{
			// Returns HTML listing every album in the iTunes library by pArtist, each clickable
			// through PopAlbumFromHtml and shown with a 70x70 thumbnail where a cover file exists.
			// Tracks found by the artist search are kept when their artist equals pArtist,
			// ignoring case and NUL characters. They are grouped by album in sorted lists.
			// morePlaylists is replaced on every call. Empty, "Various Artists" and "Genre:" names
			// give an empty string, and an exception returns what was built so far.
			string artist = pArtist.Replace("&&", "&").Replace("\0","");
			StringBuilder sb = new StringBuilder();
			ArtworkManager az = new ArtworkManager();
			try {
				SortedList trackList = new SortedList();
				morePlaylists = new Hashtable();
				if (artist != null && artist != "Various Artists" && artist != "" && artist != "Genre:") {
						IITTrackCollection tracks = myiTunes.LibraryPlaylist.Search(artist, ITPlaylistSearchField.ITPlaylistSearchFieldArtists);
						if (tracks != null) {
							Program.DoDebug("Got " + tracks.Count.ToString() + " songs by [" + artist + "]");
							foreach (IITTrack t in tracks) {
							try {
								Program.DoDebug(". " + t.Artist + "/" + t.Album + "/" + t.Name);
								if (t.Artist.Replace("\0","").ToUpper() == artist.ToUpper())
								{
									string nameToUse;
									string albumKey = Track.MakeAlbumKey(t.Artist, t.Album, false);
									string trackPrefix = "";
									// Tracks without an album are grouped under "zz(No Album)".
									// The "zz" sorts that group late in the SortedList, and it is
									// shown as "(No Album)" with no cover.
									if (t.Album == null || t.Album == "") {
										nameToUse = "zz(No Album)";
										albumKey = Track.MakeAlbumKey(t.Artist, nameToUse, false);
									} else {
										nameToUse = t.Album;
										// Track keys carry a prefix so each album's SortedList
										// orders by position: "[2/05] " for disc 2, track 5 of a
										// multi-disc set, "[05] " for track 5 otherwise, and none
										// when the track number is 0.
										if (t.DiscNumber != 0 && t.DiscCount > 1) {
											trackPrefix = "[" + t.DiscNumber.ToString() + "/" + t.TrackNumber.ToString("00")+"] ";
										} 
										else if (t.TrackNumber != 0) {
											trackPrefix = "[" + t.TrackNumber.ToString("00")+"] ";
										}
									}
									SortedList album;
									Playlist morePlaylist;
									if (! trackList.ContainsKey(nameToUse)) {
										album = new SortedList();
										trackList.Add(nameToUse, album);
										// An album gets a Playlist in morePlaylists only when
										// allAlbumControls holds it under neither key form. Albums
										// already plotted get null, and no tracks are collected
										// for them.
										if (! allAlbumControls.ContainsKey(albumKey) && ! allAlbumControls.ContainsKey(Track.MakeAlbumKey(t.Artist, t.Album, true))) {
											morePlaylist = new Playlist(albumKey, t.Album, Playlist.PlaylistClass.Album, new Track[]{});
											morePlaylists.Add(albumKey, morePlaylist);
										} else {
											morePlaylist = null;
										}
									} else {
										album = (SortedList)trackList[nameToUse];
										// For later tracks of a plotted album this lookup yields
										// null, because Hashtable returns null for a missing key.
										morePlaylist = (Playlist)morePlaylists[albumKey];
									}
									string trackName = t.Name.Replace(t.Artist +" - ", "");
									// The same prefix and name within one album, such as a song
									// imported twice, is kept once.
									if (! album.Contains(trackPrefix+trackName)) {
										album.Add(trackPrefix+trackName, t);
									}
									if (morePlaylist != null && t is IITFileOrCDTrack) {
										IITFileOrCDTrack ft = (IITFileOrCDTrack)t;
										// t.Time is minutes:seconds text, which Convert.ToDateTime
										// reads as hours:minutes, so Hour*60+Minute gives the
										// length in seconds: "3:45" gives 3*60+45 = 225. A parse
										// failure skips the track through the catch below.
										DateTime time = Convert.ToDateTime(t.Time);
										int trackTime = time.Hour * 60 + time.Minute;
										morePlaylist.AddTrack(new Track(morePlaylist.TrackCount+1, morePlaylist.TrackCount+1, ft.Name, ft.Artist, ft.Location, true, ft.Rating,
											ft.Genre, ft.Album/* skip playlist and album artist*/, trackTime, ft.DateAdded, ft.TrackNumber,
											ft.TrackCount, ft.DiscNumber, ft.Year, ft.Compilation, ft.PlayedCount));
									}
								}
								} catch {}
							}
							sb.Append("<div class='more'>");
							sb.Append("<div class='subheading'>All by <b>");
							sb.Append(System.Net.WebUtility.HtmlEncode(artist));
							sb.Append("</b> in your collection</div>");
							foreach (DictionaryEntry albumEntry in trackList) {
								string albumName = albumEntry.Key.ToString();
								SortedList songs = (SortedList)albumEntry.Value;
								// Backslashes are doubled before quotes are escaped, for the
								// single-quoted script string. The result is then HTML-encoded
								// because it sits inside an attribute.
								string jsArtist = System.Net.WebUtility.HtmlEncode(artist.Replace("\\", "\\\\").Replace("'", "\\'"));
								string jsAlbum = System.Net.WebUtility.HtmlEncode(albumName.Replace("\\", "\\\\").Replace("'", "\\'"));
								sb.Append("<div class='albumshadow'>");
								sb.Append("<div class='album' onClick=\"window.external.PopAlbumFromHtml('"+jsArtist+"','"+jsAlbum+"')\">");
								if (albumName != "zz(No Album)") {
									string fileName = ArtworkManager.CoverFileName(artist, albumName);
									// Falls back to the cover name with no artist, the form
									// compilation covers are looked up under.
									if (fileName == "" || ! File.Exists(fileName)) {
										fileName = ArtworkManager.CoverFileName("", albumName);
									}
									if (File.Exists(fileName)) {
										using (Image im = Image.FromFile(fileName)) {
										using (Image im2 = Imaging.GenerateThumbnail(im, new Size(70,70))) {
											string thumbFileName = ThumbnailName(htmlFolder, artist, albumName);
											// The thumbnail is rewritten only when it is missing
											// or its creation time is older than the cover file's.
											if (! File.Exists(thumbFileName) || File.GetCreationTime(thumbFileName) < File.GetCreationTime(fileName)) {
												using (Image temp = (Image)im2.Clone()) {
													temp.Save(thumbFileName, System.Drawing.Imaging.ImageFormat.Png);
												}
											}
											sb.Append("<img class='morecover' src=\""+System.Net.WebUtility.HtmlEncode(thumbFileName)+"\">");
										}
										}
									} else {
										sb.Append("<b>" + System.Net.WebUtility.HtmlEncode(albumName) + "</b>");
									}
								} else {
									sb.Append("<b>" + "(No Album)" + "</b>");
								}
								sb.Append("</div>");
								sb.Append("</div>");
							}
							sb.Append("</div>");
						} else {
							Program.DoDebug("Got NO songs by [" + artist + "]");
						}
					}
					return sb.ToString();
				} catch (Exception ex){
					Program.DoDebug("Exception in getMore: " + ex.Message);
					Program.DoDebug(ex.StackTrace);
					return sb.ToString();
				}
		}

		public void SetNPRating(int score) // invoked by hosted html so must be public
		{
			// score is the star position, 0 to 5, sent by the star links built in
			// makeFullScreenNP.
			ChangeNowPlayingScore(score);
		}

		/// <summary>
		/// Opens the track list of an album clicked in the full screen page: one that is plotted, or
		/// one of the artist's other albums gathered in morePlaylists.
		/// </summary>
		public void PopAlbumFromHtml(string artist, string album) // invoked by hosted html so must be public
		{
			string key = Track.MakeAlbumKey(artist, album, false);
			// Hashtable indexing returns null for a missing key, so ?? falls back to the second
			// key form.
			AlbumControl ac = (AlbumControl)(allAlbumControls[key] ?? allAlbumControls[Track.MakeAlbumKey(artist, album, true)]);
			if (ac == null && morePlaylists.ContainsKey(key)) {
				// Albums known only from GetMoreFromArtistAsHtml get a new AlbumControl.
				// morePlaylists holds only the albums of the last page built.
				ac = new AlbumControl((Playlist)morePlaylists[key], 0);
			}
			if (ac != null) {
				// Opened 10 pixels up and left of the pointer, so it appears under it.
				Point p = Cursor.Position;
				p.Offset(-10, -10);
				AlbumDetail detail = new AlbumDetail(ac, p);
				detail.Show();
				detail.Focus();
			}
		}

		private void exitFS_Click(object sender, System.EventArgs e)
		{
			ExitFS();
		}

		private void ExitFS()
		{
			// FullScreenNP, miMax's check mark and pFS's visibility are kept in step here and in
			// EnterFS. ClickLink reads FullScreenNP to decide where links go.
			FullScreenNP = false;
			outerPanel.BringToFront();
			miMax.Checked = FullScreenNP;
			pFS.Visible = false;
		}

		private void EnterFS()
		{
			FullScreenNP = true;
			pFS.BringToFront();
			miMax.Checked = FullScreenNP;
			// The page files are built before pFS is made visible.
			makeFullScreenNP(false);
			pFS.Visible = true;
		}

		public string HTMLEncodeSpecialChars(string text) 
		{
			StringBuilder sb = new StringBuilder(); 
			foreach (char c in text) {
				// Each char above 127 becomes a decimal entity; for example 'é' (233) becomes
				// "&#233;".
				if (c > 127) {
					// Entity encoded  
					sb.Append(string.Format("&#{0};" , (int)c)); 
				} else { 
					sb.Append(c);
				}
			}
			return sb.ToString(); 
		}		

		private void miMax_Click(object sender, System.EventArgs e)
		{
			// Toggles full-screen mode based on FullScreenNP.
			if (FullScreenNP) {
				ExitFS();
			} else {
				EnterFS();
			}
		}

		private string GetArtist(IITTrack t)
		{
			// A null track gives "", so callers can call ToUpper on the result.
			if (t == null) {
				return "";
			}
			return t.Artist;
		}

		private void checkForUpdatesToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// RequestedUpdate is set before checkForUpdates is called, so the flag is already true
			// during that call.
			RequestedUpdate = true;
			checkForUpdates();
		}

		private void star1_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The first star image also serves as the zero rating: a click in its leftmost 6
			// pixels sets 0, and anywhere else sets 1. The other star images set their own count.
			if (e.X < 6) {
				ChangeNowPlayingScore(0);
			} else {
				ChangeNowPlayingScore(1);
			}
		}

		private void star2_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ChangeNowPlayingScore(2);
		}

		private void star3_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ChangeNowPlayingScore(3);
		}

		private void star4_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ChangeNowPlayingScore(4);
		}

		private void star5_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ChangeNowPlayingScore(5);
		}
	}
}
