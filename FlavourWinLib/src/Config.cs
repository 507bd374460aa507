/*
 * Lets a user restyle a Windows Forms screen at run time and keeps the result per theme.
 * Construction walks the form's controls, grid and list-view columns and menus, wraps each keyed
 * item in a properties object stored in ScreenControls, and builds a parallel treeNode hierarchy;
 * it then loads the theme's XML file and applies its rows. Ctrl+F12 opens a PropertyForm whose
 * tree is filled from that hierarchy, and tree selection, clicks and F12 over a hovered control
 * all feed doConfig, which keeps the resize handles and the grid's selection. Closing the editor
 * saves changes, Cancel reloads the file and restores the captured bounds, and most handlers act
 * only while active is 1.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace FlavourWinLib
{
    /// <summary>
    /// Signature for FlavourEditStart subscribers. The event is raised near the end of
    /// EnterConfigMode, after the per-control click and hover handlers are attached.
    /// </summary>
    public delegate void FlavourEditStartHandler(object sender, EventArgs e);
    /// <summary>
    /// Signature for FlavourEditFinish subscribers. The event is raised from propertyFormClosed
    /// after any save and before the per-control handlers are removed.
    /// </summary>
    public delegate void FlavourEditFinishHandler(object sender, EventArgs e);

    /// <summary>
    /// Runs the editing session for one form. When the form closes, the instance disposes itself,
    /// clearing its tables and unsubscribing from Flavour.FlavourSwitched.
    /// </summary>
    public class Config : IDisposable
    {
        /// <summary>
        /// Light hierarchy node that pairs a key with the object it came from. ParseControls builds
        /// these, popTree turns them into TreeView nodes, and rebuildBranch uses them only to sort.
        /// </summary>
        private class treeNode
        {
            public string Key;
            public ArrayList Children;
            /// <summary>
            /// A Control, a column, a MenuItem, a menu, null for the Extra Labels branch, or an
            /// existing TreeNode inside rebuildBranch. Its type decides how nodeSorter compares the
            /// node.
            /// </summary>
            public object ScreenItem;

            public treeNode( string key, object screenItem)
            {
                this.Key = key;
                this.ScreenItem = screenItem;
                this.Children = new ArrayList();
            }
            public void AddChild(treeNode x)
            {
                this.Children.Add(x); 
            }

            /// <summary>
            /// Sorts Children in place and returns that same list, so the node itself keeps the new
            /// order. Only the first child is checked: a list that starts with a MenuItem comes
            /// back unsorted in declaration order, whatever follows it.
            /// </summary>
            public ArrayList SortedChildren()
            {
                if (this.Children.Count > 0 &&  ((treeNode)Children[0]).ScreenItem is MenuItem)
                    return this.Children;

                IComparer myComparer = new nodeSorter();
                this.Children.Sort(myComparer);

                return this.Children;
            }
        }
        /// <summary>
        /// Compares tree siblings. Two Control nodes are ordered by TabIndex. Any other pair puts
        /// Main Menu first, puts Context Menu and Extra Labels last, and treats the rest as equal.
        /// Arguments that are not treeNodes compare equal.
        /// </summary>
        class nodeSorter : IComparer
        {
            int IComparer.Compare( Object x, Object y )
            {
                if (x is treeNode && y is treeNode)
                {

                    // Example: TabIndex 3 against 5 returns -1, so the control with tab index 3 is
                    // listed first in the editor tree.
                    if (((treeNode)x).ScreenItem is Control && ((treeNode)y).ScreenItem is Control)
                    {
                        // sort by tabindex
                        int intX = ((Control)((treeNode)x).ScreenItem).TabIndex;
                        int intY = ((Control)((treeNode)y).ScreenItem).TabIndex;

                        if (intX < intY)
                            return -1;
                        else
                        {
                            if (intX == intY)
                                return 0;
                            else
                                return 1;
                        }

                    }
                    else
                    {
                        // The identity check comes before the key checks. Without it, Main Menu
                        // compared with itself would return -1.
                        if (x == y)
                            return 0;
                        // Mixed pairs also reach this branch, so a Control node compared with Main
                        // Menu places the menu first.
                        if (((treeNode)x).Key == _MAINMENU)
                            return -1;
                        if (((treeNode)y).Key == _MAINMENU)
                            return +1;


                        // When both sides are Context Menu or Extra Labels nodes, x's test runs
                        // first and returns 1.
                        if (((treeNode)x).Key == _CONTEXTMENU || ((treeNode)x).Key == _DYNAMICLABELS)
                            return 1;
                        if (((treeNode)y).Key ==  _CONTEXTMENU || ((treeNode)y).Key == _DYNAMICLABELS)
                            return -1;
                    }
                }


                // Pairs that match no rule compare equal, and ArrayList.Sort is not stable, so
                // their relative order after sorting is not fixed.
                return 0;
            }

        }
        /// <summary>
        /// Fixed keys for the pseudo nodes that group the main menu, the context menus and the
        /// dynamic labels. They share one key space with control keys in ScreenControls and
        /// TreeNodes.
        /// </summary>
        protected const string _MAINMENU = "Main Menu";
        protected const string _CONTEXTMENU = "Context Menu";
        protected const string _DYNAMICLABELS = "Extra Labels";
        

        /// <summary>
        /// Maps each key to its PropertiesBase wrapper: controls, grid and list-view columns, menu
        /// items, and the dynamic labels under Extra Labels. The first registration of a key wins.
        /// </summary>
        Hashtable ScreenControls;
        /// <summary>
        /// Maps each key to its node in the editor's tree view. buildControlTree creates it anew,
        /// and tree selection by key relies on it.
        /// </summary>
        Hashtable TreeNodes;
        PropertiesDynamicLabels dynamicLabels;

        /// <summary>
        /// Settings in screen form, read from the theme file and written back to it. Pending
        /// changes in this dataset decide whether doSave writes anything.
        /// </summary>
        public ScreenConfigDataset configSettings;
        /// <summary>
        /// Sibling index of the tree node hovered last. The tooltip is recomputed only when the
        /// index changes, so nodes at the same position under different parents count as the same.
        /// </summary>
        private int oldNodeIndex = -1;

        /// <summary>
        /// The current selection, mapping each control key to its ResizeControl handle. Enumeration
        /// order is Hashtable order, not the order of selection.
        /// </summary>
        Hashtable resizeControls;
        int resizeControlCount;

        /// <summary>
        /// The form's own node, set during ParseControls. It is the root for popTree and the parent
        /// for the menu and label pseudo nodes.
        /// </summary>
        private treeNode controlTree;
        /// <summary>
        /// Property bags of the selected controls that are handed to the grid. selectedBagCount is
        /// the number of slots filled while the array is being built.
        /// </summary>
        PropertyBag[] selectedBags;

        int selectedBagCount;

        /// <summary>
        /// Context menus found while parsing, keyed by handle, so a menu shared by several controls
        /// is listed only once.
        /// </summary>
        Hashtable cMenus;
        // Each editable control's bounds when editing began, so Cancel can put them back.
        Hashtable editBounds = new Hashtable();
        public Form TargetForm;

        /// <summary>
        /// The editor's property grid, fetched from pf when each session starts.
        /// </summary>
        PropertyGrid propertyGrid;
        /// <summary>
        /// Editor window for the current session. A new one is created each time the editor opens.
        /// </summary>
        PropertyForm pf;
        /// <summary>
        /// Control under the pointer while editing. ArmConfig sets it and F12 selects it;
        /// DisarmConfig and hotKey clear it.
        /// </summary>
        Control armedControl;
        /// <summary>
        /// 1 while the editor is open, 0 otherwise. EnterConfigMode sets it, and doSave and
        /// miCancel_Click clear it.
        /// </summary>
        int active;

        public ToolTip toolTip;
        public FlavourPropertiesExtender propertiesExtender;

        // for XML
        private string xmlFile;
        /// <summary>
        /// Theme folder and form file for the current theme. SetXmlPaths sets both.
        /// </summary>
        private string xmlDir;
        /// <summary>
        /// Root TreeView node for the form, created by buildControlTree.
        /// </summary>
        private TreeNode treeRoot;

        private ScreenConfigHelper csHelper;
        /// <summary>
        /// Makes sure AddDynamicLabel adds the Extra Labels branch to controlTree only once.
        /// </summary>
        bool dlNodeAdded;

        /// <summary>
        /// Values are cast to int and used as ImageIndex and SelectedImageIndex in the editor tree.
        /// Inserting or reordering members changes which image each item shows.
        /// </summary>
        private enum ControlIcon
        {
            button,					// 0
            checkbox,				// 1
            checkedlistbox,			// 2
            combobox,				// 3
            contextmenu,			// 4
            datagrid,				// 5
            datetimepicker,			// 6
            gridcontrol,			// 7
            groupbox,				// 8
            label,					// 9
            linklabel,				// 10
            listbox,				// 11
            listview,				// 12
            mainmenu,				// 13
            monthcalendar,			// 14
            panel,					// 15
            picturebox,				// 16
            radiobutton,			// 17
            smartcontrol,			// 18
            tabcontrol,				// 19
            tabpage,				// 20
            textbox,				// 21
            treeview,				// 22
            form,					// 23
            other,					// 24
            smartitem,				// 25
            column,					// 26
            menuitem,				// 27
            none,					// 28
            closedfolder,			// 29
            openfolder				// 30
        }

        /// <summary>
        /// Parsing comes first, so ScreenControls is filled before SetLabels applies saved settings
        /// by key.
        /// </summary>
        public Config(System.Windows.Forms.Form f, FlavourPropertiesExtender pe)
        {
            initConfig(f, pe);
            SetLabels();
        }
        /// <summary>
        /// Sets up the tables, the helper and the dynamic labels, then subscribes to theme switches
        /// and parses the form. Finally it hooks the form's key and close events. pe must not be
        /// null, and pe.Site must be set, because both are dereferenced here.
        /// </summary>
        private void initConfig(System.Windows.Forms.Form f, FlavourPropertiesExtender pe)
        {
            // initialise state
            active = 0;
            TargetForm = f;
            propertiesExtender = pe;
            configSettings = new ScreenConfigDataset();
            ScreenControls = new Hashtable();
            TreeNodes = new Hashtable();
            csHelper = new ScreenConfigHelper();
            // pick a tooltip
            foreach (System.ComponentModel.Component c in pe.Site.Container.Components)
            {
                // Takes the first ToolTip among the components of the extender's container and
                // stops there. Exceptions while inspecting a component are swallowed. If no
                // ToolTip is found, toolTip stays null.
                try
                {
                    if (c is ToolTip)
                    {
                        toolTip = (ToolTip)c;
                        break;				// found one, enough
                    }
                }
                catch
                { }
            }

            // add dynamic dynamicLabels
            dynamicLabels = new PropertiesDynamicLabels(this, _DYNAMICLABELS);
            // Registered before parsing, so the key Extra Labels always resolves to the dynamic
            // labels, even if a control later uses the same key.
            ScreenControlsAdd(_DYNAMICLABELS, dynamicLabels);

            // build control hierarchy
            resizeControls = new Hashtable();
            cMenus = new Hashtable();
            // The matching unsubscribe is in Dispose.
            Flavour.FlavourSwitched += new FlavourSwitchedHandler(flavourSwitched);
            // Fills ScreenControls, cMenus and controlTree.
            this.ParseForm(f);
            // KeyPreview lets the form receive Ctrl+F12 even when a child control has focus.
            TargetForm.KeyPreview = true;
            TargetForm.KeyDown += new KeyEventHandler(HotKeys);
            // Closing the form also closes any open editor and disposes this object.
            TargetForm.Closed +=new EventHandler(TargetForm_Closed);

        }
        /// <summary>
        /// Hashtable.Add throws on a duplicate key. The catch makes the first registration win and
        /// silently drops later items with the same key.
        /// </summary>
        private void ScreenControlsAdd(string key, object o)
        {
            try
            {
                ScreenControls.Add(key, o);
            }
            catch (Exception) //already exists
            {
                ;
            }
        }
        /// <summary>
        /// The ROOT node is only a temporary parent. The form's own node becomes controlTree.
        /// </summary>
        private void ParseForm(Form f)
        {
            ParseControls(f, new treeNode("ROOT", null), 0);
        }
        /// <summary>
        /// Registers c and its descendants recursively, steered by the extender's directive. NONE
        /// or INNER skips the control itself but keeps its node when it has children. NONE or OUTER
        /// stops the descent into children, except on forms and tab controls. A non-form control
        /// with an empty key is not registered, and its children hang under a node that is not
        /// attached, so they are registered but do not appear in the tree.
        /// </summary>
        private void ParseControls(System.Windows.Forms.Control c, treeNode branch, int level)
        {

            // With no extender the directive stays empty, so every IndexOf test fails and every
            // keyed control and all children are included.
            string directive ="";

            if (this.propertiesExtender != null)
                directive = this.propertiesExtender.GetDirective(c);

            string k = this.GetKey(c);
            treeNode myNode = new treeNode(k, c);
            // The form's node becomes controlTree even when the form has no key, so the editor
            // tree always has a root.
            if (c is Form)
            {
                this.controlTree = myNode;
            }
            // Context menus are only collected here. They are attached to the tree after the whole
            // form has been walked.
            if ((c.ContextMenu != null) && !cMenus.Contains(c.ContextMenu.Handle))
            {
                cMenus.Add(c.ContextMenu.Handle, c.ContextMenu);
            }
            // Examples: INNER on a panel hides the panel but lists its children under an
            // unregistered node. OUTER registers the panel but none of its children. NONE
            // registers neither and leaves an empty, unregistered node when the panel has
            // children.
            if (!(c is Form)
                && (directive.IndexOf("NONE") > -1
                    || directive.IndexOf("INNER") > -1))
            {
                // ignore my self but include my children
                if (c.HasChildren)
                    branch.AddChild(myNode);

            }
            else if (k != "")									// it has a key
            {
                // The wrapper is stored under k, and the node is attached to branch, so the tree
                // mirrors containment.
                PropertiesControl pc = new PropertiesControl(this, c, k);
                ScreenControlsAdd(k, pc);
                branch.AddChild(myNode);

             
                // Grid columns that have a key and a non-zero width are registered and nested
                // under the grid's node. Zero-width columns are left out.
                if (c is DataGrid)									// but wait... there is more
                {
                    foreach (DataGridTableStyle ts in ((DataGrid)c).TableStyles)
                    {
                        foreach (DataGridColumnStyle dgcs in ts.GridColumnStyles)
                        {
                            string kk = this.GetKey(dgcs);
                            if (kk != "" && dgcs.Width != 0)
                            {
                                PropertiesGridColumn pgc = new PropertiesGridColumn(this, dgcs, kk);
                                ScreenControlsAdd(kk, pgc);
                                myNode.AddChild(new treeNode(kk, dgcs));
                            }
                        }
                    }
                }
                else if (c is ListView)								// there is even more
                {
                    // Same rule for list-view columns: a key and a non-zero width are required,
                    // and the column's node goes under the list view.
                    foreach (ColumnHeader ch in ((ListView)c).Columns)
                    {
                        string kk = this.GetKey(ch);
                        if (kk != "" && ch.Width != 0)
                        {
                            PropertiesListViewColumn plc = new PropertiesListViewColumn(this, ch, kk);
                            ScreenControlsAdd(kk, plc);
                            myNode.AddChild(new treeNode(kk, ch));
                        }
                    }
                }
                else if ((c is Form) && ((Form)c).Menu != null)
                {
                    // A fixed-key node for the main menu goes under the form, and each top-level
                    // item is parsed beneath it.
                    treeNode myNode3 = new treeNode(_MAINMENU, ((Form)c).Menu);
                    myNode.AddChild(myNode3);
                    foreach (MenuItem m in ((Form)c).Menu.MenuItems)
                    {
                        ParseMenuItems(c, myNode3, m, level + 2);
                    }
                }
            }
            // Runs for every control, keyed or not, so children of unkeyed controls are still
            // registered.
            if (c.HasChildren)
            {
                if ((c is Form) || (c is TabControl) ||
                    (directive.IndexOf("NONE") == -1 && directive.IndexOf("OUTER") == -1))
                {
                    // The children are copied and then parsed in reverse collection order. With
                    // duplicate keys, the control later in Controls is the one that stays
                    // registered. The final sibling order comes from sorting in popTree.
                    ArrayList holder = new ArrayList();
                    foreach (Control ci in c.Controls)
                    {
                        holder.Add(ci);
                    }
                    for (int i = holder.Count - 1; i >= 0; i--)
                    {
                        Control ci = (Control)holder[i];
                        ParseControls(ci, myNode, level + 1);
                    }
                }
            }
            // Runs after all descendants are parsed. It adds one Context Menu node per distinct
            // menu under the form, so several tree nodes can share that key.
            if (c is Form)
            {
                if (cMenus != null)
                {
                    foreach (DictionaryEntry y in cMenus)
                    {
                        ContextMenu cm = (ContextMenu)y.Value;
                        treeNode myNode2 = new treeNode(_CONTEXTMENU, cm);
                        controlTree.AddChild(myNode2);
                        foreach (MenuItem m in cm.MenuItems)
                        {
                            ParseMenuItems(c, myNode2, m, level + 2);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Registers a keyed menu item under branch and recurses into its submenu. An item without
        /// a key is not attached, so its keyed subitems are registered but not shown in the tree.
        /// </summary>
        private void ParseMenuItems(System.Windows.Forms.Control c, treeNode branch, System.Windows.Forms.MenuItem i, int level)
        {
            string key = this.GetKey(i);
            treeNode myNode = new treeNode(key, i);

            if (key != "")									// it has a key
            {
                PropertiesMenuItem pi = new PropertiesMenuItem(this, i, key);
                ScreenControlsAdd(key, pi);
                branch.AddChild(myNode);
            }

            foreach (MenuItem m in i.MenuItems)
            {
                ParseMenuItems(c, myNode, m, level + 1);
            }
        }
        /// <summary>
        /// Can be called after construction. The first call adds the Extra Labels branch to
        /// controlTree, and that branch appears in the editor the next time buildControlTree runs.
        /// </summary>
        public void AddDynamicLabel(string Key, string DefaultText)
        {
            if (!dlNodeAdded)
            {
                controlTree.AddChild(new treeNode(_DYNAMICLABELS, null));
                dlNodeAdded = true;
            }
            dynamicLabels.AddDynamicLabel(Key, DefaultText);
        }
        /// <summary>
        /// Passes the key and args unchanged to the dynamic labels.
        /// </summary>
        public string GetDynamicLabel(string Key, params string[] args)
        {

            return dynamicLabels.GetDynamicLabel(Key, args);
        }

        /// <summary>
        /// Loads the current theme's settings and applies them. It ensures the theme folder exists,
        /// reads the form's file if present and converts it with Denormalize. It then marks both
        /// datasets unchanged and deserializes each row onto the item with the matching key.
        /// </summary>
        private void SetLabels()
        {
            configSettings.Clear();

            FlavourConfigData xmlData = new FlavourConfigData();
            // Returns before any paths are set or files touched, leaving configSettings cleared
            // and the controls unchanged.
            if (Flavour.FlavourDesc == "")
                return;

            SetXmlPaths();
            // Creating a folder that already exists does nothing, so this is safe to call on every
            // load.
            Directory.CreateDirectory(xmlDir);

            try
            {
                // A malformed file leaves configSettings as the dataset cleared above, so
                // nothing is applied.
                if (File.Exists(xmlFile))
                {
                    using (StreamReader myReader = new StreamReader(xmlFile))
                        xmlData.ReadXml(myReader);
                }
                // If the file is missing, the empty xmlData is still denormalized, so
                // configSettings becomes an empty dataset with no rows to apply.
                configSettings = csHelper.Denormalize(xmlData);
            }
            catch (System.Xml.XmlException)		 
            {
            }

            // Makes the loaded rows the baseline, so GetChanges in doSave reports only edits made
            // after this point.
            configSettings.AcceptChanges();
            ShowData(configSettings, "On Loading Data (screen)");
            xmlData.AcceptChanges();
            ShowData(xmlData, "On Loading Data (db)");
            // apply new lables

            foreach (ScreenConfigDataset.ScreenConfigRow r in configSettings.ScreenConfig.Rows)
            {
                // Rows whose key is not registered go to the dynamic labels, which hold labels
                // added through AddDynamicLabel rather than parsed items.
                if (ScreenControls.Contains(r.ItemKey))
                {
                    PropertiesBase p = (PropertiesBase)ScreenControls[r.ItemKey];
                    p.DeserializeAll(r.ItemKey);
                }
                else
                {
                    dynamicLabels.DeserializeAll(r.ItemKey);
                }
            }
        }

        /// <summary>
        /// For base directory D, theme T and form F, the file is D followed by Themes\T\F.xml,
        /// since BaseDirectory ends with a separator. The path depends on the form's Name and the
        /// current theme, so it is recomputed after a rename.
        /// </summary>
        private void SetXmlPaths()
        {
            xmlDir = string.Format("{0}Themes\\{1}", AppDomain.CurrentDomain.BaseDirectory, Flavour.FlavourDesc);
            xmlFile = string.Format("{0}\\{1}.xml", xmlDir, TargetForm.Name);
        }

        /// <summary>
        /// Runs whenever the editor window closes. Save and a direct close leave active at 1, so
        /// doSave runs; Cancel sets active to 0 first, so nothing is written. It then raises
        /// FlavourEditFinish and detaches the handlers added in EnterConfigMode. A new delegate to
        /// the same method and target compares equal, so the removals match the earlier additions.
        /// </summary>
        private void propertyFormClosed(object sender, EventArgs e)
        {
            // save data
            if (active == 1)
                this.doSave();

            if (this.editFinishHandlers != null)
                this.editFinishHandlers(this, new EventArgs());

            foreach (DictionaryEntry z in ScreenControls)
            {
                PropertiesBase p = (PropertiesBase)z.Value;
                if (p is PropertiesControl)
                {
                    PropertiesControl pc = (PropertiesControl)p;
                    if (!(pc.MasterControl is Form))
                    {
                        pc.MasterControl.Click -= new EventHandler(this.MasterControl_Click);
                        pc.MasterControl.MouseLeave -= new EventHandler(this.DisarmConfig);
                        pc.MasterControl.MouseEnter -= new EventHandler(this.ArmConfig);
                    }
                }
            }
	    }
        /// <summary>
        /// Writes only when configSettings has pending changes. Normalize converts the settings to
        /// the file layout, the folder is recreated if needed, the file is overwritten, and both
        /// datasets accept changes. An XmlException skips the write silently. In every case a
        /// changed theme name is applied afterwards, the handles are removed and active returns to
        /// 0.
        /// </summary>
        private void doSave()
        {
            // core loop
            ShowData(configSettings, "On Saving Data (screen)");
            // GetChanges returns null when nothing was added, changed or deleted since the last
            // AcceptChanges.
            if (configSettings.GetChanges() != null)
            {
                try
                {
                    FlavourConfigData xmlData = csHelper.Normalize(configSettings);
                    ShowData(xmlData, "On Saving Data (DB)");
                    Directory.CreateDirectory(xmlDir);
                    using (StreamWriter myWriter = new StreamWriter(xmlFile))
                    {
                        xmlData.WriteXml(myWriter);
                        myWriter.Flush();
                    }
                    configSettings.AcceptChanges();
                    xmlData.AcceptChanges();
                }
                catch (XmlException)
                {
                }

            }
            // The rename follows the write, so the file is written under the old theme folder
            // first. SetXmlPaths then points later loads and saves at the new name.
            if (pf.themeName.Text != Flavour.FlavourDesc)
            {
                // Theme Name changed
                Flavour.Rename(Flavour.FlavourDesc, pf.themeName.Text);
                SetXmlPaths();
            }

            this.clearAllResizeControls();
            this.active = 0;
        }
        /// <summary>
        /// Collects the distinct ItemKeys of the non-deleted rows in the first table and resets
        /// each registered item among them to its defaults. Keys that are not registered, such as
        /// dynamic label keys, are skipped.
        /// </summary>
        private void ResetLabels()
        {
            ArrayList keys = new ArrayList();
            ShowData(configSettings, "Before ResetLabels");
            foreach (DataRow myDataRow in configSettings.Tables[0].Rows)
            {

                // Deleted rows are skipped, because reading their current field values throws.
                if (myDataRow.RowState != DataRowState.Deleted)
                {
                    if (!keys.Contains(myDataRow["ItemKey"]))
                        keys.Add(myDataRow["ItemKey"]);
                }
            }
            foreach (object k in keys)
            {
                string kk = k.ToString();
                if (ScreenControls.Contains(kk))
                {
                    PropertiesBase p = (PropertiesBase)ScreenControls[kk];
                    p.ResetAll();

                }
            }
        }

        /// <summary>
        /// Detaches every handle from its parent and empties the selection. A failure on one handle
        /// is ignored, so the rest are still removed.
        /// </summary>
        private void clearAllResizeControls()
        {
            foreach (DictionaryEntry de in resizeControls)
            {
                try
                {
                    ResizeControl rc = (ResizeControl)de.Value;
                    if (rc.HasParent)
                        rc.Parent.Controls.Remove(rc);
                }
                catch
                { }
            }
            resizeControls.Clear();
        }
        /// <summary>
        /// Adds c to the selection or removes it, then optionally syncs the grid and tree. Without
        /// Shift the old selection is cleared, so a click selects one control. With Shift, a
        /// control already selected is toggled off and any other is added.
        /// </summary>
        private void doConfig( Control c, bool doSynchTree)
        {
            string k = this.GetKey(c);

            if (active == 1)
            {
                // Plain click: the old handles go first.
                if ((Control.ModifierKeys & Keys.Shift) == 0 && resizeControls != null)
                    this.clearAllResizeControls();

                Control pc = c;

                // A TabPage is handled through its TabControl for placement, but the selection key
                // stays the page's key.
                if (c is TabPage)
                    pc = c.Parent;

                // Shift on an already selected key removes its handle from the same parent it was
                // added to, and refreshes the form to clear it from the screen.
                if ((Control.ModifierKeys & Keys.Shift) != 0 && resizeControls.ContainsKey(k))
                {
                    ResizeControl rc = (ResizeControl)resizeControls[k];
                    pc.Parent.Controls.Remove(rc);
                    TargetForm.Refresh();
                    resizeControls.Remove(k);
                }
                else
                {
                    ResizeControl rc = new ResizeControl(pc);
                    if (pc.Dock == DockStyle.None && ! (pc is Form) && !(pc.Parent is FlowLayoutPanel) && ! (pc.Parent is TableLayoutPanel))
                    {
                        // A handle is shown only for undocked controls that are not the form and
                        // not inside a flow or table layout. Example: the directive -Size still
                        // leaves Location configurable, so the handle is shown, while -Size
                        // -Location hides it.
                        string directive2 = this.propertiesExtender.GetDirective(pc);

                        // opt-out Size and Location based on Directive
                        if (IsPropertyConfigurable(directive2,"Size") || IsPropertyConfigurable(directive2,"Location"))
                        {

                            // check there is something to config
                            try
                            {
                                // An unregistered key gives a null wrapper. The
                                // NullReferenceException that follows is swallowed, so no handle
                                // appears.
                                PropertiesBase MyPropertiesBase = (PropertiesBase)ScreenControls[this.GetKey(pc)];
                                if (MyPropertiesBase.pbag.Properties.Contains("Size") || MyPropertiesBase.pbag.Properties.Contains("Location"))
                                {
                                    pc.Parent.Controls.Add(rc);
                                    TargetForm.Refresh();
                                }
                            }
                            catch
                            { }
                        }
                    }
                    else
                        rc.HasParent = false;					// still add it to the collection's even though not Form parent

                    // resizeControls is keyed by control key, so adding a key already present
                    // throws. After shift-removal the key is gone, which keeps this path valid.
                    resizeControlCount++;
                    resizeControls.Add(k, rc);
                    // Dragging or resizing a handle reports back through rc_ControlMoved and
                    // rc_ControlResized, which update the control's property bag.
                    rc.ControlMoved += new ControlMovedHandler(rc_ControlMoved);
                    rc.ControlResized += new ControlResizedHandler(rc_ControlResized);
                }

                if (doSynchTree)
                {
                    // The array is sized to resizeControls.Count, but only keys found in
                    // ScreenControls are filled in; it is then cut to those, as the grid takes no
                    // null object.
                    this.selectedBags = new PropertyBag[resizeControls.Count];
                    this.selectedBagCount = 0;
                    foreach (DictionaryEntry z in resizeControls)
                    {
                        if (ScreenControls.Contains(z.Key))
                        {
                            PropertiesControl ctrl_p = (PropertiesControl)ScreenControls[z.Key];
                            this.selectedBags[this.selectedBagCount] = ctrl_p.pbag;
                            this.selectedBagCount++;

                        }

                    }
                    Array.Resize(ref this.selectedBags, this.selectedBagCount);
                    propertyGrid.SelectedObjects = selectedBags;
                    // AfterSelect is detached while the tree selection is set in code, so
                    // tvControls_AfterSelect does not call doConfig again and clear a
                    // multi-selection.
                    pf.tvControls.AfterSelect -= new TreeViewEventHandler(tvControls_AfterSelect);
                    // With one bag, the tree follows the control and the align-left and align-top
                    // items are disabled. With several, the tree is hidden and alignment is
                    // enabled. With none, both stay as they were.
                    if (this.selectedBagCount == 1)
                    {
                        pf.tvControls.Visible = true;
                        pf.tvControls.SelectedNode = (TreeNode)TreeNodes[this.GetKey(c)];
                        pf.miLeft.Enabled = false;
                        pf.miTop.Enabled = false;
                    }
                    else if (this.selectedBagCount > 1)
                    {
                        pf.tvControls.SelectedNode = null;
                        pf.tvControls.Visible = false;
                        pf.miLeft.Enabled = true;
                        pf.miTop.Enabled = true;
                    }
                    pf.tvControls.AfterSelect += new TreeViewEventHandler(tvControls_AfterSelect);

                }
                
                // The label reflects the grid's selection, not this call's count alone, because
                // the grid keeps its earlier objects when doSynchTree is false.
                if (propertyGrid.SelectedObjects.Length > 1)
                    pf.selectedProperty.Text = "Multiple Controls";
                else
                    pf.selectedProperty.Text = c.Name;
            }
        }

        /// <summary>
        /// On mouse enter while editing, draws a reversible dashed frame in screen coordinates
        /// around the control and remembers the control for F12. Each arm adds one KeyDown
        /// subscription for hotKey.
        /// </summary>
        private void ArmConfig(object sender, EventArgs e)
        {
            if (active == 1)
            {
                Control c = (Control)sender;
                Console.WriteLine("Arm:" + c.Name);
                c.Parent.CreateGraphics().Dispose();
                Point cp = c.Parent.PointToScreen(c.Location);
                Size s = c.Size;
                // The frame reaches 3 pixels outside the control. Example: a 100x20 control at
                // screen point (50,40) gives the rectangle (47,37,106,26).
                Rectangle rec = new Rectangle(cp.X - 3, cp.Y - 3, s.Width + 6, s.Height + 6);
                ControlPaint.DrawReversibleFrame(rec, Color.Cyan, FrameStyle.Dashed);
                this.pf.Refresh();
                this.armedControl = c;
                TargetForm.KeyDown += new KeyEventHandler(hotKey);
            }
        }
        private void DisarmConfig(object sender, EventArgs e)
        {
            if (active == 1)
            {
                if (this.armedControl != null)
                {
                    TargetForm.Refresh();
                    // Removing the handler balances each add made in ArmConfig. The Refresh erases
                    // the reversible frame.
                    TargetForm.KeyDown -= new KeyEventHandler(hotKey);
                    this.armedControl = null;
                }
            }
        }
        /// <summary>
        /// F12 over the armed control selects it exactly as a click would, including tree sync.
        /// Ctrl is not checked here, so Ctrl+F12 also selects. HotKeys ignores Ctrl+F12 while the
        /// editor is open.
        /// </summary>
        private void hotKey(object sender, KeyEventArgs e)
        {
            if (active == 1)
            {
                if (e.KeyCode == Keys.F12)
                {
                    if (this.armedControl != null)
                    {
                        this.doConfig(this.armedControl, true);
                        this.armedControl = null;
                    }
                }
            }
        }
        /// <summary>
        /// When Size or Location is edited in the grid, every handle re-reads its control's
        /// position so the handles follow the new geometry.
        /// </summary>
        private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (active == 1)
            {
                if (e.ChangedItem.Label == "Size" || e.ChangedItem.Label == "Location")
                {
                    foreach (DictionaryEntry de in resizeControls)
                    {
                        ResizeControl rc = (ResizeControl)de.Value;
                        rc.refreshLocation();
                    }
                }
            }
        }
        public static void ShowData(DataSet s, string hdr)
        {
            foreach (DataTable t in s.Tables)
            {
                int i = 0;
                foreach (DataRow r2 in t.Rows)
                {
                    i++;
                    try
                    {
                        if (r2.RowState != DataRowState.Deleted)
                        {
                            foreach (DataColumn c in t.Columns)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// True exactly while the editor is open.
        /// </summary>
        public bool isActive{
        get{
                if (active == 1)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Copies the treeNode hierarchy into TreeView nodes depth first, sorting each child list
        /// first. Each node gets its key as text and Tag, plus an icon and colour by kind. It is
        /// stored in TreeNodes unless its key is already there, so with shared keys, such as
        /// several Context Menu nodes, only the first is reachable by key.
        /// </summary>
        private void popTree(TreeNode node, treeNode tnode)
        {
            ArrayList nl = tnode.SortedChildren();
            foreach (object o in nl)
            {
                treeNode n = (treeNode)o;
                TreeNode tn = new TreeNode(n.Key);
                tn.Tag = n.Key;
                if (tn.Tag.ToString() == _MAINMENU)
                {
                    tn.ImageIndex = (int)ControlIcon.mainmenu;
                    tn.ForeColor = Color.DarkRed;
                }
                else if (tn.Tag.ToString() == _CONTEXTMENU)
                {
                    tn.ImageIndex = (int)ControlIcon.contextmenu;
                    tn.ForeColor = Color.DarkRed;
                }
                else if (tn.Tag.ToString() == _DYNAMICLABELS)
                {
                    tn.ImageIndex = (int)ControlIcon.other;
                    tn.ForeColor = Color.Blue;
                }
                else if (ScreenControls.Contains(tn.Tag) && !(ScreenControls[tn.Tag] is Control))
                {
                    object scro = ((PropertiesBase)ScreenControls[tn.Tag]).MasterObject;
                    // Icons are chosen by the wrapper's MasterObject, and the first matching type
                    // wins. Subclasses such as CheckedListBox and TabPage are tested before their
                    // bases ListBox and Panel, so they keep their own icons.
                    if (scro is Button)
                        tn.ImageIndex = (int)ControlIcon.button;
                    else if (scro is CheckBox)
                        tn.ImageIndex = (int)ControlIcon.checkbox;
                    else if (scro is CheckedListBox)
                        tn.ImageIndex = (int)ControlIcon.checkedlistbox;
                    else if (scro is ComboBox)
                        tn.ImageIndex = (int)ControlIcon.combobox;
                    else if (scro is DataGrid)
                        tn.ImageIndex = (int)ControlIcon.datagrid;
                    else if (scro is DateTimePicker)
                        tn.ImageIndex = (int)ControlIcon.datetimepicker;
                    else if (scro is GroupBox)
                        tn.ImageIndex = (int)ControlIcon.groupbox;
                    else if (scro is Label)
                        tn.ImageIndex = (int)ControlIcon.label;
                    else if (scro is LinkLabel)
                        tn.ImageIndex = (int)ControlIcon.linklabel;
                    else if (scro is ListBox)
                        tn.ImageIndex = (int)ControlIcon.listbox;
                    else if (scro is ListView)
                        tn.ImageIndex = (int)ControlIcon.listview;
                    else if (scro is MonthCalendar)
                        tn.ImageIndex = (int)ControlIcon.monthcalendar;
                    else if (scro is PictureBox)
                        tn.ImageIndex = (int)ControlIcon.picturebox;
                    else if (scro is RadioButton)
                        tn.ImageIndex = (int)ControlIcon.radiobutton;
                    else if (scro is TabControl)
                        tn.ImageIndex = (int)ControlIcon.tabcontrol;
                    else if (scro is TabPage)
                        tn.ImageIndex = (int)ControlIcon.tabpage;
                    else if (scro is TextBox)
                        tn.ImageIndex = (int)ControlIcon.textbox;
                    else if (scro is TreeView)
                        tn.ImageIndex = (int)ControlIcon.treeview;
                    else if (scro is Form)
                        tn.ImageIndex = (int)ControlIcon.form;
                    else if (scro is MenuItem)
                        tn.ImageIndex = (int)ControlIcon.menuitem;
                    else if (scro is DataGridColumnStyle)
                        tn.ImageIndex = (int)ControlIcon.column;
                    else if (scro is ColumnHeader)
                        tn.ImageIndex = (int)ControlIcon.column;
                    else if (scro is Panel)
                        tn.ImageIndex = (int)ControlIcon.panel;

                    // Menu items are dark red, controls black, and columns blue, matching the
                    // colours of the pseudo nodes above.
                    if (scro is MenuItem)
                        tn.ForeColor = Color.DarkRed;
                    else if (scro is Control)
                        tn.ForeColor = Color.Black;
                    else
                        tn.ForeColor = Color.Blue;
                }
                else
                    tn.ImageIndex = (int)ControlIcon.none;
                tn.SelectedImageIndex = tn.ImageIndex;
                // Duplicate keys keep the first node found in the traversal.
                if (!TreeNodes.Contains(tn.Tag))
                    TreeNodes.Add(tn.Tag, tn);
                node.Nodes.Add(tn);
                popTree(tn, n);
                // Expands a control node whose first child, after sorting, is a control. Nodes
                // holding only columns or menus stay collapsed.
                if (n.ScreenItem is Control && n.Children.Count > 0)
                {
                    if (((treeNode)n.Children[0]).ScreenItem is Control)
                        tn.Expand();
                }
            }
        }
        private void debugTree(treeNode x, int i)
        {
        }
        /// <summary>
        /// Selects the node for itemKey and re-sorts its siblings. The key must be in TreeNodes,
        /// because rebuildBranch dereferences the selected node. Changing the selection can raise
        /// AfterSelect, which selects the item on the form.
        /// </summary>
        public void RebuildBranch(string itemKey)
        {
            TreeNode tn = (TreeNode)TreeNodes[itemKey];

            // select and dig up the pappy tree
            pf.tvControls.SelectedNode = tn;
            this.rebuildBranch();
        }
        /// <summary>
        /// Re-sorts the selected node's siblings by the current TabIndex of their controls, reusing
        /// the existing TreeNode objects. Nothing changes for the root, for a parent that is not a
        /// registered control, or when the parent control has one child. Only nodes that match a
        /// direct child control by key, or that are menu or label pseudo nodes, are added back.
        /// </summary>
        private void rebuildBranch()
        {
            pf.tvControls.SuspendLayout();

            TreeNode tn = pf.tvControls.SelectedNode;
            TreeNode father = tn.Parent;

            if (father != null)
            {
                // dig pappy's control tree into its Control, and re-bild the treeNode from it

                treeNode reTree = new treeNode("ROOT", null);
                Control c;
                if (this.ScreenControls[father.Tag.ToString()] is PropertiesControl)
                {
                    c = ((PropertiesControl)this.ScreenControls[father.Tag.ToString()]).MasterControl;
                    foreach (Control ci in c.Controls)
                    {
                        // Keys come straight from the extender here, and each child's TabIndex
                        // drives the sort through nodeSorter.
                        reTree.AddChild(new treeNode(propertiesExtender.GetKey(ci), ci));
                    }
                }
                // next push this back into Treeview

                if (reTree.Children.Count > 1)                // there are silbings
                {

                    // Maps each current child node's tag to the node, so the sorted keys can be
                    // turned back into the same TreeNode objects.
                    Hashtable ht = new Hashtable();
                    foreach (TreeNode tne in father.Nodes)
                    {
                        string tag = tne.Tag.ToString();
                        // Menus and extra labels are not child controls, and several context menus
                        // share one key, so they go into the sort as nodes of their own. Control
                        // keys must be unique, because a duplicate key makes Hashtable.Add throw.
                        if (tag == _MAINMENU || tag == _CONTEXTMENU || tag == _DYNAMICLABELS)
                            reTree.AddChild(new treeNode(tag, tne));
                        else
                            ht.Add(tag, tne);

                    }
                    // Clears and re-adds the same TreeNode objects, so the TreeNodes entries and
                    // the icons stay valid.
                    father.Nodes.Clear();
                    foreach (object o2 in reTree.SortedChildren())
                    {
                        treeNode tne = (treeNode)o2;
                        if (tne.ScreenItem is TreeNode)
                            father.Nodes.Add((TreeNode)tne.ScreenItem);
                        else if (ht.Contains(tne.Key))
                            father.Nodes.Add((TreeNode)ht[tne.Key]);
                    }
                    // Selects the originally chosen node again by key, after clearing its siblings
                    // moved the selection.
                    pf.tvControls.SelectedNode = (TreeNode)TreeNodes[tn.Tag.ToString()];
                    pf.tvControls.ResumeLayout();
                    pf.PGrid().Refresh();
                }
            }
        }
        /// <summary>
        /// Rebuilds the editor tree from controlTree. It clears the view and TreeNodes, adds the
        /// form's node as the root with the form icon, then lets popTree add everything below. It
        /// needs pf, so it runs inside EnterConfigMode.
        /// </summary>
        private void buildControlTree()
        {
            pf.tvControls.Nodes.Clear();
            TreeNodes = new Hashtable();
            debugTree(controlTree, 0);
            treeRoot = new TreeNode(this.controlTree.Key);
            treeRoot.Tag = this.controlTree.Key;
            treeRoot.ImageIndex = (int)ControlIcon.form;
            treeRoot.SelectedImageIndex = treeRoot.ImageIndex;
            TreeNodes.Add(this.controlTree.Key, treeRoot);			// add first node 
            pf.tvControls.Nodes.Add(treeRoot);
            popTree(treeRoot, this.controlTree);		// add children
            treeRoot.Expand();

        }
        void HotKeys(object sender, KeyEventArgs e)
        {
            // Ctrl+F12 opens the editor, but only when a theme is active, because settings are
            // stored per theme, and only once.
            if (e.KeyCode == Keys.F12 && e.Control == true && Flavour.FlavourDesc != "" && active == 0)
            {
                this.EnterConfigMode();
            }
        }

        /// <summary>
        /// Opens the editor. It creates the PropertyForm, wires its events, fills the tree, shows
        /// it and moves the target form beside it, then selects the form itself. It then hooks
        /// click and hover on every registered non-form control, raises FlavourEditStart and
        /// captures the bounds for Cancel.
        /// </summary>
        public void EnterConfigMode() 
        {
            this.pf = new PropertyForm();
            this.propertyGrid = pf.PGrid();
            this.propertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propertyGrid_PropertyValueChanged);
            this.pf.ResetOneProperty += new ResetOnePropertyHandler(this.pf_ResetOneProperty);
            this.pf.ClearProperty += new ClearPropertyHandler(this.pf_ClearProperty);
            this.pf.EditProperty += new EditPropertyHandler(this.pf_EditProperty);
            this.pf.ResetAllProperties += new ResetAllPropertiesHandler(this.pf_ResetAllProperties);
            this.pf.ResetScreen += new ResetScreenHandler(this.pf_ResetScreen);
            this.buildControlTree();
            this.pf.Show();
            // Puts the target form at the top of the screen, just right of the editor's width, so
            // the two sit side by side when the editor is at the left edge.
            TargetForm.Left = this.pf.Width;
            TargetForm.Top = 0;
            this.pf.Closed += new EventHandler(this.propertyFormClosed);
            this.pf.miLeft.Click += new EventHandler(this.miLeft_Click);
            this.pf.miTop.Click += new EventHandler(this.miTop_Click);
            this.pf.miSave.Click += new EventHandler(this.miSave_Click);
            this.pf.miCancel.Click += new EventHandler(this.miCancel_Click);
            this.pf.miUp.Click += new EventHandler(this.miUp_Click);
            this.pf.tvControls.MouseMove += new MouseEventHandler(this.tvControls_MouseMove);
            this.pf.miDown.Click += new EventHandler(this.miDown_Click);
            this.pf.tvControls.AfterSelect += new TreeViewEventHandler(this.tvControls_AfterSelect);

            active = 1;
            // active must already be 1, or doConfig does nothing. The form gets a selection entry
            // with HasParent false and no visible handle, and its bag fills the grid.
            this.doConfig(TargetForm,true);
            // AfterSelect was detached while doConfig set the tree selection, so Up and Down are
            // set here instead.
            pf.miUp.Enabled = false;
            pf.miDown.Enabled = false;
            string s = treeRoot.Text;
            treeRoot.Text = new string('=',120);
            treeRoot.Text = s;

            foreach (DictionaryEntry z in ScreenControls)
            {
                PropertiesBase p = (PropertiesBase)z.Value;
                if (p is PropertiesControl)
                {
                    PropertiesControl pc = (PropertiesControl)p;
                    if (!(pc.MasterControl is Form))
                    {
                        pc.MasterControl.Click += new EventHandler(this.MasterControl_Click);
                        pc.MasterControl.MouseLeave += new EventHandler(this.DisarmConfig);
                        pc.MasterControl.MouseEnter += new EventHandler(this.ArmConfig);
                    }
                }
            }

            if (this.editStartHandlers != null)
                this.editStartHandlers(this, new EventArgs());

            // The capture is keyed by Control reference for restoreBounds. It runs after the form
            // was moved beside the editor, so Cancel keeps that position.
            editBounds.Clear();
            foreach (DictionaryEntry z in ScreenControls)
            {
                if (z.Value is PropertiesControl)
                {
                    Control c = ((PropertiesControl)z.Value).MasterControl;
                    editBounds[c] = c.Bounds;
                }
            }
        }

        /// <summary>
        /// Handles a theme switch. Layout is suspended so controls move once. An open editor only
        /// has its grid refreshed; its tree and selection stay as they were.
        /// </summary>
        private void flavourSwitched(object sender, EventArgs e)
        {
            TargetForm.SuspendLayout();
            // ResetLabels must run before SetLabels, because it reads the outgoing theme's keys
            // from configSettings, which SetLabels clears.
            ResetLabels();
            SetLabels();
            TargetForm.ResumeLayout();
            if (pf != null && pf.Visible)
                // refresh the content
                pf.PGrid().Refresh();
        }

        /// <summary>
        /// If the editor is open, closing it goes through propertyFormClosed and saves pending
        /// changes before this object is disposed.
        /// </summary>
        private void TargetForm_Closed(object sender, EventArgs e)
        {
            if (active == 1)
                pf.Close();
            Dispose();
        }
    #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Cleans up managed state only. It clears the lookup tables and unsubscribes from the
        /// static FlavourSwitched event, which would otherwise keep this object reachable. Only the
        /// first call does any work.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)                 // If disposing equals false, the method has been called by the
            {                                   // runtime from inside the finalizer and you should not reference          
                                                // other objects. Only unmanaged resources can be disposed.

                if (disposing)
                {
                    ScreenControls.Clear();
                    TreeNodes.Clear();
                    configSettings.Clear();
                    resizeControls.Clear();
                    cMenus.Clear();
                    Flavour.FlavourSwitched -= new FlavourSwitchedHandler(this.flavourSwitched);
                }
            }
            disposed = true;
        }
        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        ~Config()      
        {
            Dispose(false);
        }
    #endregion
        /// <summary>
        /// After a handle is dragged, the wrapper for the sender's key re-reads its Location into
        /// the bag and the grid redraws.
        /// </summary>
        private void rc_ControlMoved(object sender, EventArgs e)
        {
            if (active == 1)
            {
                string k = this.GetKey(sender);
                if (ScreenControls.Contains(k))
                {
                    PropertiesControl pc = (PropertiesControl)ScreenControls[k];
                    pc.RefreshLocation();
                    this.propertyGrid.Refresh();
                }
            }
        }
        /// <summary>
        /// Same as rc_ControlMoved, but only the Size is re-read.
        /// </summary>
        private void rc_ControlResized(object sender, EventArgs e)
        {
            if (active == 1)
            {
                string k = this.GetKey(sender);
                if (ScreenControls.Contains(k))
                {
                    PropertiesControl pc = (PropertiesControl)ScreenControls[k];
                    pc.RefreshSize();	//control is only resized 
                    this.propertyGrid.Refresh();
                }
            }
        }

        /// <summary>
        /// Returns the extender's key for o, or an empty string when there is no extender or the
        /// key is null or blank. Callers treat an empty key as not registered. o must be a
        /// MarshalByRefObject, as controls, components, menu items and column styles are; anything
        /// else throws InvalidCastException.
        /// </summary>
        public string GetKey(object o){
            if (this.propertiesExtender != null)
            {
                string extenderKey = this.propertiesExtender.GetKey((MarshalByRefObject)o);
                if (extenderKey != null && extenderKey.Trim() != "")
                    return extenderKey;
            }
            return "";    
        }

        /// <summary>
        /// Clears the grid's selected property on every selected item. Each item's key is read from
        /// the DefaultValue of its bag's first property.
        /// </summary>
        private void pf_ClearProperty(object sender, EventArgs e)
        {
            string k = "";
            foreach (object o in (pf.PGrid().SelectedObjects))
            {
                PropertyBag pb = (PropertyBag)o;
                k = pb.Properties[0].DefaultValue.ToString();
                if (ScreenControls.Contains(k))
                {
                    PropertiesBase pc = (PropertiesBase)ScreenControls[k];
                    pc.Clear(pf.PGrid().SelectedGridItem.Label);
                }
            }
            pf.PGrid().Refresh();
        }

        /// <summary>
        /// Starts editing the grid's selected property on every selected item, finding each item
        /// through the key in its bag's first property.
        /// </summary>
        private void pf_EditProperty(object sender, EventArgs e)
        {
            string k = "";
            foreach (object o in (pf.PGrid().SelectedObjects))
            {
                PropertyBag pb = (PropertyBag)o;
                k = pb.Properties[0].DefaultValue.ToString();
                if (ScreenControls.Contains(k))
                {
                    PropertiesBase pc = (PropertiesBase)ScreenControls[k];
                    pc.Edit(pf.PGrid().SelectedGridItem.Label);
                }
            }
            pf.PGrid().Refresh();
        }

        /// <summary>
        /// Resets only the grid's selected property, for each selected item, to its default.
        /// </summary>
        private void pf_ResetOneProperty(object sender, EventArgs e)
        {
            string k = "";
            foreach (object o in (pf.PGrid().SelectedObjects))
            {
                PropertyBag pb = (PropertyBag)o;
                k = pb.Properties[0].DefaultValue.ToString();
                if (ScreenControls.Contains(k))
                {
                    PropertiesBase pc = (PropertiesBase)ScreenControls[k];
                    pc.Reset(pf.PGrid().SelectedGridItem.Label);
                }
            }
            pf.PGrid().Refresh();
        }

        /// <summary>
        /// Resets every property of each selected item, finding each item by the key held in its
        /// bag's first property.
        /// </summary>
        private void pf_ResetAllProperties(object sender, EventArgs e)
        {
            string k;
            foreach (object o in (pf.PGrid().SelectedObjects))
            {
                PropertyBag pb = (PropertyBag)o;
                k = pb.Properties[0].DefaultValue.ToString();
                if (ScreenControls.Contains(k))
                {
                    PropertiesBase pc = (PropertiesBase)ScreenControls[k];
                    pc.ResetAll();
                }
            }
            pf.PGrid().Refresh();
        }
        /// <summary>
        /// Resets every item that has a row in configSettings, refreshes the grid and removes all
        /// handles. Items without saved rows are left alone.
        /// </summary>
        private void pf_ResetScreen(object sender, EventArgs e)
        {
            ResetLabels();
            pf.PGrid().Refresh();
            this.clearAllResizeControls();
        }
        /// <summary>
        /// Tree selection drives the grid. A registered item shows its bag, and a control, grid
        /// column or list-view column selects its owning control on the form with doSynchTree
        /// false, so the tree is not updated in return. Up and Down are enabled only for controls
        /// that have a sibling in that direction.
        /// </summary>
        private void tvControls_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.pf.miUp.Enabled = false;
            this.pf.miDown.Enabled = false;
            // Main Menu and Context Menu nodes are excluded here. Extra Labels is registered, so
            // selecting it shows the dynamic labels' bag. Menu items show their bag without
            // touching the form selection.
            if (e.Node.Tag != null 
                && e.Node.Tag.ToString() != _MAINMENU && e.Node.Tag.ToString() != _CONTEXTMENU
                && ScreenControls.Contains(e.Node.Tag))
            {
                
                PropertiesBase pc = (PropertiesBase)ScreenControls[e.Node.Tag];
                pf.PGrid().SelectedObject = pc.pbag;
                if (ScreenControls[e.Node.Tag] is PropertiesControl)
                {
                    if (e.Node.NextNode != null)
                        this.pf.miDown.Enabled = true;
                    if (e.Node.PrevNode != null)
                        this.pf.miUp.Enabled = true;

                    PropertiesControl cc = (PropertiesControl)ScreenControls[e.Node.Tag];
                    this.doConfig(cc.MasterControl, false);
                }
                else if (ScreenControls[e.Node.Tag] is PropertiesGridColumn)
                {
                    PropertiesGridColumn pqc = (PropertiesGridColumn)ScreenControls[e.Node.Tag];
                    DataGridColumnStyle dgcs = (DataGridColumnStyle)pqc.MasterObject;
                    this.doConfig(dgcs.DataGridTableStyle.DataGrid, false);
                }
                else if (ScreenControls[e.Node.Tag] is PropertiesListViewColumn)
                {
                    PropertiesListViewColumn plc = (PropertiesListViewColumn)ScreenControls[e.Node.Tag];
                    ColumnHeader ch = (ColumnHeader)plc.MasterObject;
                    this.doConfig(ch.ListView, false);
                }
            }
            else
            {
                pf.PGrid().SelectedObject = null;
                pf.selectedProperty.Text = "";
                this.clearAllResizeControls();
            }
        }
        /// <summary>
        /// Shows the item's visible text as a tooltip over the tree: control text, menu text or
        /// column header. This happens only when the pointer reaches a node at a new sibling index.
        /// An empty text leaves the tooltip off.
        /// </summary>
        private void tvControls_MouseMove(object sender, MouseEventArgs e)
        {

            TreeNode tn = pf.tvControls.GetNodeAt(e.X, e.Y);
            if (tn != null)
            {
                int newNodeIndex = tn.Index;
                // The index is relative to the node's parent, so moving between nodes at the same
                // position in different branches does not refresh the tooltip.
                if (newNodeIndex != this.oldNodeIndex)
                {
                    this.oldNodeIndex = newNodeIndex;
                    if (pf.pfToolTip != null && pf.pfToolTip.Active)
                        pf.pfToolTip.Active = false;
                    if (tn.Tag != null)
                    {
                        string k = tn.Tag.ToString();
                        if (ScreenControls.Contains(k))
                        {

                            object o = ((PropertiesBase)ScreenControls[k]).MasterObject;
                            string s = "";
                            if (o is Control)
                            {
                                s = ((Control)o).Text;
                            }
                            else if (o is MenuItem)
                            {
                                s = ((MenuItem)o).Text;
                            }
                            else if (o is DataGridColumnStyle)
                            {
                                s = ((DataGridColumnStyle)o).HeaderText;
                            }
                            else if (o is ColumnHeader)
                            {
                                s = ((ColumnHeader)o).Text;
                            }
                            if (s != "")
                            {
                                pf.pfToolTip.SetToolTip(pf.tvControls, s);
                                pf.pfToolTip.Active = true;
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// A click on a registered control while editing selects it and syncs the tree. Holding
        /// Shift adds it to the selection or removes it.
        /// </summary>
        private void MasterControl_Click(object sender, EventArgs e)
        {
            if (active == 1)
            {

                this.doConfig((Control)sender,true);
            }
        }

        /// <summary>
        /// Needs an open editor, because pf is dereferenced.
        /// </summary>
        public void RefreshGrid()
        {
            this.pf.PGrid().Refresh();
        }
        
        /// <summary>
        /// Lines up the left edges of the shown selection with the first shown handle in Hashtable
        /// order. Positions are kept in screen coordinates and converted into each control's own
        /// parent, so controls in different containers line up on screen. A Point of (-1,-1) marks
        /// "not set yet".
        /// </summary>
        private void miLeft_Click(object sender, EventArgs e)
        {
            Point baseX = new Point(-1, -1);
            Point rcX = new Point(-1, -1);
            foreach (DictionaryEntry de in resizeControls)
            {
                ResizeControl rc = (ResizeControl)de.Value;
                if (rc.HasParent)
                {

                    // Example: if the first control's left edge is at screen X 200 and another
                    // control's parent starts at screen X 50, that control's Left becomes 150.
                    if (baseX.X == -1)
                        baseX = rc.Parent.PointToScreen(rc.BaseControl.Location);
                    else
                        rc.BaseControl.Left = rc.Parent.PointToClient(baseX).X;

                    if (rcX.X == -1)
                        rcX = rc.Parent.PointToScreen(rc.Location);
                    else
                        rc.Left = rc.Parent.PointToClient(rcX).X;
                }
            }

        }

        /// <summary>
        /// Same as miLeft_Click, but for top edges, using screen Y and each parent's client Y.
        /// </summary>
        private void miTop_Click(object sender, EventArgs e)
        {
            Point baseY = new Point(-1, -1);
            Point rcY = new Point(-1, -1);
            foreach (DictionaryEntry de in resizeControls)
            {
                ResizeControl rc = (ResizeControl)de.Value;
                if (rc.HasParent)
                {

                    if (baseY.Y == -1)
                        baseY = rc.Parent.PointToScreen(rc.BaseControl.Location);
                    else
                        rc.BaseControl.Top = rc.Parent.PointToClient(baseY).Y;

                    if (rcY.Y == -1)
                        rcY = rc.Parent.PointToScreen(rc.Location);
                    else
                        rc.Top = rc.Parent.PointToClient(rcY).Y;
                }
            }
        }

        /// <summary>
        /// Saving happens in propertyFormClosed, because active is still 1 when the window closes.
        /// </summary>
        private void miSave_Click(object sender, EventArgs e)
        {
            pf.Close();
        }

        /// <summary>
        /// Reverts everything to defaults, then reloads the saved theme and puts every control
        /// back where it sat when editing began, parents before children so anchoring cannot move
        /// them again. active is cleared before Close, so propertyFormClosed does not save.
        /// </summary>
        private void miCancel_Click(object sender, EventArgs e)
        {
            this.clearAllResizeControls();
            foreach (DictionaryEntry de in ScreenControls)
            {
                PropertiesBase pb = (PropertiesBase)de.Value;
                pb.ResetAll();
            }
            // Clears configSettings and applies the file again, which discards unsaved edits.
            this.SetLabels();
            this.restoreBounds(TargetForm);
            this.active = 0;
            pf.Close();

        }
        /// <summary>
        /// Controls without a captured rectangle, such as unregistered ones, keep their bounds, but
        /// their children are still visited.
        /// </summary>
        private void restoreBounds(Control c)
        {
            if (editBounds.Contains(c))
                c.Bounds = (Rectangle)editBounds[c];
            foreach (Control child in c.Controls)
                restoreBounds(child);
        }
        /// <summary>
        /// Swaps TabIndex between the selected control and the sibling above it through
        /// SetPropertyValue, then re-sorts the branch. Example: 4 (selected) and 2 (above) become 2
        /// and 4, so the selected node moves up. Pseudo nodes are not swapped, and the branch is
        /// only rebuilt.
        /// </summary>
        private void miUp_Click(object sender, EventArgs e)
        {
            TreeNode tn = pf.tvControls.SelectedNode;
            if (tn.PrevNode != null)
            {
                TreeNode tnUp = tn.PrevNode;
                object oDown = this.ScreenControls[tn.Tag.ToString()];
                object oUp = this.ScreenControls[tnUp.Tag.ToString()];
                if (oDown is PropertiesControl && oUp is PropertiesControl)
                {
                    Control cDown = ((PropertiesControl)oDown).MasterControl;
                    Control cUp = ((PropertiesControl)oUp).MasterControl;
                    int tempTabIndex = cDown.TabIndex;

                    ((PropertiesControl)oDown).SetPropertyValue("TabIndex", cUp.TabIndex);
                    ((PropertiesControl)oUp).SetPropertyValue("TabIndex", tempTabIndex);

                }
                this.rebuildBranch();

            }
        }

        /// <summary>
        /// Mirror of miUp_Click: swaps TabIndex with the sibling below, so the selected node moves
        /// down after the re-sort.
        /// </summary>
        private void miDown_Click(object sender, EventArgs e)
        {
            TreeNode tn = pf.tvControls.SelectedNode;
            if (tn.NextNode != null)
            {
                TreeNode tnDown = tn.NextNode;
                object oDown = this.ScreenControls[tn.Tag.ToString()];
                object oUp = this.ScreenControls[tnDown.Tag.ToString()];
                if (oDown is PropertiesControl && oUp is PropertiesControl)
                {
                    Control cDown = ((PropertiesControl)oDown).MasterControl;
                    Control cUp = ((PropertiesControl)oUp).MasterControl;
                    int tempTabIndex = cDown.TabIndex;

                    ((PropertiesControl)oDown).SetPropertyValue("TabIndex", cUp.TabIndex);
                    ((PropertiesControl)oUp).SetPropertyValue("TabIndex", tempTabIndex);

                }
                this.rebuildBranch();
            }
        }
        /// <summary>
        /// Defers a branch re-sort for itemKey until the application next goes idle. While one is
        /// pending, later requests are ignored, so only the first key is rebuilt.
        /// </summary>
        public void registerReorder(string itemKey)
        {
            if (this.isReordering == false)
            {
                this.isReordering = true;
                this.reorderItem = itemKey;
                Application.Idle += new EventHandler(Application_Idle);
            }
        }

        bool disposed;
        public bool isReordering;
        string reorderItem;


        /// <summary>
        /// Unsubscribes first so it runs once per request, then clears the flag so new requests can
        /// queue. Both calls that follow use pf, so the editor must be open.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            Application.Idle -= new EventHandler(Application_Idle);
            this.isReordering = false;
            this.RebuildBranch(this.reorderItem);
            this.RefreshGrid();
        }

        /// <summary>
        /// Reads +/- switches from a space-separated directive. -Name excludes; otherwise +Name
        /// includes. Any other + turns the directive into an allow-list that excludes unnamed
        /// properties. Example: +Text makes Size not configurable, while INNER leaves it
        /// configurable. A switch counts only before a space or at the end, so -Sizer does not
        /// exclude Size.
        /// </summary>
        private bool IsPropertyConfigurable(string directive, string propertyName)
        {
            // first note '+' or '-' which will NOT be configurable
            if (directive.IndexOf("-" + propertyName + " ") != -1 
                || directive.EndsWith("-" + propertyName) )
                return false;

            if (directive.IndexOf("+" + propertyName + " ") != -1
                || directive.EndsWith("+" + propertyName) )
                return true;

            // A + for some other property means only the listed properties are configurable.
            if (directive.IndexOf("+") != -1)
                return false;

            return true;
        
        }
        FlavourEditStartHandler editStartHandlers;
        /// <summary>
        /// Explicit accessors keep the subscribers in editStartHandlers, which EnterConfigMode
        /// checks for null and invokes.
        /// </summary>
        public event FlavourEditStartHandler FlavourEditStart
        { 
            add{
                editStartHandlers += value;		// add it to the stack of handlers 
            }
            remove{
                editStartHandlers -= value;
            }
        }
        FlavourEditFinishHandler editFinishHandlers;
        /// <summary>
        /// Explicit accessors keep the subscribers in editFinishHandlers, which propertyFormClosed
        /// checks for null and invokes.
        /// </summary>
        public event FlavourEditFinishHandler FlavourEditFinish
        { 
            add{
                editFinishHandlers += value;		// add it to the stack of handlers 
            }
            remove{
                editFinishHandlers -= value;
            }
        }
    }
}
