/*
 * Defines how report columns are typed and formatted and how operation times are grouped.
 */
using System;

namespace ElneRel.SmartDispo.BusinessObjects.Report
{
    public enum ColumnFormatType
    {
        NoFormat,

        Boolean=1,

        /// <summary>
        /// DoubleF0 is 10, so DoubleF6 is 16 and Currency 17; DateTimeDate is 20, and the ID
        /// formats run 30 to 34.
        /// </summary>
        DoubleF0=0x0a,
        DoubleF1,
        DoubleF2,
        DoubleF3,
        DoubleF4,
        DoubleF5,
        DoubleF6,

        Currency,


        DateTimeDate = 0x14,

        UserID = 0x1e,
        AssetID,
        LocationID,
        AssetTypeID,
        TrackerTimestampID
    }

    public enum ColumnType
    {
        String,
        Integer,
        Double,
        DateTime
    }

    public enum OperationTimeModes
    {
        Daily,
        Monthly,
        Timestamps
    }
}
