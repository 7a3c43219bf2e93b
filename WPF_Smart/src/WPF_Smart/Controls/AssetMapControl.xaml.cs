/*
 * Hosts a data grid of one asset's history and mirrors the bound CurrentAsset and EditMode values
 * into the AssetMapModel held in DataContext. When the control loads, it hands its DataList grid
 * to that view model so the search filter can read each row's cell values. A double-click passes
 * the selected row to the view model's command. The copy menu items go to the grid's own copy
 * commands.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF_Smart.Controls
{
	/// <summary>
	/// Interaction logic for AssetMapControl.xaml
	/// </summary>
	public partial class AssetMapControl : UserControl
	{


		/// <summary>
		/// The callback reads ViewModel, so DataContext must already hold an AssetMapModel when the
		/// value changes; the view model then rebuilds the history rows.
		/// </summary>
		public static readonly DependencyProperty CurrentAssetProperty =
				DependencyProperty.Register("CurrentAsset", typeof(Asset), typeof(AssetMapControl),
				new PropertyMetadata(null, (o, e) =>
				{
					(o as AssetMapControl).ViewModel.CurrentAsset = e.NewValue as Asset;
				}));

		public static readonly DependencyProperty EditModeProperty =
				DependencyProperty.Register("EditMode", typeof(bool), typeof(AssetMapControl),
				new PropertyMetadata(false, (o, e) =>
				{
					(o as AssetMapControl).ViewModel.EditMode = (bool)e.NewValue;
				}));

		public AssetMapControl()
		{
			InitializeComponent();

			this.Loaded += AssetMapControl_Loaded;
		}

		/// <summary>
		/// Until this runs, the view model has no grid, and FilterTimestamps keeps every row even
		/// when search text is set.
		/// </summary>
		void AssetMapControl_Loaded(object sender, RoutedEventArgs e)
		{
			ViewModel.DataList = DataList;
		}

		/// <summary>
		/// Yields null when DataContext is anything other than an AssetMapModel.
		/// </summary>
		public AssetMapModel ViewModel
		{
			get
			{
				return this.DataContext as AssetMapModel;
			}
		}

		public Asset CurrentAsset
		{
			get
			{
				return (Asset)GetValue(CurrentAssetProperty);
			}
			set
			{
				SetValue(CurrentAssetProperty, value);
			}
		}

		public bool EditMode
		{
			get
			{
				return (bool)GetValue(EditModeProperty);
			}
			set
			{
				SetValue(EditModeProperty, value);
			}
		}

		/// <summary>
		/// A null selection, or a row without a service task, reaches DoubleClickCommandExecute and
		/// does nothing there.
		/// </summary>
		private void AssetMapDoubleClick(object sender, MouseButtonEventArgs e)
		{
			AssetMap assetMap = DataList.SelectedDataItem as AssetMap;

			ViewModel.DoubleClickCommand.Execute(assetMap);
		}

		private void CopyAllClick(object sender, RoutedEventArgs e)
		{
			DataList.CopyAllCommand.Execute(this);
		}

		private void CopySelectedClick(object sender, RoutedEventArgs e)
		{
			DataList.CopySelectedCommand.Execute(this);
		}

	}
}
