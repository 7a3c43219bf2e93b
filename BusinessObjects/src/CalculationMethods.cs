namespace ElneRel.SmartDispo.BusinessObjects
{
	/// <summary>
	/// How the load capacity for various operations time is calculated
	/// </summary>
	public enum CalculationMethods
	{
		/// <summary>
		/// Capacity calculated based on working hours
		/// </summary>
		cmWorkingHours	= 0,
		/// <summary>
		/// Capacity calculated based on operating hours
		/// </summary>
		cmOperatingHours = 1,
		/// <summary>
		/// Capacity calculated based on activity hours (work in public logistics)
		/// </summary>
		cmActivityHours = 2
	}
}
