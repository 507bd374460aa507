/*
 * Runs MainForm against a local WebServices.exe process, started under mono with a port and a
 * catalogue file. WebRequest's default proxy points at that process, so the program's web calls
 * reach it. Facts wait for covers, reviews, album pages or track-count files to appear under
 * App.Base, or answer the dialogs that App.Dialogs reports. Dispose closes all forms, stops the
 * player and kills the web process. The update fact restarts the process with another catalogue
 * and finally stops it to see the offline state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using iTunesAlbumBrowser;
using iTunesLib;
using Microsoft.Win32;
using Xunit;

/// <summary>Covers, reviews, track lists and the update check against the web stand-in.</summary>
public class WebTests : IDisposable
{
    /// <summary>
    /// The same port goes to the server and to the proxy, so both sides must agree on it.
    /// </summary>
    const int Port = 8798;
    MainForm form;
    Process web;

    public WebTests()
    {
        // TrackCounts.xml is deleted so that a test waiting for it sees a file written in this
        // run.
        File.Delete(App.Base + "/TrackCounts.xml");
        StartWeb(Path.Combine(App.Base, "catalogue.xml"));
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
    }

    public void Dispose()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            f.Close();
        new iTunesAppClass().Stop();
        StopWeb();
    }

    void StartWeb(string catalogue)
    {
        // Shell execute is off so that the server's standard output can be redirected.
        web = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(App.Base, "WebServices.exe") + "\" " + Port + " \"" + catalogue + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
        // Reading the first line blocks until the server prints it, so no request is made before
        // it is listening.
        Assert.StartsWith("Listening", web.StandardOutput.ReadLine());
        // The local copy ties the reader thread to this process, even after a later StartWeb
        // replaces web.
        Process server = web;
        // A background thread keeps draining the output so the server never blocks on a full pipe,
        // and it does not keep the test process alive.
        new Thread(() => server.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
    }

    void StopWeb()
    {
        // Kills the server only if it is still running, then waits for it to exit before another
        // can start on the same port.
        if (!web.HasExited)
            web.Kill();
        web.WaitForExit();
    }

    MainForm Start(bool autoLookup)
    {
        // With autoLookup true, the facts expect covers to be fetched without any command.
        form = App.Start(autoLookup);
        return form;
    }

    static string Cover(string name) { return App.Base + "Covers/" + name + ".jpg"; }

    [Fact]
    public void AlbumsWithoutACoverGetOneFromTheShopOrAreMarkedAsHavingNone()
    {
        Start(true);
        // Harbour Lights gets a cover file from the shop. On the next page the filler album is
        // expected to get a .xxx file instead, and the control's Artwork is set once the cover
        // loads.
        Assert.True(App.WaitFor(() => File.Exists(Cover("The Wandering Gulls - Harbour Lights")), 20000));
        App.Find<CustomControlLibrary.ExtendedButton>(form, "nextPage").PerformClick();
        Assert.True(App.WaitFor(() => File.Exists(App.Base + "Covers/Filler Band 20 - Filler Album 20.xxx"), 20000));
        AlbumControl harbour = App.Albums(form).First(a => a.PlayList.Name == "Harbour Lights");
        Assert.True(App.WaitFor(() => harbour.Artwork != null));
    }

    [Fact]
    public void OptionsFetchesTheMissingCoversNow()
    {
        Start(false);
        App.Dialogs(() => App.Menu(form, "Options...").PerformClick(), dialog =>
        {
            if (!(dialog is Options))
                return false;
            // The click is posted with BeginInvoke, so it runs inside the dialog's message loop
            // after the callback has returned.
            dialog.BeginInvoke((Action)(() => dialog.Controls.OfType<Button>().First(b => b.Text == "Get Missing Covers").PerformClick()));
            return true;
        });
        Assert.True(File.Exists(Cover("Wandering Gulls - Paper Lanterns")));
        // The colon in the album name appears as an underscore in the file name.
        Assert.True(File.Exists(Cover("Summer Roads_ Indie Drive")));
    }

    [Fact]
    public void FromWebOffersTheShopsImagesAndSetsTheChosenOne()
    {
        Start(false);
        AlbumControl harbour = App.Albums(form).First(a => a.PlayList.Name == "Harbour Lights");
        int offered = 0;
        App.Dialogs(() =>
        {
            // The opening handler runs first, then srcControl is set to the album directly rather
            // than by showing the menu over the control.
            App.Call(form, "acMenu_Opening", App.Get<ContextMenuStrip>(form, "acMenu"), new System.ComponentModel.CancelEventArgs());
            App.Set(form, "srcControl", harbour);
            App.Call(form, "fromWebToolStripMenuItem_Click", form, EventArgs.Empty);
        }, dialog =>
        {
            if (!(dialog is ChooseCover))
                return false;
            PictureBox[] thumbs = dialog.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<PictureBox>().ToArray();
            offered = thumbs.Length;
            // Clicking the third of the three thumbnails makes it the album's cover.
            dialog.BeginInvoke((Action)(() => App.Call(thumbs[2], "OnClick", EventArgs.Empty)));
            return true;
        });
        Assert.Equal(3, offered);
        Assert.True(File.Exists(Cover("The Wandering Gulls - Harbour Lights")));
    }

    [Fact]
    public void ReviewsAndTrackListsOfThePlayingAlbumAreShownAndSaved()
    {
        // Lyrics is turned on for this test and back off at its end.
        Registry.SetValue(App.Key, "Lyrics", "true");
        Start(false);
        form.playAlbum(App.Albums(form).First(a => a.PlayList.Name == "Harbour Lights"), false);
        string review = App.Base + "Reviews/The Wandering Gulls - Harbour Lights.html";
        string album = App.Base + "Albums/The Wandering Gulls - Harbour Lights.html";
        Assert.True(App.WaitFor(() => File.Exists(album) && File.Exists(review), 20000));
        Assert.Contains("Every song sounds like the sea", File.ReadAllText(review));
        // The ampersands in the review are written as &amp; in the saved HTML.
        Assert.Contains("chapel &amp; boathouse", File.ReadAllText(review));
        Assert.Contains("tea &amp; toast", File.ReadAllText(review));
        string details = File.ReadAllText(album);
        Assert.Contains("Fog Bell", details);
        Assert.Contains("Paper Lanterns", details);
        Assert.Contains("Folk for rainy days", details);
        Assert.True(App.Find<WebBrowser>(form, "albumPage").Visible);
        CustomControlLibrary.iTunesRadioButton reviews = App.Find<CustomControlLibrary.iTunesRadioButton>(form, "npReviews");
        // The reviews button becomes enabled once the review is ready, and checking it shows
        // reviewText.
        Assert.True(App.WaitFor(() => reviews.Enabled));
        reviews.Checked = true;
        Assert.True(App.Find<WebBrowser>(form, "reviewText").Visible);
        Registry.SetValue(App.Key, "Lyrics", "false");
    }

    [Fact]
    public void TheShopsTrackCountIsOfferedForTheAlbum()
    {
        Registry.SetValue(App.Key, "Lyrics", "true");
        Registry.SetValue(App.Key, "CheckTrackCount", "true");
        Start(false);
        iTunesLibraryParser.Playlist harbour = App.Albums(form).First(a => a.PlayList.Name == "Harbour Lights").PlayList;
        var seen = App.Dialogs(() =>
        {
            form.playAlbum(harbour, false);
            App.WaitFor(() => File.Exists(App.Base + "/TrackCounts.xml"), 20000);
        }, dialog =>
        {
            // Ampersands are stripped because a button's text may carry a mnemonic marker, such as
            // "&Yes".
            Button yes = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
            if (yes == null)
                return false;
            dialog.BeginInvoke((Action)(() => yes.PerformClick()));
            return true;
        });
        Assert.Contains(seen, s => s.Contains("Change the album track count for The Wandering Gulls/Harbour Lights to 6"));
        // Answering Yes accepts the shop's count, so the playlist's AbsoluteMaxTracks becomes 6.
        Assert.Equal(6, harbour.AbsoluteMaxTracks);
        Registry.SetValue(App.Key, "Lyrics", "false");
        Registry.SetValue(App.Key, "CheckTrackCount", "false");
    }

    [Fact]
    public void OptionsChecksEveryAlbumsTrackCountWithTheShop()
    {
        Start(false);
        var seen = App.Dialogs(() => App.Menu(form, "Options...").PerformClick(), dialog =>
            dialog is Options ? App.Answer(dialog, "Check Track Counts") : App.Answer(dialog, "Yes"));
        Assert.Equal(1, seen.Count(s => s.Contains("Change the album track count")));
        Assert.Equal(6, App.Albums(form).First(a => a.PlayList.Name == "Harbour Lights").PlayList.AbsoluteMaxTracks);
        Assert.Contains("Changed Track Counts for 1 Albums", App.Status(form));
    }

    [Fact]
    public void CheckForUpdatesTellsOfANewerVersionOrThatThisOneIsUpToDate()
    {
        Start(false);
        // The connected label's tooltip shows whether the last web call reached the server.
        ToolStripStatusLabel connected = (ToolStripStatusLabel)App.Find<StatusStrip>(form, "statusStrip1").Items["connected"];
        var seen = App.Dialogs(() => App.Menu(form, "Check for Updates").PerformClick());
        Assert.Contains("Version 2.0 of iTunes Album Browser is available", seen.Single());
        Assert.Equal("Connected to Internet", connected.ToolTipText);

        StopWeb();
        string current = App.Base + "/current.xml";
        // A copy of the catalogue with version 2.0 replaced by the running version makes the
        // server report no newer release.
        File.WriteAllText(current, File.ReadAllText(Path.Combine(App.Base, "catalogue.xml")).Replace("version=\"2.0\"", "version=\"" + Program.Version + "\""));
        StartWeb(current);
        seen = App.Dialogs(() => App.Menu(form, "Check for Updates").PerformClick());
        Assert.Contains("Version " + Program.Version + " is up to date.", seen.Single());

        StopWeb();
        // With the server stopped, the check fails and the tooltip turns to not connected.
        App.Menu(form, "Check for Updates").PerformClick();
        Assert.Equal("NOT Connected to Internet", connected.ToolTipText);
    }
}
