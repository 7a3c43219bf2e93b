using System;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
	/// Type of the client that is communicating with a data object
	/// </summary>
	public enum ClientType
	{
		/// <summary>
		/// Numeric values identify the client kind; zero is the unknown default.
		/// </summary>
		stUnknown = 0,
		stDesktop = 1,
		/// <summary>
		/// Device client
		/// </summary>
		stMobile = 2,
		/// <summary>
		/// Background worker processes
		/// </summary>
		stWorker = 3,
		/// <summary>
		/// Internal data objects
		/// </summary>
		stService = 4,
		/// <summary>
		/// External import via webservice
		/// </summary>
		stImport = 5,
		/// <summary>
		/// Web interface
		/// </summary>
		stWeb = 6
	}
}
