using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The QR label page: the asset chosen on the left, or every asset of the chosen category,
    /// gives one label row per QR tracker to the print view on the right.
    /// </summary>
    public partial class PrintQRControl : UserControl
    {
        public PrintQRControl()
        {
            InitializeComponent();
        }

        private void AssetSelect_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var node = AssetSelect.ViewModel.SelectedNodes?.FirstOrDefault() as CategoryTreeNode;
            IEnumerable<Asset> assets = AssetSelect.SelectedItem is Asset asset ? new[] { asset }
                : CategoryTreeNode.All(node?.Children).Where(n => n.Asset != null).Select(n => n.Asset);
            TrackerType qr = DataModel.Instance.GetTrackerType("qr");
            QRPrint.ViewModel.HeaderList = new List<string> { "QR-Code", "Kennung", "Name", "Typ", "Hersteller", "Seriennummer" };
            QRPrint.ViewModel.DataList = (from a in assets
                                          from t in a.AssignedTrackers ?? new List<Tracker>()
                                          where qr != null && t.TrackerTypeID == qr.TrackerTypeID
                                          select new List<string> { QRStringParser.createQRString(a, t.TrackerIdentifier), t.TrackerIdentifier, a.Name, a.AssetType?.Name, a.AssetType?.Manufacturer, a.Identifier }).ToList();
            QRPrint.ViewModel.UpdateData();
        }
    }
}
