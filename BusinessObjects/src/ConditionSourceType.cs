namespace ElneRel.SmartDispo.BusinessObjects
{
	/// <summary>
	/// Names where a condition's value comes from; zero, the default, means attribute.
	/// </summary>
	public enum ConditionSourceType
	{
		csAttribute	= 0,
		csUserInput = 1,
		csCreatedAt = 2,
		csConstant = 3
	}
}
