using System.Collections.Generic;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects.Report;
using Newtonsoft.Json;
using WWS.Common;

namespace WPF_Smart.Evaluation {
	/// <summary>
	/// The model of an evaluation control: which evaluation it shows, the grid with its column of
	/// check boxes, and the column widths the user set, kept per evaluation type in the user
	/// configuration.
	/// </summary>
	public class EvaluationModel : PropertyNotifyBase {
		public enum EvaluationTypeEnum {
			Costs,
			CostsPerAsset,
			OperationTime
		}

		private EvaluationTypeEnum _evaluationType = EvaluationTypeEnum.Costs;
		private Dictionary<string, double> _columnWidths;

		public EvaluationTypeEnum EvaluationType {
			get { return _evaluationType; }
			set {
				_evaluationType = value;
				// The widths belong to the evaluation type, so they are read anew for the new one.
				_columnWidths = null;
				OnPropertyChanged(nameof(EvaluationType));
			}
		}

		public DataGrid DataGrid { get; set; }

		public EvaluationControl EvalControl { get; set; }

		/// <summary>
		/// The column of check boxes by which the user marks rows.
		/// </summary>
		public DataGridColumn CheckedColumn { get; set; }

		/// <summary>
		/// A row whose check box the user changed is marked as changed.
		/// </summary>
		public void StoreCheckedState(Row row) {
			row.Dirty = true;
		}

		private string ColumnWidthsKey {
			get { return "EvaluationColumnWidths_" + EvaluationType; }
		}

		/// <summary>
		/// Remembers the width of the column with the key; null forgets it, so the column sizes
		/// itself again.
		/// </summary>
		public void SetColumnWidth(string key, double? width) {
			if(_columnWidths == null) {
				string stored = Model.Instance.GetUserConfiguration(ColumnWidthsKey);
				_columnWidths = string.IsNullOrEmpty(stored) ? null : JsonConvert.DeserializeObject<Dictionary<string, double>>(stored);
				if(_columnWidths == null)
					_columnWidths = new Dictionary<string, double>();
			}
			double old;
			bool known = _columnWidths.TryGetValue(key, out old);
			// Unchanged widths are not written again.
			if(width.HasValue ? known && old == width.Value : !known)
				return;
			if(width.HasValue)
				_columnWidths[key] = width.Value;
			else
				_columnWidths.Remove(key);
			Model.Instance.SetUserConfiguration(ColumnWidthsKey, JsonConvert.SerializeObject(_columnWidths));
		}
	}
}
