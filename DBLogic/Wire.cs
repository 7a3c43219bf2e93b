using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// One call as it travels to the server: POST /call/&lt;op&gt; with this as the body.
    /// </summary>
    [DataContract]
    public class CallRequest
    {
        [DataMember]
        public object[] Args { get; set; }
    }

    /// <summary>
    /// The answer to every call. Status 0 is success and Result holds the answer; any other status is
    /// one of the ErrorCodes and Message tells what went wrong.
    /// </summary>
    [DataContract]
    public class CallReply
    {
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public object Result { get; set; }
    }

    /// <summary>
    /// The answer to Login and ResumeSession. The session itself travels as the cookie
    /// SmartDispoSession; SessionID and Expires repeat it.
    /// </summary>
    [DataContract]
    public class SessionInfo
    {
        [DataMember]
        public string SessionID { get; set; }
        [DataMember]
        public DateTime Expires { get; set; }
        [DataMember]
        public User User { get; set; }
        [DataMember]
        public LicenseInfo License { get; set; }
        [DataMember]
        public string AvailableClientVersion { get; set; }
        [DataMember]
        public string ClientInstaller { get; set; }
    }

    public enum ChangeKinds
    {
        Created = 1,
        Updated = 2,
        Deleted = 3,
        Locked = 4,
        Unlocked = 5
    }

    /// <summary>
    /// One entry of the server's change feed. Version is the server version the change was made
    /// at; for Created and Updated it is also the entity's new Version.
    /// </summary>
    [DataContract]
    public class ChangeRecord
    {
        [DataMember]
        public long Version { get; set; }
        [DataMember]
        public EntityTypes EntityType { get; set; }
        [DataMember]
        public long ID { get; set; }
        [DataMember]
        public ChangeKinds Kind { get; set; }
    }

    /// <summary>
    /// The changes after a given version, oldest first, and the version the server stands at.
    /// </summary>
    [DataContract]
    public class ChangeSet
    {
        [DataMember]
        public long CurrentVersion { get; set; }
        [DataMember]
        public List<ChangeRecord> Changes { get; set; } = new List<ChangeRecord>();
    }

    /// <summary>
    /// The Status values of CallReply. The client checks InventoryPeriodOverlap and OverlappingTimespans.
    /// </summary>
    public static class ErrorCodes
    {
        public const int OK = 0;
        /// <summary>No answer from the server (set by the proxy, never sent).</summary>
        public const int NoConnection = -1;
        public const int NotSignedIn = -401;
        public const int Refused = -403;
        public const int NotFound = -404;
        public const int VersionConflict = -409;
        public const int Failed = -500;
        public const int UnknownCall = -501;
        /// <summary>The time span of an inventory is invalid or overlaps another inventory.</summary>
        public const int InventoryPeriodOverlap = -510;
        /// <summary>The time span is already booked for that crew or employee.</summary>
        public const int OverlappingTimespans = -514;
    }

    /// <summary>
    /// Writes and reads the wire XML (DataContractSerializer). Both sides share the business object
    /// assembly, so the known types are every data contract in it and in this one, with their lists.
    /// </summary>
    public static class Wire
    {
        public const string SessionCookieName = "SmartDispoSession";

        static readonly Type[] _knownTypes = BuildKnownTypes();

        static Type[] BuildKnownTypes()
        {
            var types = new List<Type>();
            foreach (var asm in new[] { typeof(EntityBase).Assembly, typeof(Wire).Assembly })
            {
                foreach (var t in asm.GetExportedTypes())
                {
                    if (t.IsGenericTypeDefinition)
                        continue;
                    if (t.IsEnum || (t.IsClass && t.IsDefined(typeof(DataContractAttribute), false)))
                    {
                        types.Add(t);
                        if (!t.IsEnum)
                            types.Add(typeof(List<>).MakeGenericType(t));
                    }
                }
            }
            types.AddRange(new[] { typeof(OrderByItem), typeof(List<OrderByItem>), typeof(List<long>), typeof(List<string>) });
            return types.Distinct().ToArray();
        }

        public static void Write<T>(Stream stream, T value)
        {
            new DataContractSerializer(typeof(T), _knownTypes).WriteObject(stream, value);
        }

        public static T Read<T>(Stream stream)
        {
            return (T)new DataContractSerializer(typeof(T), _knownTypes).ReadObject(stream);
        }
    }
}
