// Stand-in for the SmartDispo server: the work the real server does for an inventory (a
// stocktaking), written from the client's inventory page.
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ElneRel.SmartDispo.StandInServer
{
    public partial class Server
    {
        /// <summary>
        /// A new inventory holds an item for each asset that is not archived. The scans of an item
        /// are found when it is read (Shape), so what the client sends back keeps only the item's
        /// own values. Closing it (status read-only) adds its report.
        /// </summary>
        void AddInventories(Dictionary<string, Func<Call, object>> ops)
        {
            ops["CreateInventory"] = c =>
            {
                c.Arg<Inventory>(0).Items = new ObservableCollection<InventoryItem>(_store.Rows(EntityTypes.etAsset).Where(a => !a.IsArchived)
                    .Select(a => new InventoryItem { AssetID = a.EntityID }));
                return Crud(c);
            };
            ops["UpdateInventory"] = c =>
            {
                var inventory = c.Arg<Inventory>(0);
                bool closing = inventory.IsReadonly && !_store.Get(EntityTypes.etInventory, inventory.InventoryID).IsReadonly;
                foreach (InventoryItem item in inventory.Items)
                    item.Timestamps = new List<TrackerTimestamp>();
                var stored = (Inventory)Crud(c);
                return closing ? Close(c, stored) : stored;
            };
        }

        /// <summary>
        /// The amount the scans report: at each location the amount of the latest scan there, one
        /// for a scan that gives none.
        /// </summary>
        static int Reported(List<TrackerTimestamp> scans) => scans.GroupBy(t => t.LocationID).Sum(g => Math.Max(g.Last().Amount ?? 0, 1));

        /// <summary>
        /// The report of a closed inventory: a PDF of its fields and of each item's asset, reported
        /// and held amount and check, kept as its document of type InventoryReport, which the
        /// inventory page opens.
        /// </summary>
        Inventory Close(Call c, Inventory stored)
        {
            var items = Shape(stored, true, true).Items.Select(i => new { Item = i, Asset = _store.Find(EntityTypes.etAsset, i.AssetID) as Asset });
            byte[] pdf = Pdf("Inventory: " + stored.Name, Fields(stored).Concat(items.Select(i => (i.Asset?.Name ?? "Asset " + i.Item.AssetID) + ": "
                + i.Item.ReportedAmount + " of " + (i.Asset?.Amount ?? 0) + " reported" + (i.Item.IsManualEntry ? ", by hand" : "") + (i.Item.IsChecked ? ", checked" : ""))));
            string name = "Inventory " + stored.Name + ".pdf";
            var report = (FileReference)Write(c, new FileReference
            {
                Name = name,
                FileName = name,
                FileExtension = ".pdf",
                FileLength = pdf.Length,
                FileCreationTime = DateTime.UtcNow,
                FileLastWriteTime = DateTime.UtcNow
            }, false);
            File.WriteAllBytes(FilePath(report.FileReferenceID), pdf);
            var closed = (Inventory)stored.Clone();
            closed.Documents = new ObservableCollection<Document>(stored.Documents)
            {
                new Document { EntityID = closed.InventoryID, EntityType = EntityTypes.etInventory, DocumentType = "InventoryReport", FileReferenceID = report.FileReferenceID, FileReference = report }
            };
            return (Inventory)Write(c, closed, true);
        }
    }
}
