/*
 * Exercises the play queue that MainForm holds as mainPlaylist, together with the iTunes player it
 * drives. The constructor clears the AutoQueue setting, the queue and the player, so each fact
 * starts empty and stopped. Private fields are read through App.Get, and private handlers are
 * called through App.Call with hand-built event arguments. This lets tests take the mouse, menu
 * and drag-drop paths without real input. The player's "iTAB Queue" playlist shows what the queue
 * has handed over.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using iTunesAlbumBrowser;
using iTunesLib;
using iTunesLibraryParser;
using Microsoft.Win32;
using PlaylistLibrary;
using Xunit;

/// <summary>The play queue as MainForm holds it, against the player stand-in.</summary>
public class PlaylistTests : IDisposable
{
    MainForm form;
    APlaylistClass queue;
    iTunesAppClass player = new iTunesAppClass();

    public PlaylistTests()
    {
        Registry.SetValue(App.Key, "AutoQueue", "");
        form = App.Start();
        queue = form.mainPlaylist;
        queue.ClearPlaylist();
        player.Stop();
    }

    public void Dispose()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            f.Close();
        player.Stop();
    }

    /// <summary>
    /// tracks holds plTrack entries in queue order, and the properties below project it.
    /// </summary>
    ArrayList Tracks { get { return App.Get<ArrayList>(queue, "tracks"); } }
    plTrack Current { get { return App.Get<plTrack>(queue, "currentTrack"); } }
    /// <summary>
    /// While the program runs, tests expect only two tracks here. The rest of the queue arrives
    /// once the form closes.
    /// </summary>
    IITTrackCollection PlayerQueue { get { return player.LibrarySource.Playlists.get_ItemByName("iTAB Queue").Tracks; } }
    string[] Names { get { return Tracks.Cast<plTrack>().Select(t => t._track).ToArray(); } }

    AlbumControl Album(string name)
    {
        return App.Albums(form).First(a => a.PlayList.Name == name);
    }

    /// <summary>Queues an album's tracks the way playAlbum does, without counting a play.</summary>
    void Queue(string album, bool enqueue)
    {
        // Ratings are divided by 20.0 into stars, so a rating of 80 becomes 4.0.
        ArrayList al = new ArrayList();
        foreach (Track t in Album(album).PlayList.Tracks())
            al.Add(new plTrack(t.Artist, t.Album, t.Compilation, t.Name, t.Rating / 20.0, t.TotalTime, t.Location, true));
        queue.AddTracks(al, enqueue);
    }

    void Menu(string item, AlbumControl on)
    {
        ContextMenuStrip menu = App.Get<ContextMenuStrip>(form, "acMenu");
        // The source control is set before the menu is shown and an item clicked, so the item's
        // handler acts on that album.
        App.Call(menu, "SetSourceControl", on);
        menu.Show(on, new Point(5, 5));
        menu.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
        menu.Close();
    }

    void Drop(string target, AlbumControl album)
    {
        // Calls the target control's _DragDrop handler directly, with text data holding the album
        // playlist's Id.
        App.Call(form, target + "_DragDrop", form.Controls.Find(target, true).First(), new DragEventArgs(new DataObject(DataFormats.Text, album.PlayList.Id), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
    }

    Rectangle Row(string track)
    {
        // _rectangle is where the row was last drawn, so mouse events aimed at it land on that
        // track.
        return Tracks.Cast<plTrack>().First(t => t._track == track)._rectangle;
    }

    void Mouse(string handler, Rectangle row)
    {
        // Aims 20 pixels in from the row's left edge and at its vertical middle. For example, a
        // row at Y 40 with height 16 gives Y 48.
        App.Call(queue, handler, queue, new MouseEventArgs(MouseButtons.Left, 1, row.X + 20, row.Y + row.Height / 2, 0));
    }

    [Fact]
    public void AlbumsQueuedFromTheProgramReachThePlayer()
    {
        // Play Now replaces the queue with the five Harbour Lights tracks and starts the first one
        // from the player's iTAB Queue.
        Menu("Play Now", Album("Harbour Lights"));
        Assert.Equal(5, Tracks.Count);
        Assert.Equal("Low Tide Hymn", player.CurrentTrack.Name);
        Assert.Equal("iTAB Queue", player.CurrentPlaylist.Name);
        Menu("Enqueue", Album("Paper Lanterns"));
        Assert.Equal("Last Ferry Home", Names.Last());

        // Play Album NOW replaces the queue rather than appending to it, leaving the album's 4
        // tracks.
        Menu("Play Album NOW", Album("Summer Roads: Indie Drive"));
        Assert.Equal(4, Tracks.Count);
        Assert.Equal("Open Window", player.CurrentTrack.Name);

        // The playNow icon on an album control replaces the queue with the three Paper Lanterns
        // tracks, in album order.
        Control icon = Album("Paper Lanterns").Controls["playNow"];
        App.Call(icon, "OnClick", EventArgs.Empty);
        Assert.Equal(new[] { "Kite Weather", "Paper Lanterns", "Last Ferry Home" }, Names);

        // Dropping on queue appends, giving 3 + 5 = 8. Dropping on playNow replaces, leaving the 4
        // tracks of Summer Roads.
        Drop("queue", Album("Harbour Lights"));
        Assert.Equal(8, Tracks.Count);
        Drop("playNow", Album("Summer Roads: Indie Drive"));
        Assert.Equal(4, Tracks.Count);

        AlbumControl harbour = Album("Harbour Lights");
        // A left click on the album control opens AlbumDetail. Its addPL picture adds the 5
        // Harbour Lights tracks to the 4 already queued, giving 9.
        App.Call(harbour, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, harbour.Width / 2, harbour.Width / 3, 0));
        AlbumDetail detail = Application.OpenForms.OfType<AlbumDetail>().Single();
        App.Call(App.Get<PictureBox>(detail, "addPL"), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        Assert.Equal(9, Tracks.Count);
    }

    [Fact]
    public void TheQueueFollowsThePlayerAndDoubleClickPlays()
    {
        Queue("Harbour Lights", true);
        // Queueing draws the list into pictureBox1 and hands the player two tracks.
        Assert.NotNull(App.Get<PictureBox>(queue, "pictureBox1").Image);
        Assert.Equal("Low Tide Hymn", Current._track);
        Assert.Equal(2, PlayerQueue.Count);

        // Moving to the end of the track makes the player advance. WaitFor polls until the queue's
        // current track follows, and the finished first entry is then marked played.
        player.PlayerPosition = player.CurrentTrack.Duration;
        Assert.True(App.WaitFor(() => Current._track == "Lanterns on the Quay"));
        Assert.True(((plTrack)Tracks[0])._played);

        // Double-clicking a row plays that track in the player.
        Mouse("pictureBox1_MouseDoubleClick", Row("Gull Song"));
        Assert.Equal("Gull Song", player.CurrentTrack.Name);
    }

    [Fact]
    public void TracksAreReorderedRemovedShuffledAndCleared()
    {
        Queue("Harbour Lights", true);
        // Press, move and release on the target row drag Gull Song so it ends up just before
        // Lanterns on the Quay.
        Mouse("pictureBox1_MouseDown", Row("Gull Song"));
        Mouse("pictureBox1_MouseMove", Row("Lanterns on the Quay"));
        Mouse("pictureBox1_MouseUp", Row("Lanterns on the Quay"));
        Assert.Equal(new[] { "Low Tide Hymn", "Gull Song", "Lanterns on the Quay" }, Names.Take(3));

        // A press and release on the same row selects it, and clearSel then removes the selected
        // track.
        Mouse("pictureBox1_MouseDown", Row("Gull Song"));
        Mouse("pictureBox1_MouseUp", Row("Gull Song"));
        App.Get<ToolStripButton>(queue, "clearSel").PerformClick();
        Assert.DoesNotContain("Gull Song", Names);

        // Shuffle keeps the first track in place and marks every other track as no longer part of
        // an album.
        App.Get<ToolStripButton>(queue, "shuffleButton").PerformClick();
        Assert.Equal("Low Tide Hymn", Names[0]);
        Assert.All(Tracks.Cast<plTrack>().Skip(1), t => Assert.False(t._partOfAlbum));

        Queue("Paper Lanterns", true);
        // ClearPlaylist also empties the player's iTAB Queue, and clearAll2 also leaves the player
        // with no current track.
        queue.ClearPlaylist();
        Assert.Empty(Tracks);
        Assert.Equal(0, PlayerQueue.Count);
        Queue("Paper Lanterns", true);
        App.Get<ToolStripButton>(queue, "clearAll2").PerformClick();
        Assert.Empty(Tracks);
        Assert.Null(player.CurrentTrack);
    }

    [Fact]
    public void RandomPlayQueuesOneUnplayedTrackAndHidePlayedHidesThem()
    {
        Queue("Harbour Lights", true);
        App.Get<ToolStripMenuItem>(queue, "randomPlayTMI").PerformClick();
        // With random play on, the second track handed to the player is a different one from the
        // playing track. The second click turns random play off again.
        Assert.Equal(2, PlayerQueue.Count);
        Assert.NotEqual("Low Tide Hymn", PlayerQueue[2].Name);
        App.Get<ToolStripMenuItem>(queue, "randomPlayTMI").PerformClick();

        player.NextTrack();
        Assert.True(App.WaitFor(() => Current._track != "Low Tide Hymn"));
        // Hide Played gives the played first row an empty rectangle, so it is no longer drawn.
        App.Get<ToolStripMenuItem>(queue, "hidePlayedTracksToolStripMenuItem").PerformClick();
        Assert.Equal(Rectangle.Empty, ((plTrack)Tracks[0])._rectangle);

        queue.ClearPlaylist();
        Queue("Paper Lanterns", true);
        // Skips each track by jumping to its end and waiting for a change, until the player has no
        // current track.
        while (player.CurrentTrack != null)
        {
            string playing = player.CurrentTrack.Name;
            player.PlayerPosition = player.CurrentTrack.Duration;
            App.WaitFor(() => player.CurrentTrack == null || player.CurrentTrack.Name != playing);
        }
        App.Pump(300);
        // Once the queue has run out, the list image is cleared.
        Assert.Null(App.Get<PictureBox>(queue, "pictureBox1").Image);
    }

    [Fact]
    public void AutoQueuePicksFromTheChosenPlayerPlaylistEvenItsLastTrack()
    {
        IITUserPlaylist one = (IITUserPlaylist)player.CreatePlaylist("Just One");
        object gull = player.LibraryPlaylist.Search("Gull Song", ITPlaylistSearchField.ITPlaylistSearchFieldAll)[1];
        // AddTrack takes its argument by ref, so the track is held in an object variable.
        one.AddTrack(ref gull);
        // Reloads the autoQ choices so the new playlist is listed.
        App.Call(queue, "getAutoQueuePlaylists");
        ToolStripComboBox autoQ = App.Get<ToolStripComboBox>(queue, "autoQ");
        Assert.Contains("Road Trip", autoQ.Items.Cast<string>());
        autoQ.Text = "Just One";
        // Closing the drop-down stores the chosen playlist name under AutoQueue.
        App.Call(queue, "autoQ_DropDownClosed", autoQ, EventArgs.Empty);
        Assert.Equal("Just One", Registry.GetValue(App.Key, "AutoQueue", ""));

        Queue("Paper Lanterns", true);
        // While the player is stopped, Play leaves it stopped and nothing is auto-queued.
        queue.Play();
        Assert.Equal(ITPlayerState.ITPlayerStateStopped, player.PlayerState);
        Assert.DoesNotContain(Tracks.Cast<plTrack>(), t => t._autoQueued);
        player.PlayPause();
        // Reaching the end of two tracks brings the queue to its last track. Gull Song, the only
        // track of Just One, is then appended as auto-queued.
        player.PlayerPosition = player.CurrentTrack.Duration;
        App.WaitFor(() => Current._track != "Kite Weather");
        player.PlayerPosition = player.CurrentTrack.Duration;
        Assert.True(App.WaitFor(() => Tracks.Cast<plTrack>().Any(t => t._autoQueued)));
        Assert.Equal("Gull Song", Tracks.Cast<plTrack>().Last()._track);

        // After switching auto-queue to an empty playlist, nothing more is added. When Gull Song
        // plays, the queue still holds the three album tracks plus Gull Song.
        player.CreatePlaylist("Nothing");
        App.Call(queue, "getAutoQueuePlaylists");
        autoQ.Text = "Nothing";
        App.Call(queue, "autoQ_DropDownClosed", autoQ, EventArgs.Empty);
        player.PlayerPosition = player.CurrentTrack.Duration;
        Assert.True(App.WaitFor(() => Current._track == "Gull Song"));
        App.Pump(300);
        Assert.Equal(4, Tracks.Count);
    }

    [Fact]
    public void PlaylistsAreSavedLoadedAndRestored()
    {
        Queue("Paper Lanterns", true);
        Queue("Harbour Lights", true);
        // SavePlaylist and LoadPlaylist take both a bare name and a full path, and each round trip
        // keeps all 8 tracks (3 + 5).
        queue.SavePlaylist("Mix");
        queue.ClearPlaylist();
        queue.LoadPlaylist("Mix");
        Assert.Equal(8, Tracks.Count);
        string elsewhere = Path.Combine(Path.GetTempPath(), "Elsewhere.pls");
        queue.SavePlaylist(elsewhere);
        queue.ClearPlaylist();
        queue.LoadPlaylist(elsewhere);
        Assert.Equal(8, Tracks.Count);

        // Restore Last Playlist is expected to bring back the three Paper Lanterns tracks in
        // order.
        App.Get<ToolStripMenuItem>(queue, "restoreLastPlaylistToolStripMenuItem").PerformClick();
        Assert.Equal(new[] { "Kite Weather", "Paper Lanterns", "Last Ferry Home" }, Names);
    }

    [Fact]
    public void OnExitTheRestOfTheQueueIsHandedToThePlayer()
    {
        Queue("Harbour Lights", true);
        // While the program runs, the player holds two queued tracks. Closing the form hands over
        // all 5.
        Assert.Equal(2, PlayerQueue.Count);
        form.Close();
        Assert.Equal(5, PlayerQueue.Count);
    }

    [Fact]
    public void ARatingChangedInTheProgramShowsInTheQueue()
    {
        Queue("Harbour Lights", true);
        // Waits until the now-playing label shows the first track, so that F2 acts on it and sets
        // it to 2 stars in the queue.
        App.WaitFor(() => App.Find<Label>(form, "txt_song").Text == "Low Tide Hymn");
        App.Call(form, "Form1_KeyUp", form, new KeyEventArgs(Keys.F2));
        Assert.Equal(2.0, ((plTrack)Tracks[0])._stars);
    }
}
