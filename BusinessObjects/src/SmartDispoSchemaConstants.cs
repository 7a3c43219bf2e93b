namespace ElneRel.SmartDispo.BusinessObjects
{
	/// <summary>
	/// The XML namespace of the data contracts; it is the namespace the other business objects get
	/// by default, so all of them serialize into one schema.
	/// </summary>
	public static class SmartDispoSchemaConstants
	{
		public const string XmlNameSpace = "http://schemas.datacontract.org/2004/07/ElneRel.SmartDispo.BusinessObjects";
	}
}
