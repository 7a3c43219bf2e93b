using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects.Report
{
    /// <summary>
    /// The settings of the costs-per-asset evaluation, stored with its predefined queries
    /// (CostsPerAssetReportConfig).
    /// </summary>
    [DataContract]
    public class CostsPerAssetSettings : NotifyBase
    {
    }
}
