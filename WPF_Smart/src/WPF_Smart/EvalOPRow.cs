/*
 * Holds one row of asset details plus nullable OP and AC hour figures, filled from an Asset
 * through SetAsset. Text fields start empty and hour fields start null, so unset hours stay
 * distinct from zero.
 */
using System;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    public class EvalOPRow
    {
        public EvalOPRow()
        {
            OPHours = null;
            ACHours = null;
            OPHourDiff = null;
            ACHourDiff = null;
            OPHoursDaily = null;
            ACHoursDaily = null;
            ErpID = "";
            Name = "";
            Typename = "";
            Serial = "";
        }

        public void SetAsset(Asset asset)
        {
            // A null asset leaves every field as it was.
            if (asset == null)
                return;
            this.ErpID = asset.ErpID;
            // Null strings from the asset become "", keeping the row's text fields non-null.
            if (ErpID == null)
                ErpID = "";
            this.Name = asset.Name;
            if (Name == null)
                Name = "";
            this.Serial = asset.Identifier;
            if (Serial == null)
                Serial = "";
            // Without an AssetType, Typename keeps its earlier value. Name "X" and Manufacturer
            // "Y" give "X Y".
            if (asset.AssetType != null)
            {
                this.Typename = asset.AssetType.Name + " " + asset.AssetType.Manufacturer;
            }
        }

        public string ErpID { get; set; }

        public string Name { get; set; }

        public string Typename { get; set; }

        public string Serial { get; set; }

        /// <summary>
        /// The constructor leaves this unset, so it defaults to DateTime.MinValue.
        /// </summary>
        public DateTime Timestamp { get; set; }

        public double? OPHours { get; set; }

        public double? OPHoursDaily { get; set; }

        public double? OPHourDiff { get; set; }

        public double? ACHours { get; set; }

        public double? ACHoursDaily { get; set; }

        public double? ACHourDiff { get; set; }
    }
}
