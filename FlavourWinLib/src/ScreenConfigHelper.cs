/*
 * Converts between a narrow store, with one FlavourPropertyRow per item key and property key, and
 * a wide ScreenConfig table, with one row per item and one column per property. Denormalize keeps
 * the store it is given. Normalize writes the table's changes back into that same store. Unless
 * Denormalize runs first, changes go into the empty store made by the constructor.
 */
using System;
using System.Data;



namespace FlavourWinLib
{
	/// <summary>
	/// Summary description for ScreenConfigHelper.
	/// </summary>
	public class ScreenConfigHelper
	{
		/*Private Objects*/
		private FlavourConfigData dbConfig;

		public ScreenConfigHelper()
		{
			dbConfig=new FlavourConfigData();
		}
		public ScreenConfigDataset Denormalize(FlavourConfigData db)
		{
			dbConfig=db;

			ScreenConfigDataset sc= new ScreenConfigDataset();
			ScreenConfigDataset.ScreenConfigRow dr;
			foreach(FlavourConfigData.FlavourPropertyRow drc in dbConfig.FlavourProperty.Rows)
			{
				dr=sc.ScreenConfig.FindByItemKey(drc.ItemKey);
				if(dr==null)
				{
					dr = sc.ScreenConfig.NewScreenConfigRow();
					dr.ItemKey=drc.ItemKey;
					sc.ScreenConfig.AddScreenConfigRow(dr);
				}
				// Property keys with no matching column are dropped.
				if(sc.ScreenConfig.Columns.Contains(drc.PropertyKey))
					dr[drc.PropertyKey]=drc.Value;
			}

			// Marking every row Unchanged lets Normalize see only edits made after this point.
			sc.AcceptChanges();
			return sc;
		}
		
		public FlavourConfigData Normalize(ScreenConfigDataset sc)
		{
			int colCount=sc.ScreenConfig.Columns.Count;
			//Deleted rows
			foreach(ScreenConfigDataset.ScreenConfigRow dr in sc.ScreenConfig.Rows)
			{
				if(dr.RowState!=DataRowState.Unchanged)
				{
					if(dr.RowState==DataRowState.Deleted)
					{ 
						//Remove the row from the dataset
						string origItemKey=dr["ItemKey",DataRowVersion.Original].ToString();
						// Column 0 is skipped, and each other column name is used as a
						// PropertyKey.
						for(int col=1;col<colCount;col++)
						{
							string PropertyKey=sc.ScreenConfig.Columns[col].ColumnName;
							FlavourConfigData.FlavourPropertyRow rd=dbConfig.FlavourProperty.FindByItemKeyPropertyKey(origItemKey, PropertyKey);
							if(rd!=null)
								rd.Delete();
						}
					}
					else //Inserts or Updates
					{
						for(int col=1;col<colCount;col++)
						{
							string PropertyKey=sc.ScreenConfig.Columns[col].ColumnName;
							string newValue=dr[col].ToString();
							FlavourConfigData.FlavourPropertyRow rd=dbConfig.FlavourProperty.FindByItemKeyPropertyKey(dr.ItemKey, PropertyKey);
							// A cell that reads as "" deletes a stored row; a changed value
							// updates one, and a new value adds one. For example, "" with no
							// stored row does nothing.
							if((newValue=="")&&(rd!=null))	//Null
							{
								rd.Delete();
							}
							else if ((newValue!="")&&(rd!=null))//update
							{
								if(newValue!=rd.Value)
									rd.Value=newValue;
							}
							else if((newValue!="")&&(rd==null))//Insert
							{
								rd = dbConfig.FlavourProperty.NewFlavourPropertyRow();
								rd.ItemKey=dr.ItemKey;
								rd.PropertyKey=PropertyKey;
								rd.Value=newValue;
								dbConfig.FlavourProperty.AddFlavourPropertyRow(rd);
							}
						}
					}

				}
			}
			return dbConfig;
		}

	}
}
