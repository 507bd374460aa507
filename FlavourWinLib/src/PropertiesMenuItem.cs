using System;
using System.Windows.Forms;

namespace FlavourWinLib
{
	/// <summary>
	/// Properties for menu item object
	/// </summary>
	public class PropertiesMenuItem : PropertiesBase
	{
		public const string _TEXT = "Text";
		private const string _VISIBLE = "Visible";

		private System.Windows.Forms.MenuItem MasterItem;

		private string savedText ;

		public PropertiesMenuItem(Config cf, 
								MenuItem mi,
								string itemKey) : base(cf, mi, itemKey)
		{
			MasterItem = mi;

			string directive = cf.propertiesExtender.GetDirective(mi);

			// A "-TEXT" directive on the item keeps Text out of the property bag, so the editor
			// never shows or edits it.
			if (directive.IndexOf("-TEXT") == -1)
			{
				pbag.Properties.Add(new PropertySpec(_TEXT, typeof(string),
							null, null, 
							mi.Text));
			}
			// Captured even when Text is excluded, so that pbag_GetValue always has a caption to
			// return.
			savedText = mi.Text;
	
			if (directive.IndexOf("-VISIBLE") == -1)
			{
				pbag.Properties.Add(new PropertySpec(_VISIBLE, typeof(bool),
							null, null, 
							mi.Visible));
			}

			pbag.GetValue += new PropertySpecEventHandler(pbag_GetValue);		
			pbag.SetValue += new PropertySpecEventHandler(pbag_SetValue);
		}

		public override void  DeserializeAll(string ItemKey)
		{
			// Look up the area corresponding to the master ID in the config dataset
			// for this screen
			if (configRow == null)
			{
				configRow = ParentConfig.configSettings.ScreenConfig.FindByItemKey(ItemKey);
			}

			// Deserialize the item level properties into the master UI item
			if (configRow != null)
			{
				// Text
				if (!configRow.IsTextNull())
				{
					// savedText must follow the menu caption, because the editor reads the caption
					// from savedText rather than from the menu item.
					savedText = configRow.Text;
					MasterItem.Text = configRow.Text;
				}
				// Visible
				if (!configRow.IsVisibleNull())
				{
					MasterItem.Visible = DeserializeBoolean(configRow.Visible);
				}
			}
		}

		public override void ResetAll()
		{
			// Force defaults onto underlying form items - 
			// these should usually reflect dynamic attribute values
			foreach (PropertySpec thisSpec in pbag.Properties)
			{
				// This runs while configRow still exists, so each default is also written into the
				// row before it is deleted below.
				SetValue(thisSpec.Name, thisSpec.DefaultValue);
			}

			// Kill off configRow so that the defaults will not
			// fire off record changes
			if (configRow != null) 
			{
				configRow.Delete();
			}
			// Nulled so that a later edit gets its row again through SynchronizeRow.
			configRow = null;
		}

		public override void Reset(string PropertyKey)
		{
			// A key that is unknown, or excluded by a directive, gives a negative position and is
			// ignored.
			int pos = pbag.Properties.IndexOf(PropertyKey);
			if (pos >= 0)
			{
				PropertySpec thisSpec = pbag.Properties[pos] ;
				SetValue(thisSpec.Name, thisSpec.DefaultValue);
			}
		}

		public override void Clear(string PropertyKey)
		{
			try
			{
				int pos = pbag.Properties.IndexOf(PropertyKey);
				if (pos >= 0)
				{
					PropertySpec thisSpec = pbag.Properties[pos];
					SynchronizeRow();
					// Text is cleared with "" because SetValue calls ToString on the value; Visible
					// has no empty value, and the cast of null to bool fails into the catch.
					SetValue(thisSpec.Name, thisSpec.TypeName.Contains("String") ? "" : null);
				}
			}
			catch
			{}
		}
		public override void Edit(string PropertyKey)
		{
			// There are no any sophisticated things at this level
		}


		private void pbag_GetValue(object sender, PropertySpecEventArgs e)
		{
			switch (e.Property.Name)
			{
				case _TEXT		: e.Value = savedText; break;
				case _VISIBLE	: e.Value = MasterItem.Visible; break;
			}
		}

		private void pbag_SetValue(object sender, PropertySpecEventArgs e)
		{
			// The row has to be in place first, because SetValue records a change only when
			// configRow is non-null.
			SynchronizeRow();
			SetValue(e.Property.Name, e.Value);
		} 

		private void SetValue(string pName, object o)
		{
			switch (pName)
			{
				case _TEXT		: 
					// A value equal to the default is stored as an empty string rather than as the
					// text itself.
					if (configRow != null) {configRow.Text = (isDefault(o, pName)) ? "" : o.ToString();}
					savedText = o.ToString();
					MasterItem.Text = o.ToString(); 
					break;
				case _VISIBLE	: 
					// Booleans go through SerializeBoolean, and DeserializeAll reads them back
					// with DeserializeBoolean.
					if (configRow != null) {configRow.Visible = (isDefault(o, pName)) ? "" : SerializeBoolean((bool) o);}
					MasterItem.Visible = (bool) o; 
					break;
			}
		}
	}
}
