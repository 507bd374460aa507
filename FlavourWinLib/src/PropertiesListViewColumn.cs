/*
 * Wraps one ListView ColumnHeader so its text can be edited as a "Heading" property in the
 * inherited property bag and saved in the screen configuration. The bag's GetValue handler answers
 * from the cached savedText. Its SetValue handler calls SynchronizeRow and then the private
 * SetValue. That method updates the config row, the cache and the header together. DeserializeAll
 * loads a saved heading from the config row found by item key.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;

namespace FlavourWinLib
{
	/// <summary>
	/// Summary description for PropertiesListViewColumn.
	/// </summary>
	public class PropertiesListViewColumn : PropertiesBase
	{
		public const string _HEADING="Heading";
		const string _DATA="Data";
		
		private ColumnHeader MasterItem;


		private string savedText;

		public PropertiesListViewColumn(Config cf,ColumnHeader col, string itemKey):base(cf,col, itemKey)
		{
			MasterItem=col;
			directive=cf.propertiesExtender.GetDirective(col);
			// A directive containing "-HEADING" hides the property, though the cache and both
			// handlers are still set up.
			if(directive.IndexOf("-HEADING")==-1)
				pbag.Properties.Add(new PropertySpec(_HEADING, typeof(System.String), null,null,col.Text));
			savedText=col.Text;//For performance reason. Exchanging values with this instead of listviewitem.Text

			// add the EventHandler
			pbag.GetValue += new PropertySpecEventHandler(pbag_GetValue);
			pbag.SetValue += new PropertySpecEventHandler(pbag_SetValue);
		}

		override public void DeserializeAll(	string ItemKey)
		{
			// The row is looked up only while configRow is null; if no row has this key, the
			// header keeps its current text.
			if(configRow==null)
				configRow=ParentConfig.configSettings.ScreenConfig.FindByItemKey(ItemKey); 
			if(configRow!=null)
			{
				// A null Text column means no saved heading, so the header is left as it is.
				if(!configRow.IsTextNull())
				{
					savedText=configRow.Text;
					MasterItem.Text=configRow.Text;
				}
				
			}

		}

		public override void ResetAll()
		{
			foreach(PropertySpec item in pbag.Properties)
				this.SetValue(item.Name, item.DefaultValue);
			// Deleting the row and dropping the reference makes SetValue skip the row write until
			// configRow is set again.
			if(configRow!=null)	
				configRow.Delete();
			configRow=null;
		}

		public override void Reset(string PropertyKey)
		{
			// An unknown key gives -1, and nothing is reset.
			int i=pbag.Properties.IndexOf(PropertyKey);
			if (i>=0)
			{
				PropertySpec pro=pbag.Properties[i];
				this.SetValue(pro.Name,pro.DefaultValue);
			}
		}

		public override void Clear(string PropertyKey)
		{
			// Any exception from the lookup, SynchronizeRow or SetValue is caught and ignored.
			try
			{
				int i=pbag.Properties.IndexOf(PropertyKey);
				if (i>=0)
				{
					PropertySpec pro=pbag.Properties[i];
					this.SynchronizeRow();
					// The heading is text, cleared with "" because SetValue calls ToString on it.
					this.SetValue(pro.Name,"");
				}
			}
			catch
			{
			}
		}

		public override void Edit(string PropertyKey)
		{
			//PropertyGrid - No Support
		}


		private void pbag_GetValue(object sender, PropertySpecEventArgs e)
		{
			// determine which CustomProperty to return
			switch (e.Property.Name) 
			{
				case _HEADING :
					e.Value = savedText ; 
					break;										
			}
		}
		private void pbag_SetValue(object sender, PropertySpecEventArgs e)
		{
			SynchronizeRow();
			this.SetValue(e.Property.Name,e.Value);
		}

		private	void SetValue(string pName, object o)
		{
			//performance reasons - Better to save values in memory
			switch (pName) 
			{
				case _HEADING :
					// When isDefault reports o as the default, the row stores "" while the cache
					// and the header still get o's text.
					if (configRow!=null)
						configRow.Text = (this.isDefault(o,pName)?"":o.ToString()); 
					savedText = o.ToString();
					MasterItem.Text=o.ToString();
					break;
			}
		}
	}
}
