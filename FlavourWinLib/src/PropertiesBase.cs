/*
 * Defines an abstract base for an item's configurable properties and the text forms used to store
 * them. The constructor links the item to a Config and a master object, and seeds a PropertyBag
 * with a hidden Key property holding ItemKey. Paired Serialize/Deserialize helpers turn sizes,
 * points, colours, fonts, enums, booleans and padding to and from strings. SynchronizeRow binds
 * the item to its ScreenConfig row, creating the row if it is missing. The directive string
 * decides which properties count as configurable.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace FlavourWinLib
{
	public abstract class PropertiesBase
	{
		//Key 項目
		
		private const string _KEY = "Key";
		
		protected Config ParentConfig;
		public string ItemKey;
		public object MasterObject;
		/// <summary>
		/// Stays null until SynchronizeRow binds it, so code that reads the row should call
		/// SynchronizeRow first.
		/// </summary>
		protected ScreenConfigDataset.ScreenConfigRow configRow;
		public PropertyBag pbag ;

		public abstract void DeserializeAll(string ItemKey);
		public abstract void ResetAll();
		public abstract void Reset(string PropertyKey);
		public abstract void Clear(string PropertyKey);
		public abstract void Edit(string PropertyKey);

		/// <summary>
		/// When empty, no "+" or "-" entries match, so every property counts as configurable.
		/// </summary>
		protected string directive = "";

		public PropertiesBase(Config config, object thisObject, string itemKey)
		{
			ParentConfig = config;
			configRow = null;
			MasterObject = thisObject;
			ItemKey = itemKey;

			pbag = new PropertyBag();

			//Key 項目の宣言
			PropertySpec Key_ps = new PropertySpec(_KEY, typeof(String),null,null,ItemKey);
			// Hides Key from the property grid while keeping ItemKey as the value in the bag.
			Key_ps.Attributes = new Attribute[] {BrowsableAttribute.No};

			//要素の登録
			pbag.Properties.Add(Key_ps);

		}
		
		//シリアライズメソッド
		protected string SerializeSize(Size s)
		{
			return string.Format("{0},{1}",s.Width,s.Height);
		}
		protected Size DeserializeSize(string s)
		{
			string[] parms = s.Split(',');

			// Expects "Width,Height", for example "120,30" gives Size(120,30); fewer than two
			// parts or non-numeric parts throw.
			return new Size(int.Parse(parms[0]),int.Parse(parms[1]));

		}
		
		protected string SerializeLocation(Point l)
		{
			return string.Format("{0},{1}",l.X,l.Y);
		}

		protected Point DeserializeLocation(string l)
		{
			string[] parms = l.Split(',');

			return new Point(int.Parse(parms[0]),int.Parse(parms[1]));
		}

		protected string SerializeColour(Color c)
		{
			// Named colours are stored by name, and all others as the decimal ARGB integer.
			if(c.IsNamedColor) return c.Name;
			else return c.ToArgb().ToString();
			
		}

		protected Color DeserializeColor(string c)
		{
			// The pattern is unanchored, so any string containing a digit goes to int.Parse as
			// ARGB; other strings go to Color.FromName.
			Regex isIndex = new Regex("-*[0-9]");
			if(isIndex.IsMatch(c)) return Color.FromArgb(int.Parse(c));
			else return Color.FromName(c);
		}

		protected string SerializeFont(Font f)
		{
			// Stored as "Family|Size|Style|Unit", for example "Arial|9|Bold|Point", which
			// DeserializeFont splits on "|" in the same order.
			return string.Format("{0}|{1}|{2}|{3}",f.FontFamily.Name,f.Size,f.Style,f.Unit);
		}

		protected Font DeserializeFont(string f)
		{
			string[] parms = f.Split('|');

			return new Font(parms[0],
				float.Parse(parms[1]), 
				(FontStyle)Enum.Parse(typeof(FontStyle),parms[2]),
				(GraphicsUnit)Enum.Parse(typeof(GraphicsUnit),parms[3]));
		}

		protected string SerializeAnchor(AnchorStyles a)
		{
			return a.ToString();
		}

		protected AnchorStyles DeserializeAnchor(string a)
		{
			return (AnchorStyles)Enum.Parse(typeof(AnchorStyles),a);
		}

		protected string SerializeDock(DockStyle d)
		{
			return d.ToString();
		}

		protected DockStyle DeserializeDock(string d)
		{
			return (DockStyle)Enum.Parse(typeof(DockStyle),d);
		}

		protected string SerializeBoolean(Boolean b)
		{
			return b.ToString();
		}

		protected bool DeserializeBoolean(string b)
		{
			// Only the exact text of false.ToString() yields false; any other string, including
			// empty, yields true.
			if(b == false.ToString()) return false;
			else return true;
		}

		protected string SerializeHorizontalAlignment(HorizontalAlignment a)
		{
			return a.ToString();
		}

		protected HorizontalAlignment DeserializeHorizontalAlignment(string a)
		{
			return (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment),a);
		}

		protected string SerializeContentAlignment(ContentAlignment a)
		{
			return a.ToString();
		}

		protected ContentAlignment DeserializeContentAlignment(string a)
		{
			return (ContentAlignment)Enum.Parse(typeof(ContentAlignment),a);
		}

		protected string SerializePadding(Padding p)
		{
			return string.Format("{0},{1},{2},{3}",p.Left,p.Top,p.Right,p.Bottom);
		}

		protected Padding DeserializePadding(string l)
		{

			try
			{
				string[] parms = l.Split(',');
				return new Padding(int.Parse(parms[0]),int.Parse(parms[1]),int.Parse(parms[2]),int.Parse(parms[3]));
			}
			catch
			{
				// A missing, short or non-numeric string falls back to zero padding instead of
				// throwing.
				return new Padding(0,0,0,0);
			}


		}

		protected string SerializeImageLayout(ImageLayout a)
		{
			return a.ToString();
		}

		protected ImageLayout DeserializeImageLayout(string a)
		{
			return (ImageLayout)Enum.Parse(typeof(ImageLayout),a);
		}
		
		protected string SerializeBorderStyle(BorderStyle a)
		{
			return a.ToString();
		}

		protected BorderStyle DeserializeBorderStyle(string a)
		{
			return (BorderStyle)Enum.Parse(typeof(BorderStyle),a);
		}


        protected bool isDefault(object o,string pName)
        {
        
            try
            {

                PropertySpec ps = pbag.FindPropertySpec(pName);


                // Compares by ToString text; a missing spec gives false, and a null default or
                // null o throws and is caught as false.
                if (ps!=null && ps.DefaultValue.ToString() == o.ToString()) return true;
                else return false;
            }
            catch
            {
                return false;
            }
        }

		protected virtual void SynchronizeRow()
		{
			// The row is cached after the first call, so later calls do no lookup.
			if(configRow == null)
			{
				DataRowCollection rows = ParentConfig.configSettings.ScreenConfig.Rows;
                // Lookup uses the table's primary key, ItemKey; if no row matches, a new row
                // carrying ItemKey is added to the table.
                if (rows.Contains(new object[] {ItemKey}) )
				{
					configRow = ParentConfig.configSettings.ScreenConfig.FindByItemKey(ItemKey);
				}
				else
				{
					configRow = ParentConfig.configSettings.ScreenConfig.NewScreenConfigRow();
                    configRow.ItemKey = ItemKey;
                    ParentConfig.configSettings.ScreenConfig.AddScreenConfigRow(configRow);

				}
				
			}
		}

		protected bool IsPropertyConfigurable(string propertyName)
		{
			return IsPropertyConfigurable(propertyName,false);

		}

		protected bool IsPropertyConfigurable(string propertyName, bool checkPBag)
		{

			// With checkPBag set, a property not registered in the bag is never configurable.
			if(checkPBag && !pbag.Properties.Contains(propertyName)) return false;
			// "-Name" excludes and is checked first, "+Name" includes, and any "+" at all excludes
			// unlisted names; for example, "+Text +Font" makes Font true and Size false.
			if(this.directive.IndexOf("-" + propertyName + " ")!=-1 
				|| this.directive.EndsWith("-" + propertyName)) return false;
			else if(this.directive.IndexOf("+" + propertyName + " ") !=-1
				|| this.directive.EndsWith("+" + propertyName)) return true;
			else if(this.directive.IndexOf("+") != -1) return false;


			else return true;

		}




	}



}
