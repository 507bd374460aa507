/*
 * Drives the main album-browser window end to end through the App helper, which starts the form,
 * finds controls by name, calls private handlers by name, pumps messages and collects dialog
 * texts. The constructor gives each test a fresh form, and Dispose closes every form still open,
 * including detail popups and theme editors a test left behind. Tests check what a user would see:
 * the page title, status text, album tiles and their playlists, menu check marks and window
 * bounds. The exit test replaces the form with a second start that keeps settings, so Dispose then
 * closes that second instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CustomControlLibrary;
using FlavourWinLib;
using iTunesAlbumBrowser;
using iTunesLibraryParser;
using Microsoft.Win32;
using Xunit;

public class MainFormTests : IDisposable
{
    /// <summary>
    /// Reassigned by the exit test when it restarts the application, so it always refers to the
    /// live main window.
    /// </summary>
    MainForm form;

    public MainFormTests()
    {
        // Runs before the start so the new form loads no favourites saved by an earlier test;
        // File.Delete does not throw when the file is absent.
        File.Delete(App.Base + "\\" + Environment.UserName + "_Tags.xml");
        form = App.Start();
    }

    public void Dispose()
    {
        // Snapshot with ToArray first, because closing a form removes it from
        // Application.OpenForms and the live collection cannot be changed while it is enumerated.
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            f.Close();
    }

    /// <summary>
    /// Depth-first walk that yields a control's own text before its children's, so a name can be
    /// found in a popup however deeply its labels are nested.
    /// </summary>
    static IEnumerable<string> Texts(Control c)
    {
        yield return c.Text;
        foreach (Control child in c.Controls)
            foreach (string t in Texts(child))
                yield return t;
    }

    /// <summary>
    /// Reads labels such as "Page 1 of ..." when paging, or a shortcut group and its count such as
    /// "2000s (2)".
    /// </summary>
    string PageTitle { get { return App.Find<Label>(form, "pageTitle").Text; } }

    [Fact]
    public void StartShowsTheLibrarysAlbumsUpToTheTrialsTwenty()
    {
        List<AlbumControl> albums = App.Albums(form);
        Assert.Equal(20, albums.Count);
        Assert.Equal(new[] { "Summer Roads: Indie Drive", "Paper Lanterns", "Harbour Lights" }, albums.Take(3).Select(a => a.PlayList.Name));
        Assert.Contains("Trial version limited to 20 albums", App.Status(form));
        // Tiles are hosted in the inner panel, not in pagedPanel itself.
        Assert.Same(App.Find<Panel>(form, "pagedPanelInner"), albums[0].Parent);
    }

    [Fact]
    public void TheLineScanOfTheLibraryReadsValuesInCharacterData()
    {
        string file = App.Base + "cdata.xml";
        // A tiny plist whose Artist and Genre values sit in CDATA; the genre holds a raw
        // ampersand, which only CDATA allows unescaped.
        File.WriteAllText(file, "<plist><dict>\n<key>Tracks</key><dict>\n<key>118</key><dict>\n<key>Track ID</key><integer>118</integer>\n" +
            "<key>Name</key><string>Hey Jude</string>\n<key>Artist</key><string><![CDATA[The Beatles]]></string>\n" +
            "<key>Genre</key><string><![CDATA[Rock & Roll]]></string>\n<key>Location</key><string>file://localhost/C:/a.mp3</string>\n</dict>\n</dict>\n</dict></plist>");
        LibraryParser parser = new LibraryParser(file);
        parser.ParseLibraryLines(1);
        // Tracks are keyed by their Track ID as a string.
        Track t = (Track)parser._tracks["118"];
        Assert.Equal("The Beatles", t.Artist);
        Assert.Equal("Rock & Roll", t.Genre);
    }

    [Fact]
    public void PagesTurnByButtonsKeysLinksAndTheWheel()
    {
        Assert.StartsWith("Page 1 of ", PageTitle);
        App.Find<ExtendedButton>(form, "nextPage").PerformClick();
        Assert.StartsWith("Page 2 of ", PageTitle);
        // PageUp is delivered through the form's key-up handler, turning page 2 back to page 1.
        App.Call(form, "Form1_KeyUp", form, new KeyEventArgs(Keys.PageUp));
        Assert.StartsWith("Page 1 of ", PageTitle);
        LinkLabel page3 = App.Find<FlowLayoutPanel>(form, "pageLinkPanel").Controls.OfType<LinkLabel>().First(l => l.Text == "3");
        // Clicking the page link labelled "3" jumps straight to page 3.
        App.Call(form, "l_MouseClick", page3, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        Assert.StartsWith("Page 3 of ", PageTitle);

        Panel paged = App.Find<Panel>(form, "pagedPanel");
        // The wheel is fed with the pointer over the centre of the paged panel.
        Cursor.Position = paged.PointToScreen(new Point(paged.Width / 2, paged.Height / 2));
        App.Call(form, "Form1_MouseWheel", form, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
        // The page change is only read after 700 ms of pumped messages; a positive delta of 120
        // moves back one page, from 3 to 2.
        App.Pump(700);
        Assert.StartsWith("Page 2 of ", PageTitle);
    }

    [Fact]
    public void ShortcutLinksShowTheirAlbums()
    {
        App.Find<iTunesRadioButton>(form, "rbYear").Checked = true;
        FlowLayoutPanel links = App.Find<FlowLayoutPanel>(form, "linkPanel");
        // Grouping by year gives decade links newest first, followed by "<All>".
        Assert.Equal(new[] { "2010s", "2000s", "1990s", "1980s", "<All>" }, links.Controls.Cast<Control>().Select(l => l.Text));
        // Index 1 is the "2000s" link, which holds two albums.
        App.Call(form, "s_MouseClick", links.Controls[1], new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        Assert.Equal("2000s (2)", PageTitle);
        Assert.Equal(new[] { "Harbour Lights", "Filler Album 20" }, App.Find<Panel>(form, "pagedPanelInner").Controls.OfType<AlbumControl>().Select(a => a.PlayList.Name));
    }

    [Fact]
    public void ArrangementSortDisplayAndSizeReplot()
    {
        App.Find<iTunesRadioButton>(form, "rbArtistView").Checked = true;
        // Artist arrangement turns every tile into an artist playlist.
        Assert.All(App.Albums(form), a => Assert.Equal(Playlist.PlaylistClass.Artist, a.PlayList.Class));
        App.Find<iTunesRadioButton>(form, "rbGenreView").Checked = true;
        Assert.Equal(new[] { "Folk", "Rock" }, App.Albums(form).Select(a => a.PlayList.Name).OrderBy(n => n));
        App.Find<iTunesRadioButton>(form, "rbAlbumView").Checked = true;

        App.Find<iTunesRadioButton>(form, "rbYear").Checked = true;
        Assert.Equal("Summer Roads: Indie Drive", App.Albums(form).First().PlayList.Name);
        App.Find<iTunesRadioButton>(form, "rbAlbum").Checked = true;
        Assert.StartsWith("Filler Album", App.Albums(form).First().PlayList.Name);

        int coverWidth = App.Albums(form).First().Width;
        App.Find<iTunesRadioButton>(form, "rbSpine").Checked = true;
        // atype is static, so the display mode is shared by every tile at once.
        Assert.Equal(AlbumControl.AlbumControlType.Spine, AlbumControl.atype);
        App.Find<iTunesRadioButton>(form, "rbCover").Checked = true;
        // Large size is chosen by a click, and the tile must come out wider than the cover width
        // taken at the default size.
        App.Find<iTunesRadioButton>(form, "rbLarge").PerformClick();
        Assert.True(App.Albums(form).First().Width > coverWidth);
    }

    [Fact]
    public void TheTextAndPresetFiltersNarrowTheAlbums()
    {
        TextBox filter = App.Find<TextBox>(form, "filterText");
        filter.Text = "gulls";
        // Filtering runs on Validated rather than per keystroke, so the handler is called directly
        // after setting the text; "gulls" matches the artist of two albums.
        App.Call(form, "filterText_Validated", filter, EventArgs.Empty);
        Assert.Equal(new[] { "Harbour Lights", "Paper Lanterns" }, App.Albums(form).Select(a => a.PlayList.Name).OrderBy(n => n));

        ComboBox presets = App.Find<ComboBox>(form, "filterPresets");
        // Preset items are data rows with a "Label" column; choosing one copies its label into the
        // filter box and refilters.
        presets.SelectedIndex = presets.Items.Cast<System.Data.DataRowView>().ToList().FindIndex(r => (string)r["Label"] == "Indie");
        Assert.Equal("Indie", filter.Text);
        Assert.Equal("Summer Roads: Indie Drive", App.Albums(form).Single().PlayList.Name);
    }

    [Fact]
    public void ClickingAnAlbumOpensItsTrackList()
    {
        AlbumControl harbour = App.Albums(form).First(a => a.PlayList.Name == "Harbour Lights");
        // A left click inside the tile opens its AlbumDetail popup; Single fails if none or more
        // than one is open.
        App.Call(harbour, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, harbour.Width / 2, harbour.Width / 3, 0));
        Form detail = Application.OpenForms.OfType<AlbumDetail>().Single();
        Assert.Contains("Low Tide Hymn", Texts(detail));
        Assert.Contains("The Wandering Gulls", Texts(detail));
    }

    [Fact]
    public void StarsInTheTrackListRateATrackAndLeavingTheListClosesIt()
    {
        AlbumControl roads = App.Albums(form).First(a => a.PlayList.Name == "Summer Roads: Indie Drive");
        App.Call(roads, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, roads.Width / 2, roads.Width / 3, 0));
        AlbumDetail detail = Application.OpenForms.OfType<AlbumDetail>().Single();
        Control[] rows = App.Get<Panel>(detail, "trackPanel").Controls.Cast<Control>().ToArray();
        // Star labels are told apart from other labels in a row by a top padding of 2, and each
        // carries its Track in Tag.
        Label stars = rows.SelectMany(r => r.Controls.OfType<Label>()).Single(l => l.Padding.Top == 2 && ((Track)l.Tag).Name == "Sparks & Embers");
        // A click at x 1 clears the rating to 0.
        App.Call(detail, "s_MouseClick", stars, new MouseEventArgs(MouseButtons.Left, 1, 1, 5, 0));
        Assert.Equal(0, ((Track)stars.Tag).Rating);
        // A click at x 16 sets 40, two stars on the 0–100 scale of 20 per star.
        App.Call(detail, "s_MouseClick", stars, new MouseEventArgs(MouseButtons.Left, 1, 16, 5, 0));
        Assert.Equal(40, ((Track)stars.Tag).Rating);

        // The pointer is moved outside the popup first so the leave handler sees it gone and
        // closes the popup, disposing every row with it.
        Cursor.Position = new Point(detail.Right + 50, detail.Bottom + 50);
        App.Call(detail, "genericMouseLeave", detail, EventArgs.Empty);
        Assert.True(detail.IsDisposed);
        Assert.All(rows, r => Assert.True(r.IsDisposed));
    }

    [Fact]
    public void TheThemesMenuListsSwitchesAndEditsThemes()
    {
        ToolStripMenuItem themes = App.Menu(form, "Themes");
        // At start the first theme item, the default, is checked.
        Assert.True(((ToolStripMenuItem)themes.DropDownItems[0]).Checked);
        themes.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Create New Theme").PerformClick();
        Assert.Equal("New Theme", Flavour.FlavourDesc);
        Assert.True(themes.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "New Theme").Checked);

        themes.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Edit").PerformClick();
        PropertyForm editor = Application.OpenForms.OfType<PropertyForm>().Single();
        // Opening the editor resizes the main window to 800×650.
        Assert.Equal(new Size(800, 650), form.Size);
        editor.miSave.PerformClick();
        Assert.True(editor.IsDisposed);

        themes.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "XP Blue (Default)").PerformClick();
        // Choosing the default theme clears the theme description to an empty string.
        Assert.Equal("", Flavour.FlavourDesc);
    }

    /// <summary>
    /// Creates a theme, opens its editor and returns it; Single throws unless exactly one editor is
    /// open.
    /// </summary>
    PropertyForm EditNewTheme()
    {
        ToolStripMenuItem themes = App.Menu(form, "Themes");
        themes.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Create New Theme").PerformClick();
        themes.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Edit").PerformClick();
        return Application.OpenForms.OfType<PropertyForm>().Single();
    }

    [Fact]
    public void CancellingTheThemeEditorLeavesTheWindowAndItsButtonsInPlace()
    {
        PropertyForm editor = EditNewTheme();
        Rectangle window = form.Bounds;
        Control max = App.Find<Control>(form, "max");
        Point maxAt = max.Location;
        // Cancelling must put back the window bounds and the maximise button's position exactly as
        // they were before.
        editor.miCancel.PerformClick();
        Assert.Equal(window, form.Bounds);
        Assert.Equal(maxAt, max.Location);
    }

    [Fact]
    public void TheThemeEditorsNameBoxKeepsItsRoom()
    {
        Assert.Equal(120, EditNewTheme().themeName.TextBox.Width);
    }

    [Fact]
    public void TheWindowMaximisesMovesAndResizesByItsOwnControls()
    {
        // The window is first set to 900×700 so the resize target of 850×650 lies inside it.
        form.Size = new Size(900, 700);
        Point start = form.Location;
        App.Call(form, "movePanel_MouseDown", form, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
        App.Call(form, "movePanel_MouseMove", form, new MouseEventArgs(MouseButtons.Left, 0, 30, 25, 0));
        App.Call(form, "movePanel_MouseUp", form, new MouseEventArgs(MouseButtons.Left, 1, 30, 25, 0));
        // Dragging from (10,10) to (30,25) moves the window by the difference, 20 across and 15
        // down.
        Assert.Equal(new Point(start.X + 20, start.Y + 15), form.Location);

        Control grip = form.Controls["pictureBox1"];
        // The grip handlers work from Cursor.Position rather than the event coordinates (all zero
        // here), so the pointer set 850,650 from the top-left yields an 850×650 window.
        Cursor.Position = new Point(form.Left + 850, form.Top + 650);
        App.Call(form, "pictureBox1_MouseDown", grip, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        App.Call(form, "pictureBox1_MouseMove", grip, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
        App.Call(form, "pictureBox1_MouseUp", grip, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        Assert.Equal(new Size(850, 650), form.Size);

        App.Call(form, "max_MouseClick", form, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        // The first maximise click fills the working area; the second restores the size from
        // before.
        Assert.Equal(Screen.GetWorkingArea(form).Size, form.Size);
        App.Call(form, "max_MouseClick", form, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        Assert.Equal(new Size(850, 650), form.Size);
    }

    [Fact]
    public void ExitSavesTheViewAndTagsAndTheNextStartRestoresThem()
    {
        App.Find<iTunesRadioButton>(form, "rbAlbum").Checked = true;
        App.Find<iTunesRadioButton>(form, "rbSmall").PerformClick();
        form.Size = new Size(880, 640);
        // A favourite added straight to the data table must be written out by Exit and found again
        // after the restart.
        form._favourites._Favourites.AddFavouritesRow("The Wandering Gulls", "Harbour Lights");
        App.Menu(form, "Exit").PerformClick();
        Assert.True(form.IsDisposed);

        // keepSettings starts again without clearing what the first instance saved.
        form = App.Start(keepSettings: true);
        Assert.True(App.Find<iTunesRadioButton>(form, "rbAlbum").Checked);
        Assert.True(App.Find<iTunesRadioButton>(form, "rbSmall").Checked);
        Assert.Equal(new Size(880, 640), form.Size);
        Assert.NotNull(form._favourites._Favourites.FindByArtistAlbum("The Wandering Gulls", "Harbour Lights"));
    }

    [Fact]
    public void TheTrialStaysInForce()
    {
        // The callback claims only the licence dialog by returning true; its button clicks are
        // queued with BeginInvoke so they run once the modal loop is pumping.
        List<string> seen = App.Dialogs(() => App.Menu(form, "Enter Licence Key...").PerformClick(), dialog =>
        {
            if (!(dialog is LicenseKey))
                return false;
            Button ok = dialog.Controls.OfType<Button>().First(b => b.Text == "OK");
            dialog.BeginInvoke((Action)(() =>
            {
                // OK with an empty key gives the "Please enter" message, then an invalid key gives
                // "not valid", and the dialog is closed by hand.
                ok.PerformClick();
                App.Find<TextBox>(dialog, "key").Text = "ABCD-1234";
                ok.PerformClick();
                dialog.Close();
            }));
            return true;
        });
        Assert.Contains(seen, s => s.Contains("Please enter"));
        Assert.Contains(seen, s => s.Contains("not valid"));
        Assert.False(Program.Licenced);

        seen = App.Dialogs(() => App.Menu(form, "About").PerformClick());
        Assert.Contains("Trial Version", seen.Single());

        App.Menu(form, "Purchase").PerformClick();
        // Purchase writes a local buynow.html that embeds the machine fingerprint.
        Assert.Contains(Program.NewMachineFingerPrint, File.ReadAllText(App.Base + "buynow.html"));
    }
}
