/*
 * Test-side harness for the program's MainForm. WriteLibrary builds a library XML and empty media
 * files once per process. Start resets the registry settings and cache folders the program reads
 * and shows a new form, while Pump and WaitFor keep the message loop running as a test waits. The
 * other members reach into the form by name: Get, Set and Call use reflection, and Find, Menu and
 * Items look up controls and menu items. Dialogs runs an action while a timer closes each modal
 * window it opens or hands that window to the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using iTunesAlbumBrowser;
using Microsoft.Win32;

/// <summary>
/// Starts the program's MainForm on a library the tests write, and reaches into it the way a user
/// would: its controls, its menus and the handlers its controls are wired to.
/// </summary>
static class App
{
    public const string Key = @"HKEY_CURRENT_USER\Software\iTunesAlbumBrowser";
    public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string Media = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes", "iTunes Media");
    /// <summary>
    /// Static, so the library and its files are written only by the first Start in the process;
    /// media files that one test deletes are not written again for later tests.
    /// </summary>
    static bool written;

    /// <summary>
    /// The example library plus twenty one-track albums, at the program's default location, with an
    /// empty file for every track (the E: archive track stays missing).
    /// </summary>
    public static void WriteLibrary()
    {
        if (written)
            return;
        written = true;
        string xml = File.ReadAllText(Path.Combine(Base, "sample-library.xml"));
        StringBuilder fillers = new StringBuilder();
        // Adds twenty one-track filler albums. For i = 1 the entry gets Track ID 901, "Song 1",
        // "Filler Band 1", "Filler Album 1", year 1981 and the file Filler/1.mp3 under the media
        // folder.
        for (int i = 1; i <= 20; i++)
            fillers.AppendFormat("<key>{0}</key><dict><key>Track ID</key><integer>{0}</integer><key>Name</key><string>Song {1}</string>" +
                "<key>Artist</key><string>Filler Band {1}</string><key>Album</key><string>Filler Album {1}</string><key>Genre</key><string>Rock</string>" +
                "<key>Total Time</key><integer>180000</integer><key>Track Number</key><integer>1</integer><key>Track Count</key><integer>1</integer>" +
                "<key>Year</key><integer>{2}</integer><key>Date Added</key><date>2001-01-{1:00}T10:00:00Z</date><key>Rating</key><integer>60</integer>" +
                "<key>Location</key><string>file://localhost/C:/Users/user/Music/iTunes/iTunes%20Media/Filler/{1}.mp3</string></dict>\n", 900 + i, i, 1980 + i);
        fillers.Append("<key>950</key><dict><key>Track ID</key><integer>950</integer><key>Name</key><string>Moved Song</string><key>Artist</key><string>Archive Band</string>" +
            "<key>Total Time</key><integer>120000</integer><key>Rating</key><integer>80</integer><key>Location</key><string>file://localhost/C:/Moved/Moved%20Song.mp3</string></dict>\n");
        // The entries are spliced in just before the Tracks dictionary closes. The match depends
        // on the exact tab and newline layout of sample-library.xml, and if it fails Replace
        // changes nothing.
        xml = xml.Replace("\t</dict>\n\t<key>Playlists</key>", fillers + "\t</dict>\n\t<key>Playlists</key>");
        // Locations under the default media folder are moved to this machine's My Music media
        // folder, with spaces escaped as %20 like the rest of the URL.
        xml = xml.Replace("file://localhost/C:/Users/user/Music/iTunes/iTunes%20Media/", "file://localhost/" + Media.Replace(" ", "%20") + "/");
        // Splitting on the Location prefix puts each location's path at the start of a part;
        // Skip(1) drops the text before the first one, and each path runs up to the next '<'.
        foreach (string part in xml.Split(new[] { "<key>Location</key><string>file://localhost/" }, StringSplitOptions.None).Skip(1))
        {
            string path = Uri.UnescapeDataString(part.Substring(0, part.IndexOf('<')).Replace("&#38;", "&"));
            if (path.StartsWith("/"))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "");
            }
        }
        File.WriteAllText(Path.Combine(Media, "..", "iTunes Music Library.xml"), xml);
    }

    /// <summary>
    /// Starts the program as Program.Main does, without the covers and pages earlier tests fetched
    /// and, unless kept, in the same window and layout each time; lets it finish its start-up.
    /// </summary>
    public static MainForm Start(bool autoLookup = false, bool keepSettings = false)
    {
        WriteLibrary();
        if (!keepSettings)
        {
            foreach (string[] setting in new[] { new[] { "WindowState", "Normal" }, new[] { "Width", "1000" }, new[] { "Height", "720" },
                new[] { "PlaylistLeft", "true" }, new[] { "Page", "1" }, new[] { "Sort", "Date" }, new[] { "Arrange", "Album" },
                new[] { "Display", "Cover" }, new[] { "Size", "Medium" }, new[] { "Theme", "" } })
                Registry.SetValue(Key, setting[0], setting[1]);
        }
        foreach (string folder in new[] { "Covers", "Reviews", "Albums", "Catalog" })
            if (Directory.Exists(Base + folder))
                Directory.Delete(Base + folder, true);
        Registry.SetValue(Key, "AutoLookup", autoLookup.ToString().ToLower());
        Registry.SetValue(Key, "CheckVersion", "false");
        MainForm form = new MainForm();
        Program.AB = form;
        form.Show();
        // Running the message loop for 300 ms lets start-up work queued on it finish before the
        // test uses the form.
        Pump(300);
        return form;
    }

    public static void Pump(int milliseconds)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static bool WaitFor(Func<bool> condition, int milliseconds = 8000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        // The condition is tested before the deadline, so a condition that is already true returns
        // at once, and it is checked again after every 20 ms pump.
        while (!condition())
        {
            if (DateTime.Now > end)
                return false;
            Pump(20);
        }
        return true;
    }

    static MemberInfo Member(Type t, string name)
    {
        // Fields are tried before properties, public or not, instance or static; private members
        // declared on a base type are not found this way.
        return (MemberInfo)t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
            ?? t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
    }

    public static T Get<T>(object o, string name)
    {
        MemberInfo m = Member(o.GetType(), name);
        return (T)(m is FieldInfo ? ((FieldInfo)m).GetValue(o) : ((PropertyInfo)m).GetValue(o, null));
    }

    public static void Set(object o, string name, object value)
    {
        MemberInfo m = Member(o.GetType(), name);
        if (m is FieldInfo) ((FieldInfo)m).SetValue(o, value); else ((PropertyInfo)m).SetValue(o, value, null);
    }

    /// <summary>Runs a method of the object, such as the handler a control's event is wired to.</summary>
    public static object Call(object o, string method, params object[] args)
    {
        // Overloads are told apart by argument count and by each argument being an instance of its
        // parameter type, with a null argument matching any parameter. The first method that fits
        // is invoked, and if none fits, First throws.
        MethodInfo mi = o.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .First(m => m.Name == method && m.GetParameters().Length == args.Length
                && m.GetParameters().Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).All(b => b));
        return mi.Invoke(o, args);
    }

    public static T Find<T>(Control form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }

    public static ToolStripMenuItem Menu(MainForm form, string text)
    {
        return Items(form.MainMenuStrip.Items).First(i => i.Text.Replace("&", "") == text);
    }

    public static IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items)
    {
        // Items are listed depth-first, each before its drop-down items. Anything that is not a
        // ToolStripMenuItem, such as a separator, is skipped together with whatever lies below it.
        foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
        {
            yield return item;
            foreach (ToolStripMenuItem sub in Items(item.DropDownItems))
                yield return sub;
        }
    }

    public static List<AlbumControl> Albums(MainForm form)
    {
        return Get<System.Collections.ArrayList>(form, "bufferedAlbumControls").Cast<AlbumControl>().ToList();
    }

    public static string Status(MainForm form)
    {
        return Find<StatusStrip>(form, "statusStrip1").Items["statusText"].Text;
    }

    /// <summary>Answers a message box with one of its buttons.</summary>
    public static bool Answer(Form dialog, string button)
    {
        Button b = dialog.Controls.OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == button);
        if (b == null)
            return false;
        // The click is queued with BeginInvoke rather than run inside the timer tick that called
        // this, so the tick finishes its pass over the open forms first.
        dialog.BeginInvoke((Action)(() => b.PerformClick()));
        return true;
    }

    /// <summary>
    /// Runs action; each modal window it opens (a message box or a dialog) is closed, unless handle
    /// takes it (returns true) and closes it itself. Returns the window titles and texts seen.
    /// </summary>
    public static List<string> Dialogs(Action action, Func<Form, bool> handle = null)
    {
        List<string> seen = new List<string>();
        HashSet<Form> taken = new HashSet<Form>();
        // A Windows Forms timer ticks on this thread's message loop, and that loop keeps running
        // inside a modal window's own loop, so the tick can close a dialog that action is blocked
        // on.
        System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
        t.Interval = 100;
        t.Tick += delegate
        {
            // Forms already taken are skipped, so a dialog whose queued click has not run yet is
            // not handled twice. Every other modal, visible form is recorded, then handed to
            // handle or closed.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !taken.Contains(f)).ToArray())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                seen.Add(f.Text + ": " + (text != null ? text.GetValue(f) : ""));
                if (handle != null && handle(f))
                    taken.Add(f);
                else
                    f.Close();
            }
        };
        t.Start();
        try { action(); }
        finally { t.Stop(); }
        return seen;
    }
}
