/*
 * Holds a screen's settings in property-per-row form. Each row pairs an item key and a property
 * key with a string value, and the constructor adds that one table to the set so it is read and
 * written with it. The composite primary key keeps each item/property pair unique and lets
 * FindByItemKeyPropertyKey look a row up directly.
 */
using System;
using System.Data;

namespace FlavourWinLib
{
	/// <summary>
	/// A saved theme screen as it is written to its XML file: one row per item and property.
	/// </summary>
	public class FlavourConfigData : DataSet
	{
		public FlavourPropertyDataTable FlavourProperty;

		public FlavourConfigData()
		{
			DataSetName = "FlavourConfigData";
			FlavourProperty = new FlavourPropertyDataTable();
			Tables.Add(FlavourProperty);
		}

		public class FlavourPropertyDataTable : DataTable
		{
			public FlavourPropertyDataTable() : base("FlavourProperty")
			{
				// Both key columns are created inline and become the primary key, which makes them
				// non-null and unique as a pair; adding a second row with the same ItemKey and
				// PropertyKey throws a ConstraintException.
				PrimaryKey = new DataColumn[] { Columns.Add("ItemKey", typeof(string)), Columns.Add("PropertyKey", typeof(string)) };
				Columns.Add("Value", typeof(string));
			}

			/// <summary>
			/// This override and the next one make NewRow build FlavourPropertyRow objects, so the
			/// casts in NewFlavourPropertyRow and FindByItemKeyPropertyKey succeed.
			/// </summary>
			protected override Type GetRowType() { return typeof(FlavourPropertyRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FlavourPropertyRow(builder); }
			public FlavourPropertyRow NewFlavourPropertyRow() { return (FlavourPropertyRow)NewRow(); }
			public void AddFlavourPropertyRow(FlavourPropertyRow row) { Rows.Add(row); }
			/// <summary>
			/// The values must be in key order, item then property. Find returns null for an
			/// unknown pair, and the cast passes that null through.
			/// </summary>
			public FlavourPropertyRow FindByItemKeyPropertyKey(string itemKey, string propertyKey) { return (FlavourPropertyRow)Rows.Find(new object[] { itemKey, propertyKey }); }
		}

		public class FlavourPropertyRow : DataRow
		{
			internal FlavourPropertyRow(DataRowBuilder builder) : base(builder) { }

			public string ItemKey { get { return (string)this["ItemKey"]; } set { this["ItemKey"] = value; } }
			public string PropertyKey { get { return (string)this["PropertyKey"]; } set { this["PropertyKey"] = value; } }
			/// <summary>
			/// Value is cast directly, so it must be set before it is read; an unset Value is
			/// DBNull and the cast throws.
			/// </summary>
			public string Value { get { return (string)this["Value"]; } set { this["Value"] = value; } }
		}
	}
}
