using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace ElneRel.SmartDispo.BusinessObjects.Config
{
    /// <summary>
    /// A user's settings for the personnel planning: the default length of a new planning and
    /// the view state of the employee and the location timeline. Kept as one configuration value
    /// (Configuration.DISPO_CONFIG) in the XML that SaveConfig writes.
    /// </summary>
    [DataContract]
    public class DispoConfig
    {
        public DispoConfig()
        {
            DefaultLength = 60;
            EmployeePlanningConfig = new TimelineViewConfig();
            LocationViewConfig = new TimelineViewConfig();
        }

        /// <summary>
        /// Length of a new planning in minutes, one hour unless set.
        /// </summary>
        [DataMember]
        public double DefaultLength { get; set; }

        [DataMember]
        public TimelineViewConfig EmployeePlanningConfig { get; set; }

        [DataMember]
        public TimelineViewConfig LocationViewConfig { get; set; }

        /// <summary>
        /// Reads a value written by SaveConfig. Null, empty or unreadable text gives the defaults;
        /// a view state missing from it gets the default view.
        /// </summary>
        public static DispoConfig LoadConfig(string config)
        {
            DispoConfig result = null;
            if (!string.IsNullOrWhiteSpace(config))
            {
                try
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(config)))
                        result = (DispoConfig)new DataContractSerializer(typeof(DispoConfig)).ReadObject(reader);
                }
                catch (Exception)
                {
                    result = null;
                }
            }
            if (result == null)
                result = new DispoConfig();
            if (result.EmployeePlanningConfig == null)
                result.EmployeePlanningConfig = new TimelineViewConfig();
            if (result.LocationViewConfig == null)
                result.LocationViewConfig = new TimelineViewConfig();
            return result;
        }

        public string SaveConfig()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
                new DataContractSerializer(typeof(DispoConfig)).WriteObject(writer, this);
            return sb.ToString();
        }
    }

    /// <summary>
    /// View state of one planning timeline: the column layout as the timeline saves it, the shown
    /// time range (UTC) and the pinned rows as comma-separated IDs. A new one shows the coming
    /// week.
    /// </summary>
    [DataContract]
    public class TimelineViewConfig
    {
        public TimelineViewConfig()
        {
            Minimum = DateTime.Today.ToUniversalTime();
            Maximum = DateTime.Today.AddDays(7).ToUniversalTime();
        }

        [DataMember]
        public string TableColumns { get; set; }

        [DataMember]
        public DateTime Minimum { get; set; }

        [DataMember]
        public DateTime Maximum { get; set; }

        [DataMember]
        public string Pinned { get; set; }
    }
}
