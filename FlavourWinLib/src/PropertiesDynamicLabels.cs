/*
 * Holds text labels with default values, shows them as string properties in a property bag and
 * copies edited values into ScreenConfig rows keyed by label key. A label is written to a row only
 * after an edit or a deserialized value links it to one. GetDynamicLabel fills numbered
 * placeholders in the stored text.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Data;

namespace FlavourWinLib {
	public class PropertiesDynamicLabels: PropertiesBase {
		const string _TEXT = "Text";
		/// <summary>
		/// Label key to current text.
		/// </summary>
		private Hashtable DynamicLabels;
		/// <summary>
		/// Label key to linked ScreenConfig row; keys missing here are not written back.
		/// </summary>
		private Hashtable dlRows;

		public PropertiesDynamicLabels(Config cf, string dlKey) : base(cf, cf.TargetForm, dlKey) {
			DynamicLabels = new Hashtable();
			dlRows = new Hashtable();
			pbag.GetValue += new PropertySpecEventHandler(pbag_GetValue);
			pbag.SetValue += new PropertySpecEventHandler(pbag_SetValue);
		}

		public void AddDynamicLabel(string labelKey, string defaultText) {
			// A repeated key is ignored, so the first default text stays.
			if (!DynamicLabels.Contains(labelKey)) {
				DynamicLabels.Add(labelKey, defaultText);
				pbag.Properties.Add(new PropertySpec(labelKey, typeof(string), null, null, defaultText));
			}
		}

		public string GetDynamicLabel(string labelKey, params string[] args) {
			if (DynamicLabels.Contains(labelKey)) {
				string t = DynamicLabels[labelKey].ToString();
				int i = 0;
				// Arguments replace one-based placeholders in order: "%1 of %2" with "3", "5"
				// gives "3 of 5".
				foreach (string argV in args) {
					i++;
					string arg = "%" + i.ToString();
					t = t.Replace(arg, argV);
				}
				return t;
			} else {
				return "";
			}

		}


		public override void DeserializeAll(String ItemKey) {
			ScreenConfigDataset.ScreenConfigRow row = ParentConfig.configSettings.ScreenConfig.FindByItemKey(ItemKey);
			if (row != null) {
				if (!row.IsTextNull()) {
					DynamicLabels[ItemKey] = row.Text;
					SynchronizeDLRow(ItemKey);
				}
			}
		}

		private void SynchronizeDLRow(string pName) {
			if (!dlRows.Contains(pName)) { // synchronize with the record
				DataRowCollection drc = ParentConfig.configSettings.ScreenConfig.Rows;
				ScreenConfigDataset.ScreenConfigRow row;
				// Looks up by primary key; if no row exists, a new row holding only ItemKey is
				// added.
				if (drc.Contains(new object[] { pName })) {
					row = ParentConfig.configSettings.ScreenConfig.FindByItemKey(pName);
				} else {
					row = ParentConfig.configSettings.ScreenConfig.NewScreenConfigRow();
					row.ItemKey = pName;
					ParentConfig.configSettings.ScreenConfig.AddScreenConfigRow(row);
				}
				dlRows.Add(pName, row);
			}
		}

		public override void ResetAll() {
			foreach (PropertySpec p in pbag.Properties) {
				SetValue(p.Name, p.DefaultValue);
			}
			// Clearing happens after the rows get their default values, and later edits link rows
			// again.
			dlRows.Clear();
		}

		public override void Reset(String PropertyKey) {
			int index = pbag.Properties.IndexOf(PropertyKey);
			if (index >= 0) {
				PropertySpec p = pbag.Properties[index];
				SetValue(p.Name, p.DefaultValue);
			}
		}

		public override void Clear(String PropertyKey) {
			try {
				int index = pbag.Properties.IndexOf(PropertyKey);
				if (index >= 0) {
					PropertySpec p = pbag.Properties[index];
					SynchronizeRow();
					// Labels are text, cleared with "" because SetValue calls ToString on the value.
					SetValue(p.Name, "");
				}
			} catch { };
		}

		public override void Edit(string PropertyKey) {
			// nothing to edit
		}

		void pbag_GetValue(object sender, PropertySpecEventArgs e) {
			e.Value = DynamicLabels[e.Property.Name];
		}

		void pbag_SetValue(object sender, PropertySpecEventArgs e) {
			// Link first so the following SetValue also writes the row.
			SynchronizeDLRow(e.Property.Name);
			SetValue(e.Property.Name, e.Value);
		}

		void SetValue(string pName, object o) {
			DynamicLabels[pName] = o.ToString();
			// The row gets "" when isDefault accepts the value, and the value's text otherwise.
			if (dlRows.Contains(pName)) {
				((ScreenConfigDataset.ScreenConfigRow)dlRows[pName]).Text = isDefault(o, pName) ? "" : o.ToString();
			}
		}

	}
}
