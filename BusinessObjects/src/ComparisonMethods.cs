namespace ElneRel.SmartDispo.BusinessObjects
{
	/// <summary>
	/// Picks greater-than or less-than; a default (zero) value means greater.
	/// </summary>
	public enum ComparisonMethods
	{
		cmGreater = 0,
		cmLess = 1
	}
}
