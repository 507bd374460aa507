/*
 * Tests the now playing column, the transport and the full screen views against the player object
 * from iTunesLib, which the test creates itself and stops in Dispose. The constructor turns lyric
 * saving on before the form starts and empties the form's main playlist. Because the form learns
 * of player changes only over time, most checks poll with App.WaitFor, or pump for a fixed time
 * when checking that nothing changed. Play starts an album through the form and blocks until the
 * detail column shows it, so later assertions start from a known track.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CustomControlLibrary;
using iTunesAlbumBrowser;
using iTunesLib;
using Microsoft.Win32;
using Xunit;

/// <summary>The now playing column, the transport and the full screen views, with the player stand-in playing.</summary>
public class NowPlayingTests : IDisposable
{
    MainForm form;
    /// <summary>
    /// One player object per test; its state is what the transport and rating assertions read back.
    /// </summary>
    iTunesAppClass player = new iTunesAppClass();

    public NowPlayingTests()
    {
        // Written before the form starts, so lyrics found during the test are saved back to the
        // tracks.
        Registry.SetValue(App.Key, "SaveLyrics", "true");
        form = App.Start();
        form.mainPlaylist.ClearPlaylist();
    }

    public void Dispose()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            f.Close();
        player.Stop();
    }

    /// <summary>
    /// Recursive find by name; indexing [0] throws if no such control exists.
    /// </summary>
    string Text(string control) { return form.Controls.Find(control, true)[0].Text; }

    IITFileOrCDTrack LibraryTrack(string name)
    {
        // Search results are a 1-based collection, so [1] is the first match.
        return (IITFileOrCDTrack)player.LibraryPlaylist.Search(name, ITPlaylistSearchField.ITPlaylistSearchFieldAll)[1];
    }

    void Play(string album)
    {
        form.playAlbum(App.Albums(form).First(a => a.PlayList.Name == album), false);
        // Waits until the detail column is visible and shows the requested album.
        Assert.True(App.WaitFor(() => form.Controls.Find("detailMain", true)[0].Visible && Text("txt_album") == album));
    }

    [Fact]
    public void TheColumnFollowsThePlayerOrShowsTheSelectedAlbum()
    {
        Play("Harbour Lights");
        Assert.Equal("The Wandering Gulls", Text("txt_artist"));
        Assert.Equal("Low Tide Hymn", Text("txt_song"));
        player.NextTrack();
        Assert.True(App.WaitFor(() => Text("txt_song") == "Lanterns on the Quay"));

        // The change link flips the column from following the player to showing a selected album.
        App.Call(form, "change_MouseClick", form, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        Assert.Equal("Selected Album", Text("detailTitle"));
        App.Call(form, "ac_MouseClick", App.Albums(form).First(a => a.PlayList.Name == "Paper Lanterns"), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        Assert.Equal("Paper Lanterns", Text("txt_album"));
        player.NextTrack();
        // After the pump the column still shows the clicked album even though the player moved on.
        App.Pump(500);
        Assert.Equal("Paper Lanterns", Text("txt_album"));

        App.Call(form, "change_MouseClick", form, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        Assert.Equal("Now Playing", Text("detailTitle"));
        // Flipping back shows the playing album again and resumes following the player.
        Assert.Equal("Harbour Lights", Text("txt_album"));
        player.NextTrack();
        Assert.True(App.WaitFor(() => Text("txt_song") == "North Pier"));
    }

    [Fact]
    public void StarsAndFunctionKeysRateThePlayingTrack()
    {
        Play("Paper Lanterns");
        // A click on the third star at (8,8) gives 60; repeating the same click lowers it to 50.
        App.Call(form, "star3_MouseClick", form, new MouseEventArgs(MouseButtons.Left, 1, 8, 8, 0));
        Assert.Equal(60, player.CurrentTrack.Rating);
        App.Call(form, "star3_MouseClick", form, new MouseEventArgs(MouseButtons.Left, 1, 8, 8, 0));
        Assert.Equal(50, player.CurrentTrack.Rating);
        App.Call(form, "Form1_KeyUp", form, new KeyEventArgs(Keys.F1));
        // F1 sets the playing track to 20, and the album tile's playlist must show the same
        // rating.
        Assert.Equal(20, LibraryTrack("Kite Weather").Rating);
        AlbumControl tile = App.Albums(form).First(a => a.PlayList.Name == "Paper Lanterns");
        Assert.Equal(20, tile.PlayList.Tracks().First(t => t.Name == "Kite Weather").Rating);
    }

    [Fact]
    public void LyricsComeFromTheTagOrEvilLyricsAndAreSaved()
    {
        // Lyrics already stored in the track's tag are shown first.
        LibraryTrack("Low Tide Hymn").Lyrics = "Salt on the window";
        Play("Harbour Lights");
        Assert.Equal("Salt on the window", Text("txtLyrics"));
        App.Find<iTunesRadioButton>(form, "npLyrics").Checked = true;
        Assert.True(form.Controls.Find("lyricsPanel", true)[0].Visible);

        TextBox lyrics = App.Find<TextBox>(form, "txtLyrics");
        lyrics.Text = "Salt on the glass";
        // Editing the box writes the new text back to the track on Validated.
        App.Call(form, "txtLyrics_Validated", lyrics, EventArgs.Empty);
        Assert.Equal("Salt on the glass", LibraryTrack("Low Tide Hymn").Lyrics);

        // A rooted path on the current drive, named "<artist> - <song>.txt"; the finally block
        // removes the folder even when an assertion fails.
        string evil = Path.Combine("/EvilLyrics", "lyrics", "The Wandering Gulls - Lanterns on the Quay.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(evil));
        File.WriteAllText(evil, "Lamps along the quay");
        try
        {
            player.NextTrack();
            Assert.True(App.WaitFor(() => Text("txtLyrics") == "Lamps along the quay"));
            player.Stop();
            // Stopping the player lets the lyrics taken from the file be saved into the track.
            Assert.True(App.WaitFor(() => LibraryTrack("Lanterns on the Quay").Lyrics == "Lamps along the quay"));
        }
        finally
        {
            Directory.Delete("/EvilLyrics", true);
        }
    }

    [Fact]
    public void MoreByTheArtistListsTracksThatQueueOnClick()
    {
        Play("Paper Lanterns");
        App.Find<iTunesRadioButton>(form, "npMore").Checked = true;
        TabControl albums = App.Find<TabControl>(form, "albums");
        Assert.Contains("<All>", albums.TabPages.Cast<TabPage>().Select(t => t.Text));
        // Each album tab lists tracks as "[NN] Name" labels; an "<All>" tab is added as well.
        Label kite = albums.TabPages.Cast<TabPage>().First(t => t.Text == "Paper Lanterns").Controls.OfType<Label>().First(l => l.Text == "[01] Kite Weather");
        App.Call(form, "ll_MouseClick", kite, EventArgs.Empty);
        // Clicking a track label queues it and reports it in the status bar.
        Assert.Contains("Queued Track: Wandering Gulls - Kite Weather", App.Status(form));
    }

    [Fact]
    public void FullScreenNowPlayingWritesItsPageAndOpensAlbumsFromIt()
    {
        form.playTrack(LibraryTrack("Blue Hour"), false);
        Assert.True(App.WaitFor(() => Text("txt_song") == "Blue Hour"));
        App.Call(form, "toggleFS_Click", form, EventArgs.Empty);
        Assert.True(form.Controls.Find("pFS", true)[0].Visible);
        // Full screen writes np.htm beside np.css and frames.htm; each album link calls
        // PopAlbumFromHtml with artist and album.
        string html = File.ReadAllText(App.Base + "Catalog/np.htm");
        Assert.Contains("Ruby Anselm", html);
        Assert.Contains("Blue Hour", html);
        Assert.Contains("PopAlbumFromHtml('Ruby Anselm','Late Night Sessions Vol. 2')", html);
        Assert.True(File.Exists(App.Base + "Catalog/np.css"));
        Assert.True(File.Exists(App.Base + "Catalog/frames.htm"));

        Cursor.Position = new Point(300, 300);
        form.PopAlbumFromHtml("Ruby Anselm", "Late Night Sessions Vol. 2");
        AlbumDetail detail = Application.OpenForms.OfType<AlbumDetail>().Single();
        Assert.Contains("Blue Hour", detail.Controls.Find("trackPanel", true)[0].Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Select(c => c.Text));
        // Unlike the track list popup, this one stays open when the leave handler runs.
        App.Call(detail, "genericMouseLeave", detail, EventArgs.Empty);
        Assert.False(detail.IsDisposed);

        App.Find<Button>(form, "exitFS").PerformClick();
        Assert.False(form.Controls.Find("pFS", true)[0].Visible);
    }

    [Fact]
    public void JukeboxModeFillsTheScreenUntilEscape()
    {
        App.Menu(form, "Jukebox (Full Screen)").PerformClick();
        // Jukebox mode takes the whole screen bounds, not just the working area, and hides the
        // menu until Escape.
        Assert.Equal(Screen.GetBounds(form).Size, form.Size);
        Assert.False(form.MainMenuStrip.Visible);
        App.Call(form, "hotKey", form, new KeyEventArgs(Keys.Escape));
        Assert.True(form.MainMenuStrip.Visible);
        Assert.NotEqual(Screen.GetBounds(form).Size, form.Size);
    }

    [Fact]
    public void TheTransportDrivesThePlayer()
    {
        Play("Harbour Lights");
        App.Find<ExtendedButton>(form, "next").PerformClick();
        Assert.Equal("Lanterns on the Quay", player.CurrentTrack.Name);
        App.Find<ExtendedButton>(form, "prev").PerformClick();
        Assert.Equal("Low Tide Hymn", player.CurrentTrack.Name);
        App.Find<ExtendedButton>(form, "eq").PerformClick();
        Assert.True(player.EQWindow.Visible);

        Panel vol = App.Find<Panel>(form, "vol");
        App.Call(form, "vol_MouseClick", vol, new MouseEventArgs(MouseButtons.Left, 1, vol.Width / 2, 2, 0));
        // A click at half the slider width gives 52; mute sets 0 and the speaker icon sets 100.
        Assert.Equal(52, player.SoundVolume);
        App.Call(form, "mute_MouseClick", vol, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        Assert.Equal(0, player.SoundVolume);
        App.Call(form, "spkr_MouseClick", vol, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        Assert.Equal(100, player.SoundVolume);

        // Play toggles, and since Play() left the player playing, this click stops it.
        App.Find<ExtendedButton>(form, "play").PerformClick();
        Assert.Equal(ITPlayerState.ITPlayerStateStopped, player.PlayerState);
        player.PlayerPosition = 60;
        Assert.True(App.WaitFor(() => Text("time") == "1:00"));
        // At 60 s elapsed "-2:34" means a 214-second track, 60 + 154.
        Assert.Equal("-2:34", Text("timeleft"));
        Panel timeLine = App.Find<Panel>(form, "timeLine");
        using (System.Drawing.Bitmap bar = new System.Drawing.Bitmap(timeLine.Width, timeLine.Height))
        {
            timeLine.DrawToBitmap(bar, new System.Drawing.Rectangle(0, 0, bar.Width, bar.Height));
            // The fill boundary is width × 60 / 214 in integer arithmetic; for a 214-pixel bar
            // that is pixel 60, so pixel 58 must be the fore colour and pixel 63 the back colour.
            Assert.Equal(timeLine.ForeColor.ToArgb(), bar.GetPixel(timeLine.Width * 60 / 214 - 2, 3).ToArgb());
            Assert.Equal(timeLine.BackColor.ToArgb(), bar.GetPixel(timeLine.Width * 60 / 214 + 3, 3).ToArgb());
        }
        App.Find<ExtendedButton>(form, "play").PerformClick();
        Assert.Equal(ITPlayerState.ITPlayerStatePlaying, player.PlayerState);

        // The visualiser button turns on both visuals and their full screen mode.
        App.Find<ExtendedButton>(form, "viz").PerformClick();
        Assert.True(player.FullScreenVisuals && player.VisualsEnabled);
    }
}
