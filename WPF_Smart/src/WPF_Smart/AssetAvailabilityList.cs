using System;
using System.Collections.Generic;
using System.Linq;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// The availabilities (free reports) of one asset at one location, from the data model's list.
    /// </summary>
    public class AssetAvailabilityList
    {
        private readonly List<AssetAvailability> _availabilities;

        public AssetAvailabilityList(long assetID, long locationID)
        {
            _availabilities = DataModel.Instance.AssetAvailabilities
                .Where(a => a.AssetID == assetID && a.LocationID == locationID)
                .OrderBy(a => a.StartDate).ToList();
        }

        /// <summary>
        /// The hours between from and until (UTC) in which the asset is reported free; times
        /// covered by more than one availability count once. For example, availabilities of 8 to
        /// 12 and 10 to 14 o'clock give 6 hours within a whole day.
        /// </summary>
        public double AvailableHoursBetween(DateTime from, DateTime until)
        {
            double hours = 0;
            // The end of the time counted so far; later availabilities only add what lies past it.
            DateTime counted = from;
            foreach (AssetAvailability availability in _availabilities)
            {
                DateTime start = availability.StartDate > counted ? availability.StartDate : counted;
                DateTime end = availability.EndDate < until ? availability.EndDate : until;
                if (end > start)
                {
                    hours += (end - start).TotalHours;
                    counted = end;
                }
            }
            return hours;
        }
    }
}
