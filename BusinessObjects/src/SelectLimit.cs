/*
 * Describes a row window by offset and count and renders it as a LIMIT clause.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]    
    public class SelectLimit
    {
        [DataMember]
        public int Offset { get; set; }
        [DataMember]
        public int Limit { get; set; }

        public SelectLimit()
        {
        }

        public SelectLimit(int offset, int limit)
        {
            Offset = offset;
            Limit = limit;
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public string SQL
        {
            get
            {
                // Offset 20 and Limit 10 give " LIMIT 20,10", which skips 20 rows and returns the
                // next 10. The leading space lets the clause be appended directly to a query.
                return " LIMIT " + Offset.ToString() + "," + Limit.ToString();
            }
        }
    }
}
