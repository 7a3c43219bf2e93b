using System;
using System.Collections.Generic;
using System.Linq;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Locations.
    /// </summary>
    public partial class Model
    {
        public EntityCollection<Location> LocationList { get { return DataModel.Instance.LocationList; } }

        /// <summary>
        /// The names of the location types, indexed by Location.LocationType.
        /// </summary>
        public List<string> LocationTypeList
        {
            get
            {
                return Enum.GetValues(typeof(LocationTypes)).Cast<LocationTypes>().OrderBy(t => (int)t)
                    .Select(t => GetSR("LocationType_" + t)).ToList();
            }
        }

        /// <summary>
        /// The category with the ID; null for none, which is what the top categories give as
        /// their parent.
        /// </summary>
        public Category getCat(long? categoryID)
        {
            return categoryID == null ? null : Categories.FirstOrDefault(c => c.CategoryID == categoryID.Value);
        }

        private Location _editLocation;

        /// <summary>
        /// The copy of a location that the location page edits; null when none is edited.
        /// </summary>
        public Location EditLocation
        {
            get { return _editLocation; }
            set
            {
                _editLocation = value;
                OnPropertyChanged(nameof(EditLocation));
            }
        }
    }
}
