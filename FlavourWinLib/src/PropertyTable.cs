/*
 * Property bag whose values live in one Hashtable keyed by property name; the indexer and the
 * bag's get and set hooks share that table, so a value set through one is read through the other.
 */
using System.Windows.Forms;
using System.Drawing.Design;
using System.Collections;

namespace FlavourWinLib
{
	/// <summary>
	/// Summary description for PropertyTable.
	/// </summary>
	public class PropertyTable : PropertyBag 
	{
		private Hashtable propValues;
	
		public PropertyTable()
		{
			propValues = new Hashtable();
		}

		// and finally, implement a default indexer
		public object this[string key] 
		{
			get 
			{	
				return propValues[key];
			}
			set 
			{
				propValues[key] = value;
				
			}
		}

		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			// A name never stored reads as null.
			e.Value = propValues[e.Property.Name];
			base.OnGetValue (e);
		}

		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			propValues[e.Property.Name] = e.Value;
			base.OnSetValue (e);
		}
	}
}
