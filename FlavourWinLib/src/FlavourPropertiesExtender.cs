/*
 * Adds two string properties, Key and Directive, to controls, menu items, list view column headers
 * and data grid column styles through the Windows Forms extender mechanism. Values are stored per
 * extended object in two hashtables, and setting null or an empty string removes the entry. A
 * Directive with no entry reads as an empty string, while a Key with no entry falls back to a name
 * derived from the object.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace FlavourWinLib {
	[ProvideProperty("Key", typeof(MarshalByRefObject))]
	[ProvideProperty("Directive", typeof(MarshalByRefObject))]
	public class FlavourPropertiesExtender : System.ComponentModel.Component, IExtenderProvider {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		/// <summary>
		/// Both tables are keyed by the extended object itself and hold only nonempty strings.
		/// </summary>
		private Hashtable directives;
		private Hashtable keys;

		public FlavourPropertiesExtender() {
			directives = new Hashtable();
			keys = new Hashtable();
		}

		public FlavourPropertiesExtender(IContainer parent)
			: this() {
			parent.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// Narrows the MarshalByRefObject type named in the ProvideProperty attributes to these
		/// four kinds of objects.
		/// </summary>
		bool IExtenderProvider.CanExtend(object o) {
			if (o is Control || o is MenuItem || o is ColumnHeader || o is DataGridColumnStyle) {
				return true;
			}
			return false;
		}

		[Category("Flavour Configuration")]
		public string GetDirective(MarshalByRefObject c) {
			string directive = (string)directives[c];
			if (directive == null) {
				directive = string.Empty;
			}
			return directive;
		}

		public void SetDirective(MarshalByRefObject c, string value) {
			if (value == null) {
				value = string.Empty;
			}
			if (value.Length == 0) {
				directives.Remove(c);
			} else {
				directives[c] = value;
			}
		}

		[Category("Flavour Configuration")]
		public string GetKey(MarshalByRefObject c) {
			string key = (string)keys[c];
			if (key == null) {
				key = DefaultKey(c);
			}
			return key;
		}

		public void SetKey(MarshalByRefObject c, string value) {
			if (value == null) {
				value = string.Empty;
			}
			// Removing rather than storing an empty value lets GetKey go back to the derived
			// default.
			if (value.Length == 0) {
				keys.Remove(c);
			} else {
				keys[c] = value;
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Separators and untitled items or headers yield an empty key.
		/// </summary>
		private string DefaultKey(object o) {
			if (o is MenuItem) {
				MenuItem menuItem = (MenuItem)o;
				if (menuItem.Text == "" || menuItem.Text == "-") {
					return "";
				}
				// For example, the text "&Save As" gives "mnuSaveAs".
				return "mnu" + menuItem.Text.Replace(" ", "").Replace("&", "");
			}
			if (o is DataGridColumnStyle) {
				DataGridColumnStyle column = (DataGridColumnStyle)o;
				return "col" + column.MappingName;
			}
			if (o is ColumnHeader) {
				ColumnHeader header = (ColumnHeader)o;
				if (header.Text == "") {
					return "";
				}
				return "col" + header.Text.Replace(" ", "");
			}
			if (o is Form) {
				return ((Form)o).Name;
			}
			if (o is Control) {
				Control c = (Control)o;
				return c.Name;
			}
			return "";
		}
	}
}
