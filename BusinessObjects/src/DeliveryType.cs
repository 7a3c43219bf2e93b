namespace ElneRel.SmartDispo.BusinessObjects
{
	/// <summary>
	/// Tells delivery from picking; zero, the default value, means delivery.
	/// </summary>
	public enum DeliveryType
	{
		dtDelivery = 0,
		dtPicking = 1
	}
}
