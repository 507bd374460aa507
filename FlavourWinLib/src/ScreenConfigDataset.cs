/*
 * Holds one screen's settings as a wide table, with one nullable string column for each control
 * property and the item key as the primary key. The row class pairs each column with a string
 * property and an IsXxxNull check. A missing value is stored as DBNull and the property returns it
 * as null, so either test finds unset values. Rows are made with NewScreenConfigRow, filled, added
 * with AddScreenConfigRow and fetched with FindByItemKey.
 */
using System;
using System.Data;

namespace FlavourWinLib
{
	/// <summary>
	/// The settings of one screen in memory: one row per item, one string column per property, keyed
	/// by ItemKey (the first column).
	/// </summary>
	public class ScreenConfigDataset : DataSet
	{
		/// <summary>
		/// Public field, set once in the constructor; it is the same object as the first entry of
		/// Tables.
		/// </summary>
		public ScreenConfigDataTable ScreenConfig;

		public ScreenConfigDataset()
		{
			DataSetName = "ScreenConfigDataset";
			ScreenConfig = new ScreenConfigDataTable();
			Tables.Add(ScreenConfig);
		}

		public class ScreenConfigDataTable : DataTable
		{
			public ScreenConfigDataTable() : base("ScreenConfig")
			{
				// Making ItemKey the primary key makes it non-null and unique, so adding a second
				// row with an existing key throws a ConstraintException.
				PrimaryKey = new DataColumn[] { Columns.Add("ItemKey", typeof(string)) };
				// The property columns come from this space-separated list, in this order after
				// ItemKey. The row properties read and write by column name, so each name here
				// needs a matching property pair below. A name repeated in the list would make
				// Columns.Add throw, because column names must be unique within a table.
				foreach (string column in "Text ToolTip Font ForeColor BackColor Location Size Anchor Dock Visible TabIndex TextAlign Image Image2 Image3 BackgroundImage BackgroundImage2 BackgroundImage3 BackgroundImageLayout Padding Margin BorderStyle AccessibleDescription".Split(' '))
					Columns.Add(column, typeof(string));
			}

			/// <summary>
			/// This override and the next one make NewRow create ScreenConfigRow objects, so the
			/// casts in NewScreenConfigRow and FindByItemKey do not fail.
			/// </summary>
			protected override Type GetRowType() { return typeof(ScreenConfigRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ScreenConfigRow(builder); }
			/// <summary>
			/// The new row is detached and all its property columns are DBNull. ItemKey must be set
			/// before the row is added, because a null key is rejected.
			/// </summary>
			public ScreenConfigRow NewScreenConfigRow() { return (ScreenConfigRow)NewRow(); }
			public void AddScreenConfigRow(ScreenConfigRow row) { Rows.Add(row); }
			/// <summary>
			/// Returns null when no row has this key.
			/// </summary>
			public ScreenConfigRow FindByItemKey(string itemKey) { return (ScreenConfigRow)Rows.Find(itemKey); }
		}

		public class ScreenConfigRow : DataRow
		{
			internal ScreenConfigRow(DataRowBuilder builder) : base(builder) { }

			/// <summary>
			/// ItemKey is cast directly, unlike the properties below. An added row always has a
			/// non-null key, so the cast holds for rows in the table.
			/// </summary>
			public string ItemKey { get { return (string)this["ItemKey"]; } set { this["ItemKey"] = value; } }

			/// <summary>
			/// The getter uses "as string", which turns DBNull into null, and the setter turns null
			/// back into DBNull. For example, after row.Text = null, IsTextNull() is true and Text
			/// returns null.
			/// </summary>
			public string Text { get { return this["Text"] as string; } set { this["Text"] = (object)value ?? DBNull.Value; } }
			public bool IsTextNull() { return IsNull("Text"); }

			public string ToolTip { get { return this["ToolTip"] as string; } set { this["ToolTip"] = (object)value ?? DBNull.Value; } }
			public bool IsToolTipNull() { return IsNull("ToolTip"); }

			public string Font { get { return this["Font"] as string; } set { this["Font"] = (object)value ?? DBNull.Value; } }
			public bool IsFontNull() { return IsNull("Font"); }

			public string ForeColor { get { return this["ForeColor"] as string; } set { this["ForeColor"] = (object)value ?? DBNull.Value; } }
			public bool IsForeColorNull() { return IsNull("ForeColor"); }

