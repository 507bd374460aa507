/*
 * A docked editor form that shows a control tree above a property grid, with a toolbar and a grid
 * context menu. Clicks on the reset, clear and edit items become argument-free events that outside
 * code subscribes to; the per-property events fire only while the grid has a selected item.
 * Outside code reaches the grid through PGrid() and the tree through the public tvControls field,
 * and it fills both. Toolbar buttons are public fields too, so their visibility and text can be
 * changed from outside.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;


namespace FlavourWinLib 
{
    /// <summary>
    /// All five delegates share the EventHandler signature, and this form always passes a fresh,
    /// empty EventArgs to them.
    /// </summary>
    public delegate void ResetOnePropertyHandler(object sender, EventArgs e);
    public delegate void ResetAllPropertiesHandler(object sender, EventArgs e);
    public delegate void ResetScreenHandler(object sender, EventArgs e);
    public delegate void ClearPropertyHandler(object sender, EventArgs e);
    public delegate void EditPropertyHandler(object sender, EventArgs e);


    /// <summary>
    /// Docked editor: control tree above, property grid below. Its events carry no details, so
    /// handlers read the selection through PGrid() or tvControls.
    /// </summary>
    public class PropertyForm : Form
    {	
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		/// <summary>
		/// Public; the form itself never adds nodes, it only hides and shows the tree during a
		/// screen reset.
		/// </summary>
		public System.Windows.Forms.TreeView tvControls;
		private System.Windows.Forms.ImageList treeIcons;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.ToolTip pfToolTip;
		private System.Windows.Forms.ImageList toolbarGifs;
		public System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		/// <summary>
		/// The designer starts miLeft, miTop, miReset, miResetAll and miResetScreen hidden, so they
		/// appear only if outside code sets Visible to true.
		/// </summary>
		public System.Windows.Forms.ToolStripButton miSave;
		public System.Windows.Forms.ToolStripButton miCancel;
		public System.Windows.Forms.ToolStripButton miLeft;
		public System.Windows.Forms.ToolStripButton miTop;
		public System.Windows.Forms.ToolStripButton miUp;
		public System.Windows.Forms.ToolStripSplitButton miReset;
		public System.Windows.Forms.ToolStripMenuItem miResetOne;
		public System.Windows.Forms.ToolStripMenuItem miResetAll;
		public System.Windows.Forms.ToolStripMenuItem miResetScreen;
		public System.Windows.Forms.ToolStripMenuItem miOK;
		public System.Windows.Forms.ToolStripButton miDown;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		public System.Windows.Forms.ToolStripTextBox themeName;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem cmReset;
		private System.Windows.Forms.ToolStripMenuItem cmClear;
		public System.Windows.Forms.ToolStrip toolStrip2;
		/// <summary>
		/// Starts with no text and zero width; outside code sets its text.
		/// </summary>
		public System.Windows.Forms.ToolStripLabel selectedProperty;
		private System.Windows.Forms.Panel lowerPanel;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.ToolStripMenuItem cmEdit;
		private System.ComponentModel.IContainer components;

		public PropertyForm()
		{
			InitializeComponent();
			// Set after InitializeComponent, because the box does not exist before that call.
			themeName.Text = Flavour.FlavourDesc;
			// Mono sizes a tool strip text box by its text, so an empty box shrinks to nothing and
			// takes no typing; the box keeps its designed width as it does on Windows.
			themeName.TextBox.MinimumSize = themeName.TextBox.MaximumSize = new Size(120, 0);
		}
		
		/// <summary>
		/// The grid field is private, so this is the only way outside code reaches it.
		/// </summary>
		public System.Windows.Forms.PropertyGrid PGrid() { 
			return propertyGrid1; 
		}

		protected override void Dispose(bool disposing)
		{
			// components owns the context menu, both image lists and the tooltip, because each was
			// created with it as container.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Forms Designer generated code
		/// <summary>
		/// The layout nests as follows: panel2 fills the form, with toolStrip1 on top and the split
		/// container below it. The split holds the tree in its upper panel (316 px) and lowerPanel
		/// in the other, which stacks toolStrip2 over the grid.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(PropertyForm));
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmReset = new System.Windows.Forms.ToolStripMenuItem();
            this.cmClear = new System.Windows.Forms.ToolStripMenuItem();
            this.cmEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tvControls = new System.Windows.Forms.TreeView();
            this.treeIcons = new System.Windows.Forms.ImageList(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lowerPanel = new System.Windows.Forms.Panel();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.selectedProperty = new System.Windows.Forms.ToolStripLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.themeName = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.miSave = new System.Windows.Forms.ToolStripButton();
            this.miCancel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miLeft = new System.Windows.Forms.ToolStripButton();
            this.miTop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miUp = new System.Windows.Forms.ToolStripButton();
            this.miDown = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.miReset = new System.Windows.Forms.ToolStripSplitButton();
            this.miResetOne = new System.Windows.Forms.ToolStripMenuItem();
            this.miResetAll = new System.Windows.Forms.ToolStripMenuItem();
            this.miResetScreen = new System.Windows.Forms.ToolStripMenuItem();
            this.miOK = new System.Windows.Forms.ToolStripMenuItem();
            this.toolbarGifs = new System.Windows.Forms.ImageList(this.components);
            this.pfToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.lowerPanel.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.ContextMenuStrip = this.contextMenuStrip1;
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 25);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(318, 280);
            this.propertyGrid1.TabIndex = 1;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmReset,
            this.cmClear,
            this.cmEdit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.ShowImageMargin = false;
            this.contextMenuStrip1.Size = new System.Drawing.Size(183, 70);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // cmReset
            // 
            this.cmReset.Name = "cmReset";
            this.cmReset.Size = new System.Drawing.Size(127, 22);
            this.cmReset.Text = "Reset";
            this.cmReset.Click += new System.EventHandler(this.tResetOne_Click);
            // 
            // cmClear
            // 
            this.cmClear.Name = "cmClear";
            this.cmClear.Size = new System.Drawing.Size(127, 22);
            this.cmClear.Text = "Clear";
            this.cmClear.Click += new System.EventHandler(this.tClear_Click);
            // 
            // cmEdit
            // 
            this.cmEdit.Name = "cmEdit";
            this.cmEdit.Size = new System.Drawing.Size(182, 22);
            this.cmEdit.Text = "Copy to Desktop and Edit";
            this.cmEdit.Click += new System.EventHandler(this.cmEdit_Click);
            // 
            // tvControls
            // 
            this.tvControls.BackColor = System.Drawing.Color.Lavender;
            this.tvControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvControls.ForeColor = System.Drawing.SystemColors.WindowText;
            this.tvControls.FullRowSelect = true;
            this.tvControls.HideSelection = false;
            this.tvControls.ImageIndex = 24;
            this.tvControls.ImageList = this.treeIcons;
            this.tvControls.Indent = 15;
            this.tvControls.Location = new System.Drawing.Point(0, 0);
            this.tvControls.Name = "tvControls";
            this.tvControls.SelectedImageIndex = 24;
            this.tvControls.Size = new System.Drawing.Size(318, 316);
            this.tvControls.TabIndex = 3;
            // 
            // treeIcons
            // 
            this.treeIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeIcons.ImageStream")));
            this.treeIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.treeIcons.Images.SetKeyName(0, "");
            this.treeIcons.Images.SetKeyName(1, "");
            this.treeIcons.Images.SetKeyName(2, "");
            this.treeIcons.Images.SetKeyName(3, "");
            this.treeIcons.Images.SetKeyName(4, "");
            this.treeIcons.Images.SetKeyName(5, "");
            this.treeIcons.Images.SetKeyName(6, "");
            this.treeIcons.Images.SetKeyName(7, "");
            this.treeIcons.Images.SetKeyName(8, "");
            this.treeIcons.Images.SetKeyName(9, "");
            this.treeIcons.Images.SetKeyName(10, "");
            this.treeIcons.Images.SetKeyName(11, "");
            this.treeIcons.Images.SetKeyName(12, "");
            this.treeIcons.Images.SetKeyName(13, "");
            this.treeIcons.Images.SetKeyName(14, "");
            this.treeIcons.Images.SetKeyName(15, "");
            this.treeIcons.Images.SetKeyName(16, "");
            this.treeIcons.Images.SetKeyName(17, "");
            this.treeIcons.Images.SetKeyName(18, "");
            this.treeIcons.Images.SetKeyName(19, "");
            this.treeIcons.Images.SetKeyName(20, "");
            this.treeIcons.Images.SetKeyName(21, "");
            this.treeIcons.Images.SetKeyName(22, "");
            this.treeIcons.Images.SetKeyName(23, "");
            this.treeIcons.Images.SetKeyName(24, "");
            this.treeIcons.Images.SetKeyName(25, "");
            this.treeIcons.Images.SetKeyName(26, "");
            this.treeIcons.Images.SetKeyName(27, "");
            this.treeIcons.Images.SetKeyName(28, "");
            this.treeIcons.Images.SetKeyName(29, "");
            this.treeIcons.Images.SetKeyName(30, "");
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.splitContainer1);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.toolStrip1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(318, 650);
            this.panel2.TabIndex = 5;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvControls);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lowerPanel);
            this.splitContainer1.Size = new System.Drawing.Size(318, 625);
            this.splitContainer1.SplitterDistance = 316;
            this.splitContainer1.TabIndex = 8;
            // 
            // lowerPanel
            // 
            this.lowerPanel.Controls.Add(this.propertyGrid1);
            this.lowerPanel.Controls.Add(this.toolStrip2);
            this.lowerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lowerPanel.Location = new System.Drawing.Point(0, 0);
            this.lowerPanel.Name = "lowerPanel";
            this.lowerPanel.Size = new System.Drawing.Size(318, 305);
            this.lowerPanel.TabIndex = 7;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectedProperty});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(318, 25);
            this.toolStrip2.TabIndex = 7;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // selectedProperty
            // 
            this.selectedProperty.Name = "selectedProperty";
            this.selectedProperty.Size = new System.Drawing.Size(0, 22);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.PowderBlue;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(0, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(318, 625);
            this.label1.TabIndex = 4;
            this.label1.Text = "(Multiple Controls)";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.themeName,
            this.toolStripSeparator4,
            this.miSave,
            this.miCancel,
            this.toolStripSeparator1,
            this.miLeft,
            this.miTop,
            this.toolStripSeparator2,
            this.miUp,
            this.miDown,
            this.toolStripSeparator3,
            this.miReset});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(318, 25);
            this.toolStrip1.TabIndex = 6;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(43, 22);
            this.toolStripLabel1.Text = "Theme:";
            // 
            // themeName
            // 
            this.themeName.Name = "themeName";
            this.themeName.Size = new System.Drawing.Size(120, 25);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // miSave
            // 
            this.miSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miSave.Image = global::FlavourWinLib.Properties.Resources.save;
            this.miSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miSave.Name = "miSave";
            this.miSave.Size = new System.Drawing.Size(23, 22);
            this.miSave.Text = "Save Changes";
            this.miSave.Click += new System.EventHandler(this.tSave_Click);
            // 
            // miCancel
            // 
            this.miCancel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miCancel.Image = global::FlavourWinLib.Properties.Resources.cancel;
            this.miCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miCancel.Name = "miCancel";
            this.miCancel.Size = new System.Drawing.Size(23, 22);
            this.miCancel.Text = "Cancel Changes";
            this.miCancel.Click += new System.EventHandler(this.tCancel_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // miLeft
            // 
            this.miLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miLeft.Image = global::FlavourWinLib.Properties.Resources.left;
            this.miLeft.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miLeft.Name = "miLeft";
            this.miLeft.Size = new System.Drawing.Size(23, 22);
            this.miLeft.Text = "Align Left";
            this.miLeft.Visible = false;
            this.miLeft.Click += new System.EventHandler(this.tLeft_Click);
            // 
            // miTop
            // 
            this.miTop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miTop.Image = global::FlavourWinLib.Properties.Resources.top;
            this.miTop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miTop.Name = "miTop";
            this.miTop.Size = new System.Drawing.Size(23, 22);
            this.miTop.Text = "Align Top";
            this.miTop.Visible = false;
            this.miTop.Click += new System.EventHandler(this.tTop_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            this.toolStripSeparator2.Visible = false;
            // 
            // miUp
            // 
            this.miUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miUp.Image = global::FlavourWinLib.Properties.Resources.up;
            this.miUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miUp.Name = "miUp";
            this.miUp.Size = new System.Drawing.Size(23, 22);
            this.miUp.Text = "Move Up";
            this.miUp.Click += new System.EventHandler(this.tUp_Click);
            // 
            // miDown
            // 
            this.miDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miDown.Image = global::FlavourWinLib.Properties.Resources.down;
            this.miDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miDown.Name = "miDown";
            this.miDown.Size = new System.Drawing.Size(23, 22);
            this.miDown.Text = "Move Down";
            this.miDown.Click += new System.EventHandler(this.tDown_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // miReset
            // 
            this.miReset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miReset.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miResetOne,
            this.miResetAll,
            this.miResetScreen});
            this.miReset.Image = global::FlavourWinLib.Properties.Resources.reset;
            this.miReset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miReset.Name = "miReset";
            this.miReset.Size = new System.Drawing.Size(32, 22);
            this.miReset.Text = "Reset Properties";
            this.miReset.Visible = false;
            // 
            // miResetOne
            // 
            this.miResetOne.Name = "miResetOne";
            this.miResetOne.Size = new System.Drawing.Size(202, 22);
            this.miResetOne.Text = "Reset Selected Property";
            this.miResetOne.ToolTipText = "Reset the selected property";
            this.miResetOne.Click += new System.EventHandler(this.tResetOne_Click);
            // 
            // miResetAll
            // 
            this.miResetAll.Name = "miResetAll";
            this.miResetAll.Size = new System.Drawing.Size(202, 22);
            this.miResetAll.Text = "Reset All Properties";
            this.miResetAll.ToolTipText = "Reset all properties";
            this.miResetAll.Visible = false;
            this.miResetAll.Click += new System.EventHandler(this.tResetAll_Click);
            // 
            // miResetScreen
            // 
            this.miResetScreen.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miOK});
            this.miResetScreen.Name = "miResetScreen";
            this.miResetScreen.Size = new System.Drawing.Size(202, 22);
            this.miResetScreen.Text = "Reset Screen";
            this.miResetScreen.ToolTipText = "Reset the whole screen";
            this.miResetScreen.Visible = false;
            this.miResetScreen.Click += new System.EventHandler(this.tResetScreen_Click);
            // 
            // miOK
            // 
            this.miOK.Name = "miOK";
            this.miOK.Size = new System.Drawing.Size(99, 22);
            this.miOK.Text = "OK";
            this.miOK.ToolTipText = "Confirm resetting the whole screen";
            this.miOK.Click += new System.EventHandler(this.tOK_Click);
            // 
            // toolbarGifs
            // 
            this.toolbarGifs.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("toolbarGifs.ImageStream")));
            this.toolbarGifs.TransparentColor = System.Drawing.Color.Transparent;
            this.toolbarGifs.Images.SetKeyName(0, "");
            this.toolbarGifs.Images.SetKeyName(1, "");
            this.toolbarGifs.Images.SetKeyName(2, "");
            this.toolbarGifs.Images.SetKeyName(3, "");
            this.toolbarGifs.Images.SetKeyName(4, "");
            this.toolbarGifs.Images.SetKeyName(5, "");
            this.toolbarGifs.Images.SetKeyName(6, "");
            this.toolbarGifs.Images.SetKeyName(7, "");
            this.toolbarGifs.Images.SetKeyName(8, "");
            this.toolbarGifs.Images.SetKeyName(9, "");
            this.toolbarGifs.Images.SetKeyName(10, "");
            this.toolbarGifs.Images.SetKeyName(11, "");
            this.toolbarGifs.Images.SetKeyName(12, "");
            this.toolbarGifs.Images.SetKeyName(13, "");
            this.toolbarGifs.Images.SetKeyName(14, "");
            this.toolbarGifs.Images.SetKeyName(15, "");
            this.toolbarGifs.Images.SetKeyName(16, "");
            this.toolbarGifs.Images.SetKeyName(17, "");
            this.toolbarGifs.Images.SetKeyName(18, "");
            this.toolbarGifs.Images.SetKeyName(19, "");
            this.toolbarGifs.Images.SetKeyName(20, "");
            this.toolbarGifs.Images.SetKeyName(21, "");
            this.toolbarGifs.Images.SetKeyName(22, "");
            this.toolbarGifs.Images.SetKeyName(23, "");
            this.toolbarGifs.Images.SetKeyName(24, "");
            this.toolbarGifs.Images.SetKeyName(25, "");
            this.toolbarGifs.Images.SetKeyName(26, "");
            // 
            // PropertyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(318, 650);
            this.Controls.Add(this.panel2);
            this.KeyPreview = true;
            this.Name = "PropertyForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Property Editor";
            this.Load += new System.EventHandler(this.PropertyForm_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.lowerPanel.ResumeLayout(false);
            this.lowerPanel.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Opens at the top-left corner, as tall as the primary screen's working area.
		/// </summary>
		private void PropertyForm_Load(object sender, EventArgs e) {
			// initial size and position
			this.Height = Screen.PrimaryScreen.WorkingArea.Height;
			this.Left = 0;
			this.Top = 0;
		}

		/// <summary>
		/// Each event is raised only when it has at least one subscriber, so with none a click does
		/// nothing.
		/// </summary>
		public event ResetOnePropertyHandler ResetOneProperty;
		public event ResetAllPropertiesHandler ResetAllProperties;
		public event ResetScreenHandler ResetScreen;
		public event ClearPropertyHandler ClearProperty;
		public event EditPropertyHandler EditProperty;
		/// <summary>
		/// Save, Cancel, Left, Top, Up and Down clicks raise no event from this form.
		/// </summary>
		private void tSave_Click(object sender, EventArgs e) {

		}
		private void tCancel_Click(object sender, EventArgs e) {

		}
		private void tLeft_Click(object sender, EventArgs e) {

		}
		private void tTop_Click(object sender, EventArgs e) {

		}
		private void tUp_Click(object sender, EventArgs e) {

		}
		private void tDown_Click(object sender, EventArgs e) {

		}
		/// <summary>
		/// Shared by the toolbar item and the context menu. It does nothing without a selected grid
		/// item or a subscriber.
		/// </summary>
		private void tResetOne_Click(object sender, EventArgs e) {
			GridItem gi = propertyGrid1.SelectedGridItem;
			if (gi != null && ResetOneProperty != null) {
				ResetOneProperty(this, new System.EventArgs());
			}
		}
		private void tClear_Click(object sender, EventArgs e) {
			GridItem gi = propertyGrid1.SelectedGridItem;
			if (gi != null && ClearProperty != null) {
				ClearProperty(this, new System.EventArgs());
			}
		}
		/// <summary>
		/// Unlike Reset One, this does not need a selected grid item.
		/// </summary>
		private void tResetAll_Click(object sender, EventArgs e) {
			if (ResetAllProperties != null) {
				ResetAllProperties(this, new System.EventArgs());
			}
		}
		/// <summary>
		/// Clicking Reset Screen itself raises nothing; only its OK sub-item raises ResetScreen.
		/// </summary>
		private void tResetScreen_Click(object sender, EventArgs e) {

		}

		/// <summary>
		/// Raised only from the OK sub-item, which acts as the confirmation step. The tree is
		/// hidden while handlers rebuild the screen and shown again afterwards; if a handler
		/// throws, it stays hidden.
		/// </summary>
		private void tOK_Click(object sender, EventArgs e) {
			if (ResetScreen != null) {
				tvControls.Visible = false;
				ResetScreen(this, new System.EventArgs());
				tvControls.Visible = true;
			}
		}

		private void cmEdit_Click(object sender, EventArgs e) {
			GridItem gi = propertyGrid1.SelectedGridItem;
			if (gi != null && EditProperty != null) {
				EditProperty(this, new System.EventArgs());
			}
		}

		/// <summary>
		/// Edit and Clear are offered only for grid items whose text contains "Image". With no
		/// selection, the items keep the visibility they had the last time the menu opened.
		/// </summary>
		private void contextMenuStrip1_Opening(object sender, CancelEventArgs e) {
			GridItem gi = propertyGrid1.SelectedGridItem;
			if (gi != null) {
				// The match is case-sensitive, so an item labelled "BackgroundImage" shows Edit
				// and Clear, while one labelled "backgroundimage" does not. Reset stays visible in
				// every case.
				if (gi.ToString().Contains("Image")) {
					cmEdit.Visible = true;
					cmClear.Visible = true;
				} else {
					cmEdit.Visible = false;
					cmClear.Visible = false;
				}
			}
		}
    }
}
