/*
 * Tests the FlavourWinLib theme system against a small form. A theme is a folder under Themes in
 * the test directory holding, for each form name, an XML file of FlavourProperty rows that name an
 * item, a property and a value. SetFlavour or SwitchFlavour picks the current theme, a Config
 * built in the form's constructor applies it, and EnterConfigMode opens a PropertyForm editor
 * whose grid, control tree and menu items the tests drive. The constructor deletes Themes and
 * selects the empty flavour, and Dispose closes every open window, so each test starts without
 * saved themes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FlavourWinLib;
using Xunit;

public class FlavourTests : IDisposable
{
    static readonly string Themes = AppDomain.CurrentDomain.BaseDirectory + "Themes";

    class ThemedForm : Form
    {
        /// <summary>
        /// The components container owns the tool tip and the extender created in the constructor.
        /// </summary>
        public Container components = new Container();
        public Button btnOk = new Button { Name = "btnOk", Text = "OK", Location = new Point(10, 10), Size = new Size(75, 23), TabIndex = 0 };
        public Label lblTitle = new Label { Name = "lblTitle", Text = "Title", Location = new Point(10, 50), TabIndex = 1 };
        public Config config;

        /// <summary>build adds to the form before the editor's Config reads it.</summary>
        public ThemedForm(Action<ThemedForm> build = null)
        {
            // The theme file for this form is named after this Name, which is why ThemeFile looks
            // for TestForm.xml.
            Name = "TestForm";
            ClientSize = new Size(300, 200);
            ToolTip tip = new ToolTip(components);
            FlavourPropertiesExtender ext = new FlavourPropertiesExtender(components);
            Controls.Add(btnOk);
            Controls.Add(lblTitle);
            if (build != null)
                build(this);
            // Config is created last so it sees any controls that build added.
            config = new Config(this, ext);
        }
    }

    /// <summary>A main menu, a context menu, a list view column and a data grid column.</summary>
    static void MenusAndColumns(ThemedForm f)
    {
        f.Menu = new MainMenu(new[] { new MenuItem("File") });
        f.ContextMenu = new ContextMenu(new[] { new MenuItem("Copy") });
        ListView albums = new ListView { Name = "lvAlbums", View = View.Details, Location = new Point(10, 80), TabIndex = 2 };
        albums.Columns.Add("Artist", 80);
        DataGrid tracks = new DataGrid { Name = "dgTracks", Location = new Point(10, 130), TabIndex = 3 };
        DataGridTableStyle style = new DataGridTableStyle();
        style.GridColumnStyles.Add(new DataGridTextBoxColumn { MappingName = "Track", HeaderText = "Track", Width = 60 });
        tracks.TableStyles.Add(style);
        f.Controls.Add(albums);
        f.Controls.Add(tracks);
    }

    static TreeNode Node(TreeNodeCollection nodes, string key)
    {
        foreach (TreeNode n in nodes)
        {
            // Searches depth-first by Tag: the first node in tree order whose Tag equals key is
            // returned, and null means none was found.
            TreeNode found = (string)n.Tag == key ? n : Node(n.Nodes, key);
            if (found != null)
                return found;
        }
        return null;
    }

    public FlavourTests()
    {
        if (Directory.Exists(Themes))
            Directory.Delete(Themes, true);
        Flavour.SetFlavour("");
    }

    public void Dispose()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            f.Close();
    }

    static string ThemeFile(string theme)
    {
        return Path.Combine(Themes, theme, "TestForm.xml");
    }

    static void SaveTheme(string theme, params string[] rows)
    {
        Directory.CreateDirectory(Path.Combine(Themes, theme));
        string xml = "<FlavourConfigData>";
        // rows come in threes of item, property and value, so SaveTheme("Dark", "btnOk", "Text",
        // "Okay") writes one FlavourProperty row. Values go into the XML exactly as given.
        for (int i = 0; i < rows.Length; i += 3)
            xml += "<FlavourProperty><ItemKey>" + rows[i] + "</ItemKey><PropertyKey>" + rows[i + 1] + "</PropertyKey><Value>" + rows[i + 2] + "</Value></FlavourProperty>";
        File.WriteAllText(ThemeFile(theme), xml + "</FlavourConfigData>");
    }

    static PropertyForm OpenEditor(ThemedForm f)
    {
        f.Show();
        f.config.EnterConfigMode();
        // Single fails if entering config mode opened no editor or opened a second one.
        return Application.OpenForms.OfType<PropertyForm>().Single();
    }

    static void SetInGrid(PropertyForm pf, string property, object value)
    {
        object bag = pf.PGrid().SelectedObject;
        // The value is set through the property descriptor of the object the grid shows, as an
        // edit in the grid would set it, without typing into the grid.
        TypeDescriptor.GetProperties(bag)[property].SetValue(bag, value);
    }

    static void Select(PropertyForm pf, string property)
    {
        // Only the root's categories and their direct items are searched; every item with that
        // label is selected in turn.
        GridItem root = pf.PGrid().SelectedGridItem;
        while (root.Parent != null)
            root = root.Parent;
        foreach (GridItem category in root.GridItems)
            foreach (GridItem item in category.GridItems)
                if (item.Label == property)
                    item.Select();
    }

    [Fact]
    public void SavedThemeIsListedAndAppliedWhenTheFormStarts()
    {
        // Values are stored as text, and Black and 30,40 are expected to come back as a Color and
        // a Point.
        SaveTheme("Dark", "btnOk", "Text", "Okay", "btnOk", "BackColor", "Black", "btnOk", "Location", "30,40");
        Flavour.SetFlavour("Dark");
        Assert.Contains("Dark", Flavour.AllFlavours.Cast<string>());
        using (ThemedForm f = new ThemedForm())
        {
            Assert.Equal("Okay", f.btnOk.Text);
            Assert.Equal(Color.Black.ToArgb(), f.btnOk.BackColor.ToArgb());
            Assert.Equal(new Point(30, 40), f.btnOk.Location);
        }
    }

    [Fact]
    public void SwitchingThemesRestylesTheFormAndANewThemeGetsAFolder()
    {
        SaveTheme("Dark", "btnOk", "Text", "Okay");
        using (ThemedForm f = new ThemedForm())
        {
            // The form is already open, so switching must restyle it in place; switching to the
            // default theme puts the form's own values back.
            Flavour.SwitchFlavour("Dark");
            Assert.Equal("Okay", f.btnOk.Text);
            Flavour.SwitchFlavour("XP Blue (Default)");
            Assert.Equal("OK", f.btnOk.Text);
            // A theme name with no folder yet gets one, and is then listed.
            Flavour.SwitchFlavour("New Theme");
            Assert.True(Directory.Exists(Path.Combine(Themes, "New Theme")));
            Assert.Contains("New Theme", Flavour.AllFlavours.Cast<string>());
        }
    }

    [Fact]
    public void EditorPicksAControlEditsItAndSavesTheTheme()
    {
        Flavour.SetFlavour("Mine");
        ThemedForm f = new ThemedForm();
        int started = 0, finished = 0;
        f.config.FlavourEditStart += delegate { started++; };
        f.config.FlavourEditFinish += delegate { finished++; };
        PropertyForm pf = OpenEditor(f);
        Assert.Equal(1, started);

        // While the editor is open, clicking a control selects it: the bag's first property holds
        // the control's name, and a ResizeControl overlay for that control is added to the form.
        f.btnOk.PerformClick();
        Assert.Equal("btnOk", ((PropertyBag)pf.PGrid().SelectedObject).Properties[0].DefaultValue);
        Assert.Contains(f.Controls.OfType<ResizeControl>(), rc => rc.BaseControl == f.btnOk);
        SetInGrid(pf, "Text", "Go");
        SetInGrid(pf, "ForeColor", Color.Red);
        SetInGrid(pf, "ToolTip", "Press me");
        // An image is stored as a file in the theme's folder named after the control, btnOk_bg.png
        // here.
        SetInGrid(pf, "BackgroundImage", new Bitmap(8, 8));
        Assert.Equal("Go", f.btnOk.Text);
        Assert.True(File.Exists(Path.Combine(Themes, "Mine", "btnOk_bg.png")));

        pf.tvControls.SelectedNode = pf.tvControls.Nodes[0].Nodes.Cast<TreeNode>().Single(n => (string)n.Tag == "lblTitle");
        Assert.Equal("lblTitle", ((PropertyBag)pf.PGrid().SelectedObject).Properties[0].DefaultValue);
        SetInGrid(pf, "Font", new Font("Tahoma", 12f, FontStyle.Bold));

        pf.miSave.PerformClick();
        Assert.Equal(1, finished);
        string xml = File.ReadAllText(ThemeFile("Mine"));
        Assert.Contains("<Value>Go</Value>", xml);
        Assert.Contains("<Value>Red</Value>", xml);
        Assert.Contains("<Value>Press me</Value>", xml);
        // The font is saved as text ending in size, style and unit, here |12|Bold|Point.
        Assert.Contains("|12|Bold|Point</Value>", xml);
        f.Close();

        // A new form with the same name reads the saved theme back, including the font and the
        // background image file.
        using (ThemedForm again = new ThemedForm())
        {
            Assert.Equal(12f, again.lblTitle.Font.Size);
            Assert.Equal(new Size(8, 8), again.btnOk.BackgroundImage.Size);
        }
    }

    [Fact]
    public void MovingAControlDownTheTreeReordersItAndKeepsTheMenus()
    {
        Flavour.SetFlavour("Mine");
        ThemedForm f = new ThemedForm(MenusAndColumns);
        PropertyForm pf = OpenEditor(f);
        TreeNode root = pf.tvControls.Nodes[0];
        pf.tvControls.SelectedNode = Node(root.Nodes, "btnOk");
        // Moving btnOk down swaps it with lblTitle, so its TabIndex goes from 0 to 1, while the
        // menus stay first and last in the tree.
        pf.miDown.PerformClick();
        Assert.Equal(1, f.btnOk.TabIndex);
        Assert.Equal(new[] { "Main Menu", "lblTitle", "btnOk", "lvAlbums", "dgTracks", "Context Menu" }, root.Nodes.Cast<TreeNode>().Select(n => (string)n.Tag));
        f.Close();
    }

    [Fact]
    public void ClearingAPropertyEmptiesItForEveryKindOfItem()
    {
        Flavour.SetFlavour("Mine");
        ThemedForm f = new ThemedForm(MenusAndColumns);
        f.config.AddDynamicLabel("lblCount", "%1 albums");
        f.btnOk.BackgroundImage = new Bitmap(8, 8);
        PropertyForm pf = OpenEditor(f);
        // Each pair names a tree node by Tag and a grid property; the clear handler is invoked
        // through reflection with the editor as sender, once for each pair.
        foreach (string[] item in new[] { new[] { "btnOk", "BackgroundImage" }, new[] { "mnuFile", "Text" }, new[] { "colArtist", "Heading" }, new[] { "colTrack", "Heading" }, new[] { "Extra Labels", "lblCount" } })
        {
            pf.tvControls.SelectedNode = Node(pf.tvControls.Nodes, item[0]);
            Select(pf, item[1]);
            typeof(Config).GetMethod("pf_ClearProperty", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.config, new object[] { pf, EventArgs.Empty });
        }
        Assert.Null(f.btnOk.BackgroundImage);
        Assert.Equal("", f.Menu.MenuItems[0].Text);
        Assert.Equal("", ((ListView)f.Controls["lvAlbums"]).Columns[0].Text);
        Assert.Equal("", ((DataGrid)f.Controls["dgTracks"]).TableStyles[0].GridColumnStyles[0].HeaderText);
        Assert.Equal("", f.config.GetDynamicLabel("lblCount"));
        f.Close();
    }

    [Fact]
    public void TheEditorOpensOnceAndAlsoOnAFormWithoutAName()
    {
        Flavour.SetFlavour("Mine");
        ThemedForm f = new ThemedForm(x => x.Name = "");
        OpenEditor(f);
        // Ctrl+F12 is passed to the hotkey handler while an editor is already open, and only one
        // PropertyForm may remain.
        typeof(Config).GetMethod("HotKeys", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.config, new object[] { f, new KeyEventArgs(Keys.F12 | Keys.Control) });
        Assert.Single(Application.OpenForms.OfType<PropertyForm>());
        f.Close();
    }

    [Fact]
    public void AnOldFlavoursFolderBecomesTheThemesFolderOnce()
    {
        string flavours = AppDomain.CurrentDomain.BaseDirectory + "Flavours";
        // Themes is removed so that only the Flavours folder exists when SetFlavour runs; its .img
        // file is expected to turn up in Themes as .png.
        Directory.Delete(Themes, true);
        Directory.CreateDirectory(Path.Combine(flavours, "Old"));
        File.WriteAllText(Path.Combine(flavours, "Old", "btnOk.img"), "");
        Flavour.SetFlavour("");
        Assert.True(File.Exists(Path.Combine(Themes, "Old", "btnOk.png")));

        // A further folder is added to Flavours before switching; the test checks only that the
        // moved theme still becomes the current one.
        Directory.CreateDirectory(Path.Combine(flavours, "Older"));
        Flavour.SwitchFlavour("Old");
        Assert.Equal("Old", Flavour.FlavourDesc);
        // Flavours is deleted at the end so later tests do not find it.
        Directory.Delete(flavours, true);
    }

    [Fact]
    public void DraggingTheOverlayMovesTheControlAndTheMoveIsSaved()
    {
        Flavour.SetFlavour("Mine");
        ThemedForm f = new ThemedForm();
        PropertyForm pf = OpenEditor(f);
        f.btnOk.PerformClick();
        Point start = f.PointToScreen(new Point(30, 20));
        Action<ResizeControl> drag = rc =>
        {
            Action<string> mouse = name => typeof(ResizeControl).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(rc, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
            rc.Refresh();
            // Both mouse events carry (0, 0) and only the screen cursor moves, by 20 and 15. So
            // the expected moves, from (10, 10) to (30, 25) and from (10, 50) to (30, 65), come
            // from Cursor.Position.
            Cursor.Position = start;
            mouse("OnMouseMove");
            mouse("OnMouseDown");
            Cursor.Position = new Point(start.X + 20, start.Y + 15);
            mouse("OnMouseMove");
            mouse("OnMouseUp");
        };
        drag(f.Controls.OfType<ResizeControl>().Single());
        Assert.Equal(new Point(30, 25), f.btnOk.Location);

        pf.miSave.PerformClick();
        Assert.Contains("<Value>30,25</Value>", File.ReadAllText(ThemeFile("Mine")));

        // An overlay built directly on lblTitle, outside the editor, must drag the same way.
        ResizeControl bare = new ResizeControl(f.lblTitle);
        f.Controls.Add(bare);
        drag(bare);
        Assert.Equal(new Point(30, 65), f.lblTitle.Location);
        f.Close();
    }

    [Fact]
    public void ResettingAPropertyFromTheGridsMenuSavesItBackToItsDefault()
    {
        SaveTheme("Mine", "btnOk", "Text", "Okay", "btnOk", "BackColor", "Black");
        Flavour.SetFlavour("Mine");
        ThemedForm f = new ThemedForm();
        PropertyForm pf = OpenEditor(f);
        f.btnOk.PerformClick();
        Select(pf, "Text");
        // Reset from the grid's own context menu restores only the selected Text, to the
        // designer's OK. BackColor keeps the theme's Black, and the saved file keeps only that.
        pf.PGrid().ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Reset").PerformClick();
        Assert.Equal("OK", f.btnOk.Text);
        Assert.Equal(Color.Black.ToArgb(), f.btnOk.BackColor.ToArgb());

        pf.miSave.PerformClick();
        string xml = File.ReadAllText(ThemeFile("Mine"));
        Assert.DoesNotContain("Okay", xml);
        Assert.Contains("Black", xml);
        f.Close();
    }

    [Fact]
    public void CancelPutsTheSavedThemeBack()
    {
        SaveTheme("Mine", "btnOk", "Text", "Okay");
        Flavour.SetFlavour("Mine");
        ThemedForm f = new ThemedForm();
        int finished = 0;
        f.config.FlavourEditFinish += delegate { finished++; };
        PropertyForm pf = OpenEditor(f);
        f.btnOk.PerformClick();
        SetInGrid(pf, "Text", "Changed");
        // Cancel must put the saved Okay back on the live form, leave the file as it was saved,
        // and still raise FlavourEditFinish once.
        pf.miCancel.PerformClick();
        Assert.Equal("Okay", f.btnOk.Text);
        Assert.Contains("Okay", File.ReadAllText(ThemeFile("Mine")));
        Assert.Equal(1, finished);
        f.Close();
    }

    [Fact]
    public void RenamingAThemeMovesItsFolderAndLaterSavesGoThere()
    {
        Flavour.SetFlavour("Mine");
        ThemedForm f = new ThemedForm();
        PropertyForm pf = OpenEditor(f);
        // Renaming in the editor moves the theme's folder on save, and the second session must
        // save to Renamed without creating Mine again.
        pf.themeName.Text = "Renamed";
        f.btnOk.PerformClick();
        SetInGrid(pf, "Text", "First");
        pf.miSave.PerformClick();
        Assert.Equal("Renamed", Flavour.FlavourDesc);
        Assert.False(Directory.Exists(Path.Combine(Themes, "Mine")));

        pf = OpenEditor(f);
        f.btnOk.PerformClick();
        SetInGrid(pf, "Text", "Second");
        pf.miSave.PerformClick();
        Assert.False(Directory.Exists(Path.Combine(Themes, "Mine")));
        Assert.Contains("Second", File.ReadAllText(ThemeFile("Renamed")));
        f.Close();
    }

    [Fact]
    public void AMalformedThemeFileIsIgnored()
    {
        Directory.CreateDirectory(Path.Combine(Themes, "Broken"));
        // The file stops inside an open FlavourProperty, so it cannot be parsed, and the form must
        // keep its designer text.
        File.WriteAllText(ThemeFile("Broken"), "<FlavourConfigData><FlavourProperty>");
        Flavour.SetFlavour("Broken");
        using (ThemedForm f = new ThemedForm())
            Assert.Equal("OK", f.btnOk.Text);
    }

    [Fact]
    public void ClosingTheFormClosesTheEditorAndStopsFollowingThemeSwitches()
    {
        SaveTheme("Dark", "btnOk", "Text", "Okay");
        Flavour.SetFlavour("Mine");
        ThemedForm f = new ThemedForm();
        PropertyForm pf = OpenEditor(f);
        // Closing the form must dispose its editor, and a later theme switch must leave the closed
        // form's button unchanged.
        f.Close();
        Assert.True(pf.IsDisposed);
        Flavour.SwitchFlavour("Dark");
        Assert.Equal("OK", f.btnOk.Text);
    }
}
