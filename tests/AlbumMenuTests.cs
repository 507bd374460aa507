/*
 * Exercises the album tiles of the program's main window through the App helpers. Each test gets a
 * MainForm from the constructor, which first turns the Admin setting on, removes the per-user tags
 * file and writes a 50 by 50 picture. Tests act on tiles through their context menu, the form's
 * handlers or its menu bar, then check cover files, media files, the player's library and the form
 * itself. Menu wraps each click in App.Dialogs, so any dialog an item opens is answered by the
 * test or closed. Dispose closes every open window and turns Admin off.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using iTunesAlbumBrowser;
using iTunesLib;
using iTunesLibraryParser;
using Microsoft.Win32;
using Xunit;

/// <summary>The album tiles' context menu, drops on a tile, and links.</summary>
public class AlbumMenuTests : IDisposable
{
    MainForm form;
    iTunesAppClass player = new iTunesAppClass();
    static readonly string Picture = App.Base + "/picture.png";

    public AlbumMenuTests()
    {
        Registry.SetValue(App.Key, "Admin", "true");
        // Removing the tags file named after the Windows user means each test starts with no
        // tagged albums, so tags from an earlier test cannot change the five-track count below.
        File.Delete(App.Base + "\\" + Environment.UserName + "_Tags.xml");
        using (Bitmap picture = new Bitmap(50, 50))
            picture.Save(Picture);
        form = App.Start();
    }

    public void Dispose()
    {
        // OpenForms shrinks as forms close, so it is copied to an array before the loop.
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            f.Close();
        Registry.SetValue(App.Key, "Admin", "false");
    }

    AlbumControl Album(string name) { return App.Albums(form).First(a => a.PlayList.Name == name); }
    static string Cover(string name) { return App.Base + "Covers/" + name; }
    /// <summary>
    /// Search can return several tracks; [1] takes the first, because the player's collections are
    /// indexed from 1.
    /// </summary>
    IITTrack PlayerTrack(string name) { return player.LibraryPlaylist.Search(name, ITPlaylistSearchField.ITPlaylistSearchFieldAll)[1]; }

    /// <summary>Opens the album menu on the tile, as a right click does, and picks an item.</summary>
    ToolStripMenuItem Menu(string item, AlbumControl on, Func<Form, bool> dialogs = null)
    {
        // SetSourceControl is run through reflection so the menu treats the tile as the control it
        // was opened on, as a right click would, before the menu is shown at (5, 5) on that tile.
        ContextMenuStrip menu = App.Get<ContextMenuStrip>(form, "acMenu");
        App.Call(menu, "SetSourceControl", on);
        menu.Show(on, new Point(5, 5));
        // Item text is matched as written, with no ampersands removed, so callers pass "Clear &&
        // Refresh" with the ampersand doubled.
        ToolStripMenuItem picked = App.Items(menu.Items).First(i => i.Text == item);
        App.Dialogs(() => picked.PerformClick(), dialogs);
        menu.Close();
        return picked;
    }

    [Fact]
    public void CoversComeFromAFileOrADropAndAreClearedOrRefreshed()
    {
        Menu("From File...", Album("Paper Lanterns"), dialog =>
        {
            Control[] all = dialog.Controls.Cast<Control>().ToArray();
            all.OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = Picture;
            return App.Answer(dialog, "Open");
        });
        Assert.True(File.Exists(Cover("Wandering Gulls - Paper Lanterns.jpg")));

        Menu("Clear (No Cover)", Album("Paper Lanterns"));
        Assert.False(File.Exists(Cover("Wandering Gulls - Paper Lanterns.jpg")));
        // Clearing removes the .jpg but leaves a file of the same name with the .xxx extension,
        // and Clear && Refresh removes that one as well.
        Assert.True(File.Exists(Cover("Wandering Gulls - Paper Lanterns.xxx")));
        Menu("Clear && Refresh", Album("Paper Lanterns"));
        Assert.False(File.Exists(Cover("Wandering Gulls - Paper Lanterns.xxx")));

        AlbumControl harbour = Album("Harbour Lights");
        // The drop handler is called directly, with the tile as sender and a file-drop payload
        // holding the picture path, so no real drag is needed.
        App.Call(form, "ac_DragDrop", harbour, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { Picture }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        Assert.True(File.Exists(Cover("The Wandering Gulls - Harbour Lights.jpg")));
        Assert.NotNull(new ArtworkManager().GetCover(harbour.PlayList, false, false));

        Menu("Import Album Art into iTunes", harbour);
        Assert.Equal(1, PlayerTrack("North Pier").Artwork.Count);
    }

    [Fact]
    public void TaggedAlbumsMakeAPlayerPlaylistAndAFilter()
    {
        // Menu returns the clicked item, and its Checked is expected to be false for Harbour
        // Lights here but true at the end. Paper Lanterns is tagged twice, and the test expects a
        // five-track playlist and a preset that shows Harbour Lights alone.
        Assert.False(Menu("Tag Album as Favourite", Album("Harbour Lights")).Checked);
        Menu("Tag Album as Favourite", Album("Paper Lanterns"));
        Menu("Tag Album as Favourite", Album("Paper Lanterns"));
        App.Menu(form, "Build \"iTAB Tagged Albums\" Playlist").PerformClick();
        Assert.Equal(5, player.LibrarySource.Playlists.get_ItemByName("iTAB Tagged Albums").Tracks.Count);

        ComboBox presets = App.Find<ComboBox>(form, "filterPresets");
        // Presets are bound as DataRowView items, so the index is found through their Label
        // column; setting SelectedIndex then narrows the tiles shown.
        presets.SelectedIndex = presets.Items.Cast<System.Data.DataRowView>().ToList().FindIndex(r => (string)r["Label"] == "Tagged Albums");
        Assert.Equal("Harbour Lights", App.Albums(form).Single().PlayList.Name);
        Assert.True(Menu("Tag Album as Favourite", Album("Harbour Lights")).Checked);
    }

    [Fact]
    public void PossibleCompilationsAreMarkedAndUnmarked()
    {
        ComboBox presets = App.Find<ComboBox>(form, "filterPresets");
        App.Dialogs(() => presets.SelectedIndex = presets.Items.Cast<System.Data.DataRowView>().ToList().FindIndex(r => (string)r["Label"] == "Possible Compilations"));
        AlbumControl late = App.Albums(form).Single();
        Assert.Equal("Late Night Sessions Vol. 2", late.PlayList.Name);
        ToolStripMenuItem mark = Menu("Mark as Compilation", late);
        Assert.Contains("Marked 7 tracks with compilation flag.", App.Status(form));
        Assert.True(PlayerTrack("Blue Hour").Compilation);
        Menu("Mark as Compilation", late);
        Assert.Contains("Unmarked 7 tracks", App.Status(form));
        Assert.False(PlayerTrack("Blue Hour").Compilation);
    }

    [Fact]
    public void HiddenAlbumsAreDisabledAndDeletedOrPrunedOnesLoseTheirFiles()
    {
        Menu("Hide Album (Uncheck Tracks in iTunes)", Album("Paper Lanterns"));
        Assert.False(PlayerTrack("Kite Weather").Enabled);
        Assert.DoesNotContain(App.Albums(form), a => a.PlayList.Name == "Paper Lanterns");

        string quiet = Path.Combine(App.Media, "Music/The Wandering Gulls/Harbour Lights/05 Harbour Lights.mp3");
        Assert.True(File.Exists(quiet));
        Menu("Prune", Album("Harbour Lights"), dialog => App.Answer(dialog, "Yes"));
        Assert.False(File.Exists(quiet));
        Assert.True(File.Exists(Path.Combine(App.Media, "Music/The Wandering Gulls/Harbour Lights/04 North Pier.mp3")));

        Menu("Delete Album", App.Albums(form).First(a => a.PlayList.Name.StartsWith("Filler")), dialog => App.Answer(dialog, "No"));
        // WriteLibrary writes one file for each of the twenty filler albums, so 19 files means the
        // first filler album's file was deleted even though the dialog was answered No.
        Assert.Equal(19, Directory.GetFiles(Path.Combine(App.Media, "Filler")).Length);
    }

    [Fact]
    public void AnAdministratorOverlaysASecondLibraryInTheAlbumDetail()
    {
        App.Menu(form, "Overlay Second Library...").PerformClick();
        Assert.NotNull(MainForm.secondLibrary);
        AlbumControl harbour = Album("Harbour Lights");
        App.Call(harbour, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, harbour.Width / 2, harbour.Width / 3, 0));
        AlbumDetail detail = Application.OpenForms.OfType<AlbumDetail>().Single();
        // The detail window is expected to hold the very Playlist object that the second library
        // keeps under the tile's playlist Id.
        Assert.Same(MainForm.secondLibrary._albums[harbour.PlayList.Id], App.Get<Playlist>(detail, "secondLibraryPlaylist"));
    }

    [Fact]
    public void LinksAndTheArtistWikiOpenInTheProgramsBrowser()
    {
        Registry.SetValue(App.Key, "OpenLinks", "true");
        App.Call(form, "GetOptions");
        App.Find<Label>(form, "txt_artist").Text = "Ruby Anselm";
        App.Call(form, "txt_artist_MouseDoubleClick", form, new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0));
        Panel web = App.Find<Panel>(form, "webPanel");
        // A child index of 0 puts the web panel at the front of its parent's z-order; pressing
        // closeWeb must move it back.
        Assert.Equal(0, web.Parent.Controls.GetChildIndex(web));
        App.Find<Button>(form, "closeWeb").PerformClick();
        Assert.NotEqual(0, web.Parent.Controls.GetChildIndex(web));
        Registry.SetValue(App.Key, "OpenLinks", "false");
    }
}
