using System;
using System.Windows.Forms;


namespace FlavourWinLib
{
	/// <summary>
	/// Properties for grid column object
	/// </summary>
	public class PropertiesGridColumn : PropertiesBase
	{
		public const string _HEADING  = "Heading";
		private const string _DATA = "Data";

		// Properties of the underlying Windows Control
		private DataGridColumnStyle MasterItem; 

		private string savedText ;

		public PropertiesGridColumn(Config cf,
					DataGridColumnStyle col ,
					string itemKey) : base(cf, col , itemKey)
		{
			MasterItem = col;

			directive = cf.propertiesExtender.GetDirective(col);
			
			// A "-HEADING" directive on the column keeps Heading out of the property bag, so the
			// editor never shows or edits it.
			if (directive.IndexOf("-HEADING") == -1)
			{
				pbag.Properties.Add(new PropertySpec(_HEADING, typeof(string),
							null, null, 
							col.HeaderText));
			}
			// Captured even when Heading is excluded, so that pbag_GetValue always has a heading
			// to return.
			savedText = col.HeaderText;

			pbag.GetValue += new PropertySpecEventHandler(pbag_GetValue);		
			pbag.SetValue += new PropertySpecEventHandler(pbag_SetValue);
		}

		public override void DeserializeAll(string ItemKey)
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
					// The heading is stored in the row's Text field, and savedText is kept in step
					// because the editor reads from it.
					savedText = configRow.Text;
					MasterItem.HeaderText = configRow.Text;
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
					// The heading is text, cleared with "" because SetValue calls ToString on it.
					SetValue(thisSpec.Name, "");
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
				case _HEADING		: e.Value = savedText; break;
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
				case _HEADING		: 
					// A heading equal to the default is stored as an empty string rather than as
					// the text itself.
					if (configRow != null) {configRow.Text = (isDefault(o, pName)) ? "" : o.ToString();}
					savedText = o.ToString();
					MasterItem.HeaderText = o.ToString(); 
					break;
			}
		}
	}
}
