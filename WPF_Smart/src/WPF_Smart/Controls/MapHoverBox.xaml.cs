/*
 * Shows the panel matching the type of its data context (Asset, TrackerTimestamp or Location), and
 * re-checks it whenever the context changes.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
	/// <summary>
	/// Interaction logic for MapHoverBox.xaml
	/// </summary>
	public partial class MapHoverBox : UserControl
	{
		public MapHoverBox()
		{
			InitializeComponent();
			// Subscribed after InitializeComponent, so the panels exist before the handler touches
			// them.
			this.DataContextChanged += MapHoverBox_DataContextChanged;
		}

		private void MapHoverBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A null context, or one of another type, collapses all three panels.
			spAsset.Visibility = DataContext is Asset ? Visibility.Visible : Visibility.Collapsed;
			spTimestamp.Visibility = DataContext is TrackerTimestamp ? Visibility.Visible : Visibility.Collapsed;
			spLocation.Visibility = DataContext is ElneRel.SmartDispo.BusinessObjects.Location ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
