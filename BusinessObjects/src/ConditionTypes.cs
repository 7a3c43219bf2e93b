using System;

namespace ElneRel.SmartDispo.BusinessObjects
{
	/// <summary>
	/// Available condition types
	/// </summary>
	public enum ConditionTypes
	{
		/// <summary>
		/// ctOneTime is obsolete but keeps value 2 so existing stored values still map.
		/// </summary>
		ctNow = 0,
		/// <summary>
		/// The same time condition as ctNow, under the name the service conditions use.
		/// </summary>
		ctTime = ctNow,
		ctAttribute = 1,
		[Obsolete]
		ctOneTime = 2 //wait for given amount of time for the condition to trigger at least once, then fire once and delete
	}
}
