using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Locations.
    /// </summary>
    public partial class AppController
    {
        /// <summary>
        /// Stores the new location; the stored one, or null when the server refused it (the
        /// reason is in Client.LastError_Message).
        /// </summary>
        public Location DoCreateLocation(Location location)
        {
            return Model.Instance.Client.CreateLocation(location);
        }

        /// <summary>
        /// Stores Model.EditLocation and ends its editing; the stored location, or null when the
        /// server refused it (the copy then stays in edit).
        /// </summary>
        public Location DoSaveEditLocation()
        {
            if (Model.Instance.EditLocation == null)
                return null;
            Location saved = Model.Instance.Client.UpdateLocation(Model.Instance.EditLocation);
            if (saved != null)
                Model.Instance.EditLocation = null;
            return saved;
        }
    }
}
