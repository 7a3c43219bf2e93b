namespace ElneRel.SmartDispo.BusinessObjects
{
        /// <summary>
        /// Each queue entry has an action attached, this defines the available
        /// actions.
        /// 
        /// ATTENTION: queue items are store for possibly quite some time, make
        /// sure that not values are ever changed for items in this enum!
        /// </summary>
	public enum BackgroundQueueActions
	{
        /// <summary>
        /// Geocoding
        /// </summary>
		qaGeocode = 1
	}
}
