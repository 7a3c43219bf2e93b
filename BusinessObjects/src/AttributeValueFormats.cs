namespace ElneRel.SmartDispo.BusinessObjects {
	/// <summary>
	/// Valid format types.  The numbers are a bit off so that
	/// we could use a bitwise operation to extract the type (in
	/// AttributeValue when it is determined from data).
	/// </summary>
	public enum AttributeValueFormats
	{
		/// <summary>
		/// Float and date bits do not overlap the low integer and boolean bits, so a mask can
		/// separate them.
		/// </summary>
		avfNotSet   = 0,
	
		avfInteger  = 1, 
		avfBoolean  = 2, 

		avfFloat    = 16, 
	    
		avfDateTime = 33, 
		avfDate     = 34,

		/// <summary>
		/// Text kept as it is typed, and a web address shown as a link.
		/// </summary>
		avfText     = 64,
		avfURL      = 65
	} 
}
