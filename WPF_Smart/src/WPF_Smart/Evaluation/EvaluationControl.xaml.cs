/*
 * Hosts the evaluation view. The constructor creates an EvaluationModel and binds this control's
 * EvaluationType two-way to the model's property. After InitializeComponent it gives the model the
 * data grid and this control, then attaches drag-and-drop reordering to four column list views.
 * Grid events push committed checkbox edits and header width changes back into the model. The
 * remaining classes are plain holders for selectable columns, tracker types and stored report
 * queries.
 */
using ElneRel.SmartDispo.BusinessObjects.Report;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace WPF_Smart.Evaluation {
	/// <summary>
	/// the main control of the evaluation
	/// </summary>
	public partial class EvaluationControl : UserControl {
		#region DependencyProperty
		/// <summary>
		/// Defaults to Costs until the constructor's two-way binding connects it to the model's
		/// EvaluationType.
		/// </summary>
		public static readonly DependencyProperty EvaluationTypeProperty = DependencyProperty.Register("EvaluationType", typeof(EvaluationModel.EvaluationTypeEnum),
			typeof(EvaluationControl), new PropertyMetadata(EvaluationModel.EvaluationTypeEnum.Costs));
		#endregion

		private EvaluationModel _model;
		public EvaluationModel EvalModel { get { return _model; } }

		public EvaluationControl() {
			_model = new EvaluationModel();
			// avoid binding problem in EvaluationModel.GroupingColumn by using databinding&MenuItem instead of ContextMenu
			SetBinding(EvaluationTypeProperty, new Binding("EvaluationType") { Source = _model, Mode = BindingMode.TwoWay });
			InitializeComponent();

			// Must come after InitializeComponent, because dataGrid and the list views are created
			// there and are null before it.
			_model.DataGrid = dataGrid;
			_model.EvalControl = this;

			// Each manager is created only for its effect on the given list view; the instance is
			// not stored.
			new WWS.Common.ListViewDragDropManager<EvaluationColumn>(lvLocationColumns);
			new WWS.Common.ListViewDragDropManager<EvaluationColumn>(lvAssetColumns);
			new WWS.Common.ListViewDragDropManager<EvaluationColumn>(lvTimestampEvaluationColumns);
			new WWS.Common.ListViewDragDropManager<EvaluationColumn>(lvTimestampColumns);
		}

		public EvaluationModel.EvaluationTypeEnum EvaluationType {
			get { return (EvaluationModel.EvaluationTypeEnum)GetValue(EvaluationTypeProperty); }
			set {
				SetValue(EvaluationTypeProperty, value);
			}
		}

		/// <summary>
		/// Only a committed edit in the model's checked column is stored; cancelled edits and other
		/// columns are ignored. The row item is cast to the report Row type, so any other item type
		/// throws InvalidCastException.
		/// </summary>
		private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e) {
			if(e.Column == EvalModel.CheckedColumn && e.EditAction == DataGridEditAction.Commit) {
				EvalModel.StoreCheckedState((ElneRel.SmartDispo.BusinessObjects.Report.Row)e.Row.Item);
			}
		}

		private void DataGridColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e) {
			// estimate if the resizeing is dou to user input instead
			// of window size changed (sender == null) or bound size change (StarSizedColumnConverter)
			if(sender is DataGridColumnHeader && ((DataGridColumnHeader)sender).Column != null) {
				// A non-Auto width is stored under the column key as its numeric value, e.g. a
				// 120-pixel column stores 120. Columns without a key are skipped.
				if(!((DataGridColumnHeader)sender).Column.Width.IsAuto) {
					string key = ((DataGridColumnHeader)sender).Column.GetKey();
					if(!string.IsNullOrEmpty(key)) {
						EvalModel.SetColumnWidth(key, ((DataGridColumnHeader)sender).Column.Width.Value); ;
					}
				} else {// clean size -> auto
					string key = ((DataGridColumnHeader)sender).Column.GetKey();
					if(!string.IsNullOrEmpty(key)) {
						EvalModel.SetColumnWidth(key, null);
					}
				}
			}
		}
	}

	public class EvaluationColumn {
		/// <summary>
		/// Display is false unless it is passed in.
		/// </summary>
		public EvaluationColumn(string key, string name, bool display = false) {
			Key = key;
			Name = name;
			Display = display;
		}

		public bool Display { get; set; }
		public string Name { get; set; }
		public string Key { get; set; }
	}

	public class TrackerTypeConfig {
		public TrackerTypeConfig(long id, string name) {
			ID = id;
			Name = name;
		}

		/// <summary>
		/// Selected starts false, since the constructor sets only the ID and the name.
		/// </summary>
		public bool Selected { get; set; }
		public string Name { get; set; }
		public long ID { get; set; }
	}

	/// <summary>
	/// evaluation predifined settings (/queries)
	/// </summary>
	public class CostsReportConfig {
		/// <summary>
		/// Every field is nullable, so a stored query may leave out the location or either date.
		/// </summary>
		public long? LocationID { get; set; }
		public DateTime? FromDate { get; set; }
		public DateTime? UntilDate { get; set; }
		public CostsReportSettings Settings { get; set; }
	}

	/// <summary>
	/// evaluation predifined settings (/queries)
	/// </summary>
	public class CostsPerAssetReportConfig {
		public long? LocationID { get; set; }
		public DateTime? FromDate { get; set; }
		public DateTime? UntilDate { get; set; }
		public CostsPerAssetSettings Settings { get; set; }
	}

	/// <summary>
	/// evaluation predifined settings (/queries)
	/// </summary>
	public class OperationTimeReportConfig {
		/// <summary>
		/// Unlike the two costs configurations, this one has no location.
		/// </summary>
		public DateTime? FromDate { get; set; }
		public DateTime? UntilDate { get; set; }
		public OperationTimeReportSettings Settings { get; set; }
	}
}