			public string BackColor { get { return this["BackColor"] as string; } set { this["BackColor"] = (object)value ?? DBNull.Value; } }
			public bool IsBackColorNull() { return IsNull("BackColor"); }

			public string Location { get { return this["Location"] as string; } set { this["Location"] = (object)value ?? DBNull.Value; } }
			public bool IsLocationNull() { return IsNull("Location"); }

			public string Size { get { return this["Size"] as string; } set { this["Size"] = (object)value ?? DBNull.Value; } }
			public bool IsSizeNull() { return IsNull("Size"); }

			public string Anchor { get { return this["Anchor"] as string; } set { this["Anchor"] = (object)value ?? DBNull.Value; } }
			public bool IsAnchorNull() { return IsNull("Anchor"); }

			public string Dock { get { return this["Dock"] as string; } set { this["Dock"] = (object)value ?? DBNull.Value; } }
			public bool IsDockNull() { return IsNull("Dock"); }

			public string Visible { get { return this["Visible"] as string; } set { this["Visible"] = (object)value ?? DBNull.Value; } }
			public bool IsVisibleNull() { return IsNull("Visible"); }

			public string TabIndex { get { return this["TabIndex"] as string; } set { this["TabIndex"] = (object)value ?? DBNull.Value; } }
			public bool IsTabIndexNull() { return IsNull("TabIndex"); }

			public string TextAlign { get { return this["TextAlign"] as string; } set { this["TextAlign"] = (object)value ?? DBNull.Value; } }
			public bool IsTextAlignNull() { return IsNull("TextAlign"); }

			public string Image { get { return this["Image"] as string; } set { this["Image"] = (object)value ?? DBNull.Value; } }
			public bool IsImageNull() { return IsNull("Image"); }

			public string Image2 { get { return this["Image2"] as string; } set { this["Image2"] = (object)value ?? DBNull.Value; } }
			public bool IsImage2Null() { return IsNull("Image2"); }

			public string Image3 { get { return this["Image3"] as string; } set { this["Image3"] = (object)value ?? DBNull.Value; } }
			public bool IsImage3Null() { return IsNull("Image3"); }

			public string BackgroundImage { get { return this["BackgroundImage"] as string; } set { this["BackgroundImage"] = (object)value ?? DBNull.Value; } }
			public bool IsBackgroundImageNull() { return IsNull("BackgroundImage"); }

			public string BackgroundImage2 { get { return this["BackgroundImage2"] as string; } set { this["BackgroundImage2"] = (object)value ?? DBNull.Value; } }
			public bool IsBackgroundImage2Null() { return IsNull("BackgroundImage2"); }

			public string BackgroundImage3 { get { return this["BackgroundImage3"] as string; } set { this["BackgroundImage3"] = (object)value ?? DBNull.Value; } }
			public bool IsBackgroundImage3Null() { return IsNull("BackgroundImage3"); }

			public string BackgroundImageLayout { get { return this["BackgroundImageLayout"] as string; } set { this["BackgroundImageLayout"] = (object)value ?? DBNull.Value; } }
			public bool IsBackgroundImageLayoutNull() { return IsNull("BackgroundImageLayout"); }

			public string Padding { get { return this["Padding"] as string; } set { this["Padding"] = (object)value ?? DBNull.Value; } }
			public bool IsPaddingNull() { return IsNull("Padding"); }

			public string Margin { get { return this["Margin"] as string; } set { this["Margin"] = (object)value ?? DBNull.Value; } }
			public bool IsMarginNull() { return IsNull("Margin"); }

			public string BorderStyle { get { return this["BorderStyle"] as string; } set { this["BorderStyle"] = (object)value ?? DBNull.Value; } }
			public bool IsBorderStyleNull() { return IsNull("BorderStyle"); }

			/// <summary>
			/// Same pattern as the pairs above. Adding a column to the list in the table
			/// constructor needs another pair like this one.
			/// </summary>
			public string AccessibleDescription { get { return this["AccessibleDescription"] as string; } set { this["AccessibleDescription"] = (object)value ?? DBNull.Value; } }
			public bool IsAccessibleDescriptionNull() { return IsNull("AccessibleDescription"); }
		}
	}
}
