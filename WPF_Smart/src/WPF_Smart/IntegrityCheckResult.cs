/*
 * Defines integrity-check result items: a base result with error text and a proposed solution,
 * whose show and solve hooks do nothing until overridden. One subclass points at an asset,
 * navigates to it when its ID is non-zero, and solves by detaching a location. Another renames
 * trackers by appending bracketed numbers that clash with no existing tracker name.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;

namespace WPF_Smart
{
    //Result-Item
    public class IntegrityCheckResult
    {

        public string Error { get; set; }
        public string ErrorLong { get; set; }
        public bool HasAutoSolution { get; set; }
        public bool UseSolution { get; set; }
        public string Solution { get; set; }

        public Action ShowAction = null;

        public virtual bool CanShowItem()
        {
            return false;
        }

        public virtual void ShowItem()
        {
        }

        public virtual void Solve()
        {
        }
    }
    //Fehler Asset - Doppelt im Raum            
    public class IntegrityCheckResultShowAsset : IntegrityCheckResult
    {
        public long AssetID = 0;
        public long delLocation = 0;

        public override bool CanShowItem()
        {
            // An ID of 0 means no asset is attached, so ShowItem returns early.
            return AssetID != 0;
        }
        public override void ShowItem()
        {
            if (!CanShowItem())
                return;
            var Asset = Model.Instance.GetAsset(AssetID);
            Model.Instance.GoToAsset(Asset, false);
        }

        public override void Solve()
        {
            base.Solve();
            if (delLocation > 0)
            {
                var Asset = Model.Instance.GetAsset(AssetID);
                // With Amount 1 the single Location is cleared; otherwise every Locations entry
                // matching delLocation is removed.
                if (Asset.Amount == 1)
                {
                    Asset.Location = null;
                }
                else
                {
                    // Matches are gathered first so Locations isn't changed while it is being
                    // enumerated.
                    List<AssetLocations> toremove = new List<AssetLocations>();
                    foreach (var Loc in Asset.Locations)
                    {
                        if (Loc.LocationID == delLocation)
                            toremove.Add(Loc);
                    }
                    foreach (var remove in toremove)
                        Asset.Locations.Remove(remove);
                }
                Model.Instance.UpdateAsset(Asset);
            }
        }
    }
    //Fehler Tracker-Gleicher Name, es werden fortlaufende Zahlen angehängt
    public class TrackerErrorResult : IntegrityCheckResult
    {
        public List<Tracker> TrackerList = new List<Tracker>();

        public override void Solve()
        {
            base.Solve();
            // The counter is shared across all trackers and never reset, so two trackers named A
            // become A [1] and A [2] if neither name exists yet.
            int num = 1;
            foreach (var Tracker in TrackerList)
            {
                bool check = true;
                string newname = Tracker.Name;
                do
                {
                    check = true;
                    // Tracker.Name still holds the original name here, since it is only
                    // overwritten once a free name is found.
                    newname = Tracker.Name + " [" + (num++) + "]";
                    foreach (var towritecheck in Model.Instance.TrackerList)
                    {
                        // The comparison ignores case and skips trackers without a name.
                        if (towritecheck.Name != null && towritecheck.Name.ToLower().Equals(newname.ToLower()))
                        {
                            check = false; break;
                        }
                    }
                } while (!check);
                Tracker.Name = newname;

                Model.Instance.Client.UpdateTracker(Tracker);
            }
        }
    }
}
