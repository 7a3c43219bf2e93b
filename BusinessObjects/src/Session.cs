using System;
using System.Collections.Generic;


namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Session des Users mit der DB
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Table mapping for login sessions. SessionID is a string key and not a generated number;
        /// ClientType and ClientVersion record which client the user is signed in with.
        /// </summary>
        public static string TableName = "session";
        public static List<string> Columns = new List<string>() { "SessionID", "UserID", "CreatedAt", "LastAccess", "ClientType", "ClientVersion" };
        public static string PrimaryKey = "SessionID";

        /// <summary>
        /// Die id der Session, normalerweise isses die Windowsuser id
        /// </summary>
        public string SessionID { get; set; }
        /// <summary>
        /// Die id des Users
        /// </summary>
        public long UserID { get; set; }
        /// <summary>
        /// Wann wurde die Session erstellt
        /// </summary>
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Wann hat dieser User zum letzten mal etwas getan
        /// </summary>
        public DateTime LastAccess { get; set; }
        /// <summary>
        /// Der ClientType als Enum
        /// </summary>
        public ClientType ClientType { get; set; }
        /// <summary>
        /// Aktuelle Version des Clients in dem der User angemeldet ist
        /// </summary>
        public string ClientVersion { get; set; }
    }
}
