using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Evaluations: the tracker timestamps the evaluations work on, and showing what the
    /// integrity check found.
    /// </summary>
    public partial class Model
    {
        /// <summary>
        /// Fetches all tracker timestamps from the server anew and gives each asset its own; an
        /// asset without timestamps gets an empty list. When the server gives none, the assets
        /// keep what they had.
        /// </summary>
        public async Task ReloadAllTimestampsAsync()
        {
            var timestamps = await Client.GetTrackerTimestampsAsync2(null, null, null, null, null);
            if (timestamps == null)
                return;
            var byAsset = timestamps.Where(t => t.AssetID.HasValue).ToLookup(t => t.AssetID.Value);
            foreach (Asset asset in AssetList.ToList())
                asset.Timestamps = new ObservableCollection<TrackerTimestamp>(byAsset[asset.AssetID]);
        }

        /// <summary>
        /// Shows the asset of a planned span, whose form holds its planning.
        /// </summary>
        public void ShowTimelineSpan(TimeLineSpan span)
        {
            if (span != null)
                Controller.GoToAsset(span.asset);
        }
    }
}
