using System;

namespace ElneRel.SmartDispo.BusinessObjects
{
	public static class DateTimeExtender
	{
		/// <summary>
		/// True when both times fall into the same second; fractions of a second are ignored.
		/// </summary>
		public static bool CompareSeconds(DateTime a, DateTime b)
		{
			return a.Ticks / TimeSpan.TicksPerSecond == b.Ticks / TimeSpan.TicksPerSecond;
		}
	}
}
