/*
 * Drives the Options dialog of a freshly started MainForm and checks what its commands leave
 * behind. Each fact gets its own form from the constructor, and Dispose closes every open form.
 * The Options helper opens the dialog from the menu, lets a test edit its controls, presses one
 * button and answers any "Simulation Results" box. It returns the dialog texts that App.Dialogs
 * collects. The facts then check the registry, the form's layout and properties, the iTunes
 * library reached through iTunesAppClass, and the status text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using iTunesAlbumBrowser;
using iTunesLib;
using Microsoft.Win32;
using Xunit;

/// <summary>The Options dialog and the maintenance commands it starts.</summary>
public class OptionsTests : IDisposable
{
    MainForm form;
    iTunesAppClass player = new iTunesAppClass();

    public OptionsTests()
    {
        // The backup drive is written before App.Start, so the value is already in the registry
        // when the form starts.
        Registry.SetValue(App.Key, "BackupDrive", App.Base + "backup");
        form = App.Start();
    }

    public void Dispose()
    {
        // ToArray copies the collection first, because closing a form removes it from
        // Application.OpenForms while the loop runs.
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            f.Close();
    }

    /// <summary>Opens Options, lets change edit it, presses button and answers a simulation with answer.</summary>
    List<string> Options(string button, Action<Form> change = null, string answer = "No")
    {
        // The callback returns true only for a dialog it handled. Options gets its edits and its
        // button, a simulation box gets answer, and any other dialog yields false.
        return App.Dialogs(() => App.Menu(form, "Options...").PerformClick(), dialog =>
        {
            if (dialog is Options)
            {
                if (change != null)
                    change(dialog);
                return App.Answer(dialog, button);
            }
            return dialog.Text == "Simulation Results" && App.Answer(dialog, answer);
        });
    }

    [Fact]
    public void OptionsAreSavedAndApplied()
    {
        Options("OK", d =>
        {
            ((CheckBox)d.Controls["PlaylistLeft"]).Checked = false;
            ((CheckBox)d.Controls["PlayNow"]).Checked = false;
            ((CheckBox)d.Controls["GetLargeArtwork"]).Checked = false;
            // With Page set to "0", the test expects pageHeader to be hidden.
            d.Controls["Page"].Text = "0";
        });
        Assert.Equal("false", Registry.GetValue(App.Key, "PlaylistLeft", ""));
        // Unticking PlaylistLeft is expected to move playlistFrame into rightPanel.
        Assert.Same(form.Controls.Find("rightPanel", true)[0], form.Controls.Find("playlistFrame", true)[0].Parent);
        Assert.False(form.Controls.Find("pageHeader", true)[0].Visible);
        Assert.False(form.PlayAlbumNow);
        Assert.False(MainForm.GetLargeArtwork);

        // Cancel must discard the ticked PlayNow, so PlayAlbumNow stays false.
        Options("Cancel", d => ((CheckBox)d.Controls["PlayNow"]).Checked = true);
        Assert.False(form.PlayAlbumNow);
        // Puts PlayNow and GetLargeArtwork back on in the registry, so later tests start with them
        // set.
        Registry.SetValue(App.Key, "PlayNow", "true");
        Registry.SetValue(App.Key, "GetLargeArtwork", "true");
    }

    [Fact]
    public void RelinkFindsTracksMovedToTheBackupDriveAfterASimulation()
    {
        string moved = App.Base + "backup\\Music Archive/Moved/Moved Song.mp3";
        Directory.CreateDirectory(App.Base + "backup/Music Archive/Moved");
        File.WriteAllText(moved, "");
        // Answering "Yes" to the simulation box runs the relink for real after the dry run. That
        // is why both the "Would relink" and the "Relinked" messages appear.
        List<string> seen = Options("Relink Tracks", null, "Yes");
        Assert.Contains(seen, s => s.Contains("Would relink 1 Track(s)"));
        Assert.Contains(seen, s => s.Contains("Relinked 1 Track(s)"));
        IITTrackCollection found = player.LibraryPlaylist.Search("Moved Song", ITPlaylistSearchField.ITPlaylistSearchFieldAll);
        Assert.Equal(1, found.Count);
        // iTunes collections are indexed from 1, so found[1] is the single match. The track keeps
        // its rating after being relinked.
        Assert.Equal(moved, ((IITFileOrCDTrack)found[1]).Location);
        Assert.Equal(80, found[1].Rating);
    }

    [Fact]
    public void OrganiseReportsWhatItWouldArchive()
    {
        // The answer defaults to "No", so Organise only simulates and the track is still in the
        // library afterwards.
        List<string> seen = Options("Organise");
        Assert.Contains(seen, s => s.Contains("Would move 1 Track(s)"));
        Assert.NotNull(player.LibraryPlaylist.Search("Streetlamp Waltz", ITPlaylistSearchField.ITPlaylistSearchFieldAll));
    }

    [Fact]
    public void CoversArePushedIntoThePlayer()
    {
        // A blank 40x40 bitmap saved under the artist - album name in Covers gives Harbour Lights
        // a cover to push.
        using (Bitmap cover = new Bitmap(40, 40))
            cover.Save(App.Base + "Covers/The Wandering Gulls - Harbour Lights.jpg");
        Options("Push Covers to iTunes");
        Assert.Equal(1, player.LibraryPlaylist.Search("Low Tide Hymn", ITPlaylistSearchField.ITPlaylistSearchFieldAll)[1].Artwork.Count);
        Assert.Contains("(5 pushed to iTunes)", App.Status(form));
        File.Delete(App.Base + "Covers/The Wandering Gulls - Harbour Lights.jpg");
    }

    [Fact]
    public void RefreshParsesTheLibraryAgainWithoutRepeatingThePresets()
    {
        // Refresh must rebuild the album controls, so index 0 becomes a new object, without adding
        // the filter presets a second time. The form is expected to show 20 album controls
        // afterwards.
        ComboBox presets = App.Find<ComboBox>(form, "filterPresets");
        int count = presets.Items.Count;
        AlbumControl before = App.Albums(form)[0];
        App.Menu(form, "Refresh").PerformClick();
        Assert.Equal(count, presets.Items.Count);
        Assert.NotSame(before, App.Albums(form)[0]);
        Assert.Equal(20, App.Albums(form).Count);
    }
}
