/*
 * Stores one task's base date or base value for a service condition and computes target and
 * threshold dates and values from it, using the matching ServiceType_Condition of the task's
 * ServiceType. Each computed property finds that type condition through the ServiceTask
 * back-reference. The back-reference is not serialized and must be set before any of them can
 * return anything but null. Dates are built from BaseDate plus the type condition's Intervall in
 * its unit, and values from BaseValue plus Intervall. Thresholds then subtract a per-condition
 * ThresholdValue, or a default read from configuration through Common.DatabaseHelper. The
 * local-time properties wrap the stored dates with ToLocalTime and ToUniversalTime.
 */
using ElneRel.SmartDispo.BusinessObjects.Helper;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    #region Classes

    /// <summary>
    /// The DataMember properties map to the names in Columns. The XmlIgnore/IgnoreDataMember
    /// properties are either the back-reference or values computed on every read, and none of them
    /// is serialized.
    /// </summary>
    [DataContract]
    public class ServiceTask_Condition : NotifyBase
    {
        private long _ServiceTaskConditionID;
        private long _ServiceTaskID;
        /// <summary>
        /// Back-reference to the owning task, set only through the ServiceTask property.
        /// ServiceType_Condition, ThresholdDate and the value properties reach the type condition,
        /// the task's Asset and its CreatedAt through it.
        /// </summary>
        private ServiceTask _serviceTask;
        private long _ServiceTypeConditionID;
        private ConditionTypes _ConditionType;
        /// <summary>
        /// The computed properties below read CurrentAttributeTypeID from the type condition (stc),
        /// not from this field.
        /// </summary>
        private long? _CurrentAttributeTypeID;
        /// <summary>
        /// BaseValue feeds TargetValue and ThresholdValue, and BaseDate feeds TargetDate and
        /// ThresholdDate. A null base makes the matching results null.
        /// </summary>
        private double? _BaseValue;
        private DateTime? _BaseDate;

        public ServiceTask_Condition()
        {
        }

        /// <summary>
        /// The ServiceTask back-reference is not copied, so ServiceType_Condition and the computed
        /// dates return null on the copy until ServiceTask is set again.
        /// </summary>
        public ServiceTask_Condition(ServiceTask_Condition c)
        {
            _ServiceTaskConditionID = c._ServiceTaskConditionID;
            _ServiceTaskID = c._ServiceTaskID;
            _ServiceTypeConditionID = c._ServiceTypeConditionID;
            _ConditionType = c._ConditionType;
            _CurrentAttributeTypeID = c._CurrentAttributeTypeID;
            _BaseDate = c._BaseDate;
            _BaseValue = c._BaseValue;
        }

        /// <summary>
        /// Columns lists the seven DataMember properties in the order of their backing fields, and
        /// PrimaryKey names the first of them.
        /// </summary>
        public static string TableName = "servicetask_condition";
        public static List<string> Columns = new List<string>() { "ServiceTaskConditionID", "ServiceTaskID", "ServiceTypeConditionID", "ConditionType", "CurrentAttributeTypeID", "BaseValue", "BaseDate" };
        public static string PrimaryKey = "ServiceTaskConditionID";

        /// <summary>
        /// Only the ID is hashed, so every object still at ID 0 gets the same hash. Changing
        /// ServiceTaskConditionID while the object is in a hashed collection changes its hash.
        /// </summary>
        public override int GetHashCode()
        {
            return _ServiceTaskConditionID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a ServiceTask_Condition, including null, is unequal.
            if (!(obj is ServiceTask_Condition)) return false;
            return Equals((ServiceTask_Condition)obj);
        }

        public bool Equals(ServiceTask_Condition other)
        {
            // An ID of zero or below marks an unsaved row, and two such objects are equal only if
            // they are the same instance. With a positive ID, a copy made by the copy constructor
            // compares equal to its source.
            if (_ServiceTaskConditionID <= 0)
                return this == other;
            else
                return _ServiceTaskConditionID == other._ServiceTaskConditionID;
        }

        #region Properties

        [DataMember]
        public long ServiceTaskConditionID
        {
            get { return _ServiceTaskConditionID; }
            set
            {
                _ServiceTaskConditionID = value;
                OnPropertyChanged("ServiceTaskConditionID");
            }
        }

        [DataMember]
        public long ServiceTaskID
        {
            get { return _ServiceTaskID; }
            set
            {
                _ServiceTaskID = value;
                OnPropertyChanged("ServiceTaskID");
            }
        }

        [DataMember]
        public long ServiceTypeConditionID
        {
            get { return _ServiceTypeConditionID; }
            set
            {
                _ServiceTypeConditionID = value;
                OnPropertyChanged("ServiceTypeConditionID");
            }
        }

        [DataMember]
        public ConditionTypes ConditionType
        {
            get { return _ConditionType; }
            set
            {
                _ConditionType = value;
                OnPropertyChanged("ConditionType");
            }
        }

        [DataMember]
        public long? CurrentAttributeTypeID
        {
            get { return _CurrentAttributeTypeID; }
            set
            {
                _CurrentAttributeTypeID = value;
                OnPropertyChanged("CurrentAttributeTypeID");
            }
        }

        [DataMember]
        public double? BaseValue
        {
            get { return _BaseValue; }
            set
            {
                _BaseValue = value;
                OnPropertyChanged("BaseValue");
            }
        }

        [DataMember]
        public DateTime? BaseDate
        {
            get { return _BaseDate; }
            set
            {
                _BaseDate = value;
                OnPropertyChanged("BaseDate");
                // BaseDateLocal has no field of its own and is derived from BaseDate, so its
                // change is announced here as well.
                OnPropertyChanged("BaseDateLocal");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime? BaseDateLocal
        {
            get
            {
                // Converts the stored value with DateTime.ToLocalTime, so a value of Kind Utc or
                // Unspecified is shifted by the local offset. Null stays null.
                return _BaseDate == null ? (DateTime?)null :
                    _BaseDate.Value.ToLocalTime();
            }
            set
            {
                // Converts back with ToUniversalTime and assigns through BaseDate, so both change
                // notifications fire and BaseDate holds the universal form.
                BaseDate = value == null ? (DateTime?)null :
                    value.Value.ToUniversalTime();
            }
        }

        /// <summary>
        /// The corresponding ServiceType_Condition or null if none is found.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public ServiceType_Condition ServiceType_Condition
        {
            get
            {
                // Needs both ServiceTask and its ServiceType. The lookup goes by
                // ServiceTypeConditionID through ServiceType.GetCondition, which scans that type's
                // Conditions list.
                if (ServiceTask != null && ServiceTask.ServiceType != null)
                    return ServiceTask.ServiceType.GetCondition(ServiceTypeConditionID);
                return null;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public ServiceTask ServiceTask
        {
            get { return _serviceTask; }
            set
            {
                // No change notification is raised here, so bindings to the computed properties
                // are not refreshed by this assignment alone.
                _serviceTask = value;
            }
        }

        /// <summary>
		/// The computed target date
		/// </summary>
		[XmlIgnore]
        [IgnoreDataMember]
        public DateTime? TargetDate
        {
            get
            {
                // nur für ctTIME und ctAttribute(Datetime): 
                // BaseDate + Intervall (mit Einheit Tage, Stunden, Wochen, Monaten, Jahren)
                // vorausgesetzt, dass BaseDate gefüllt ist.

                DateTime? result = null;

                // Returns null whenever Common.DatabaseHelper is absent, even for ctTime
                // conditions, which do not otherwise use it.
                if (Common.DatabaseHelper == null)
                    return result;

                ServiceType_Condition stc = ServiceType_Condition;
                // Without a matching ServiceType_Condition found through ServiceTask and its
                // ServiceType, the result is null.
                if (stc == null)
                    return result;

                // valid becomes true only for ctTime, or for ctAttribute whose attribute type
                // resolves to adtDateTime. Any other condition type, a ctAttribute without
                // CurrentAttributeTypeID, or a non-date attribute leaves it false, and the result
                // is then null.
                bool valid = false;
                switch (stc.ConditionType)
                {
                    case ConditionTypes.ctTime:
                        valid = true;
                        break;
                    case ConditionTypes.ctAttribute:
                        if (stc.CurrentAttributeTypeID.HasValue)
                        {
                            var at = Common.DatabaseHelper.GetAttributeType(stc.CurrentAttributeTypeID.Value);
                            if (at != null)
                            {
                                switch (at.DataType)
                                {
                                    case AttributeDataTypes.adtDateTime:
                                        valid = true;
                                        break;
                                }
                            }
                            else
                            {
                                // geht nicht, wir können nichts machen.
                                return result;
                            }
                        }
                        break;
                }

                if (valid)
                {
                    // Unlike ThresholdDate, no asset attribute value is checked here; only
                    // BaseDate must be filled.
                    if (BaseDate.HasValue)
                    {
                        var target = BaseDate.Value;
                        // Without an Intervall, the target equals BaseDate. A month counts as 30
                        // days and a year as 365: Intervall 2 in iuMonths gives BaseDate plus 60
                        // days, and Intervall 3 in iuWeeks gives BaseDate plus 21 days. An
                        // IntervallUnit not listed leaves the target at BaseDate.
                        if (stc.Intervall.HasValue)
                        {
                            switch (stc.IntervallUnit)
                            {
                                case IntervallUnits.iuDays:
                                    target = target + TimeSpan.FromDays(stc.Intervall.Value);
                                    break;
                                case IntervallUnits.iuHours:
                                    target = target + TimeSpan.FromHours(stc.Intervall.Value);
                                    break;
                                case IntervallUnits.iuMonths:
                                    target = target + TimeSpan.FromDays(stc.Intervall.Value * 30);
                                    break;
                                case IntervallUnits.iuWeeks:
                                    target = target + TimeSpan.FromDays(stc.Intervall.Value * 7);
                                    break;
                                case IntervallUnits.iuYears:
                                    target = target + TimeSpan.FromDays(stc.Intervall.Value * 365);
                                    break;
                            }
                        }

                        result = target;
                    }
                }

                return result;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime? TargetDateLocal
        {
            get
            {
                // Recomputes TargetDate on every read, including its attribute-type lookup, and
                // converts the result with ToLocalTime.
                var td = TargetDate;
                return td == null ? (DateTime?)null :
                    td.Value.ToLocalTime();
            }
        }

        /// <summary>
        /// Die Schwelle.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime? ThresholdDate
        {
            get
            {
                // nur für ctTIME und ctAttribute(Datetime):
                // Schwelle = BaseDate + Intervall (target Date) abzüglich des Schwellwertes.
                // ttDays: Schwellwert in Tagen, ttPercent: Intervall-Zeitspanne * Schwellwert.
                // Ist kein Schwellwert gesetzt, wird der Konfigurationswert "SERVICE_THRESHOLD_DAYS"
                // verwendet, ohne gültigen Konfigwert 14 Tage.

                if (Common.DatabaseHelper == null)
                    return null;

                // Distance in days below the target, used when the type condition has no
                // ThresholdValue. It is read from configuration on every access.
                double no_config_default_days = 14;
                var conf_val_days = Common.DatabaseHelper.GetConfigValue("SERVICE_THRESHOLD_DAYS");
                if (!string.IsNullOrEmpty(conf_val_days))
                {
                    // Parsing uses the invariant culture, so a decimal point is expected. A
                    // non-empty value that fails to parse leaves 0 days, because double.TryParse
                    // writes 0 to its out argument on failure.
                    double.TryParse(conf_val_days, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out no_config_default_days);
                }

                DateTime? result = null;

                ServiceType_Condition stc = ServiceType_Condition;
                if (stc == null)
                    return result;
                bool valid = false;
                // The same condition-type gate as TargetDate, with one addition: for a date
                // attribute, the task's Asset must already hold a value for that attribute, or the
                // result is null.
                switch (stc.ConditionType)
                {
                    case ConditionTypes.ctTime:
                        valid = true;
                        break;
                    case ConditionTypes.ctAttribute:
                        if (stc.CurrentAttributeTypeID.HasValue)
                        {
                            var at = Common.DatabaseHelper.GetAttributeType(stc.CurrentAttributeTypeID.Value);
                            if (at != null)
                            {
                                switch (at.DataType)
                                {
                                    case AttributeDataTypes.adtDateTime:
                                        valid = true;
                                        // The asset's current date only decides whether a result
                                        // is produced; the threshold itself is still computed from
                                        // BaseDate.
                                        var dtval = ServiceTask.Asset.GetAttributeDateTimeValue(at.AttributeTypeID);
                                        if (dtval == null)
                                            return result;
                                        break;
                                }
                            }
                            else
                                return result;
                        }
                        break;
                }

                if (valid)
                {
                    // With no BaseDate, or with valid still false, the result stays null.
                    var bd = BaseDate;
                    if (bd != null)
                    {
                        DateTime target_date = BaseDate.Value;

                        // This is the default span for the ttPercent case when the type condition
                        // has no Intervall: the days from BaseDate to the task's CreatedAt. For
                        // example, a task created 40 days after BaseDate gives 40. Each unit case
                        // below replaces it with the interval length in days. An unlisted unit
                        // keeps this span and leaves the target at BaseDate.
                        double service_duration_time = (ServiceTask.CreatedAt - target_date).TotalDays;

                        if (stc.Intervall.HasValue)
                        {
                            switch (stc.IntervallUnit)
                            {
                                case IntervallUnits.iuDays:
                                    target_date = target_date + TimeSpan.FromDays(stc.Intervall.Value);
                                    service_duration_time = stc.Intervall.Value;
                                    break;
                                case IntervallUnits.iuHours:
                                    target_date = target_date + TimeSpan.FromHours(stc.Intervall.Value);
                                    // Hours are converted to days for the percent calculation, for
                                    // example Intervall 36 gives 1.5 days.
                                    service_duration_time = stc.Intervall.Value / 24;
                                    break;
                                case IntervallUnits.iuMonths:
                                    target_date = target_date + TimeSpan.FromDays(stc.Intervall.Value * 30);
                                    service_duration_time = stc.Intervall.Value * 30;
                                    break;
                                case IntervallUnits.iuWeeks:
                                    target_date = target_date + TimeSpan.FromDays(stc.Intervall.Value * 7);
                                    service_duration_time = stc.Intervall.Value * 7;
                                    break;
                                case IntervallUnits.iuYears:
                                    target_date = target_date + TimeSpan.FromDays(stc.Intervall.Value * 365);
                                    service_duration_time = stc.Intervall.Value * 365;
                                    break;
                            }

                        }
                        // Fallback used when there is no ThresholdValue or an unhandled
                        // ThresholdType: the target minus the configured day count, for example
                        // the target minus 14 days with the default.
                        DateTime threshold_date = target_date - TimeSpan.FromDays(no_config_default_days);
                        if (stc.ThresholdValue.HasValue)
                        {
                            switch (stc.ThresholdType)
                            {
                                case ThresholdTypes.ttDays:
                                    threshold_date = target_date - TimeSpan.FromDays(stc.ThresholdValue.Value);
                                    break;
                                case ThresholdTypes.ttPercent:
                                    // ThresholdValue is used as a fraction of the interval length.
                                    // Intervall 2 in iuMonths gives 60 days, and ThresholdValue
                                    // 0.25 puts the threshold 15 days before the target. With
                                    // ttDays, a ThresholdValue of 10 puts it 10 days before the
                                    // target.
                                    threshold_date = target_date - TimeSpan.FromDays(service_duration_time * stc.ThresholdValue.Value);
                                    break;
                            }
                        }

                        result = threshold_date;
                    }
                }

                return result;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime? ThresholdDateLocal
        {
            get
            {
                // Recomputes ThresholdDate, including its configuration read, and converts the
                // result with ToLocalTime.
                var td = ThresholdDate;
                return td == null ? (DateTime?)null :
                    td.Value.ToLocalTime();
            }
        }

        /// <summary>
        /// target value
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public double? TargetValue
        {
            get
            {
                // nicht für ctTime; bei ctAttribute nur (int / double):
                // BaseValue + Intervall (Intervall nur bei Einheit days/hours)
                // vorrausgesetzt, dass BaseValue gefüllt ist.
                //targetvalue = basevalue + intervall

                double? result = null;

                // Returns null whenever Common.DatabaseHelper is absent.
                if (Common.DatabaseHelper == null)
                    return result;

                ServiceType_Condition stc = ServiceType_Condition;
                if (stc == null)
                    return result;

                // ctTime never gets a target value. For ctAttribute, the attribute type must
                // resolve to adtDouble or adtInteger, and the task's Asset must hold a current
                // value of that type; that value only gates the result and is not used in it. A
                // ctAttribute without CurrentAttributeTypeID, or any other condition type, skips
                // these checks and goes straight to the BaseValue computation.
                switch (stc.ConditionType)
                {
                    case ConditionTypes.ctTime:
                        return result;
                    case ConditionTypes.ctAttribute:
                        if (stc.CurrentAttributeTypeID.HasValue)
                        {
                            var at = Common.DatabaseHelper.GetAttributeType(stc.CurrentAttributeTypeID.Value);
                            if (at != null)
                            {
                                switch (at.DataType)
                                {
                                    case AttributeDataTypes.adtDateTime:
                                        // nothing to do here.
                                        return result;
                                    case AttributeDataTypes.adtDouble:
                                        var dval = ServiceTask.Asset.GetAttributeDoubleValue(at.AttributeTypeID);
                                        if (dval == null)
                                            return result;
                                        break;
                                    case AttributeDataTypes.adtInteger:
                                        var ival = ServiceTask.Asset.GetAttributeIntValue(at.AttributeTypeID);
                                        if (ival == null)
                                            return result;
                                        break;
                                    default:
                                        return result;
                                }
                            }
                            else
                                return result;
                        }
                        break;
                }

                // A null BaseValue gives null.
                if (BaseValue.HasValue)
                {
                    double tgval = BaseValue.Value;

                    if (stc.Intervall.HasValue)
                    {
                        // Intervall is added only for the iuDays and iuHours units. For example,
                        // BaseValue 1000 with Intervall 500 in iuHours gives 1500. In the other
                        // units, the target equals BaseValue.
                        switch (stc.IntervallUnit)
                        {
                            case IntervallUnits.iuDays:
                            case IntervallUnits.iuHours:
                                tgval += stc.Intervall.Value;
                                break;
                        }
                    }
                    result = tgval;
                }

                return result;
            }
        }

        /// <summary>
        /// threshold value
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public double? ThresholdValue
        {
            get
            {
                // nicht für ctTime; bei ctAttribute nur (int/double):
                // Zielwert (baseValue + intervall) abzüglich des Schwellwertes.
                // ttPercent: intervall * ThresholdValue (ohne intervall nur ThresholdValue), ttDays: ThresholdValue.
                // Ohne Schwellwert: intervall * "SERVICE_THRESHOLD_PERCENT" (Vorgabe 0.1),
                // ohne intervall "SERVICE_THRESHOLD_VALUE" (Vorgabe 20).

                double? result = null;

                if (Common.DatabaseHelper == null)
                    return result;

                // Fraction of Intervall subtracted when the type condition has no ThresholdValue.
                // Like the other configuration values here, it is re-read on every access and
                // becomes 0 if it is present but cannot be parsed.
                double no_config_default_percent = 0.1;
                var conf_val_percent = Common.DatabaseHelper.GetConfigValue("SERVICE_THRESHOLD_PERCENT");
                if (!string.IsNullOrEmpty(conf_val_percent))
                {
                    double.TryParse(conf_val_percent, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out no_config_default_percent);
                }

                // Absolute distance below the target, used when the type condition has neither a
                // ThresholdValue nor an Intervall.
                double no_config_default_value = 20;
                var conf_val_value = Common.DatabaseHelper.GetConfigValue("SERVICE_THRESHOLD_VALUE");
                if (!string.IsNullOrEmpty(conf_val_value))
                {
                    double.TryParse(conf_val_value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out no_config_default_value);
                }

                ServiceType_Condition stc = ServiceType_Condition;
                if (stc == null)
                    return result;

                // The same gate as TargetValue: the result is null for ctTime, for date
                // attributes, for unresolved or other-typed attributes, and when the asset has no
                // current value.
                switch (stc.ConditionType)
                {
                    case ConditionTypes.ctTime:
                        return result;
                    case ConditionTypes.ctAttribute:
                        if (stc.CurrentAttributeTypeID.HasValue)
                        {
                            var at = Common.DatabaseHelper.GetAttributeType(stc.CurrentAttributeTypeID.Value);
                            if (at != null)
                            {
                                switch (at.DataType)
                                {
                                    case AttributeDataTypes.adtDateTime:
                                        // nothing to do here.
                                        return result;
                                    case AttributeDataTypes.adtDouble:
                                        var dval = ServiceTask.Asset.GetAttributeDoubleValue(at.AttributeTypeID);
                                        if (dval == null)
                                            return result;
                                        break;
                                    case AttributeDataTypes.adtInteger:
                                        var ival = ServiceTask.Asset.GetAttributeIntValue(at.AttributeTypeID);
                                        if (ival == null)
                                            return result;
                                        break;
                                    default:
                                        return result;
                                }
                            }
                            else
                                return result;
                        }
                        break;
                }

                if (BaseValue.HasValue)
                {
                    double tgval = BaseValue.Value;

                    // The target is computed as in TargetValue, with Intervall added only for
                    // iuDays and iuHours.
                    if (stc.Intervall.HasValue)
                    {
                        switch (stc.IntervallUnit)
                        {
                            case IntervallUnits.iuDays:
                            case IntervallUnits.iuHours:
                                tgval += stc.Intervall.Value;
                                break;
                        }
                    }

                    // With an Intervall, the default threshold is the target minus Intervall times
                    // the configured fraction: a target of 1500 with Intervall 500 gives 1500 - 50
                    // = 1450 at the 0.1 default. Without an Intervall, it is the target minus the
                    // configured value: 1000 - 20 = 980. The Intervall counts here in any unit,
                    // even where it was not added to the target.
                    double threshold = tgval - (stc.Intervall == null ?
                        no_config_default_value : stc.Intervall.Value * no_config_default_percent);

                    if (stc.ThresholdValue.HasValue)
                    {
                        switch (stc.ThresholdType)
                        {
                            case ThresholdTypes.ttPercent:
                                // ttPercent scales the Intervall by ThresholdValue: 0.2 with
                                // Intervall 500 gives 1500 - 100 = 1400. Without an Intervall,
                                // ThresholdValue is subtracted as it is.
                                threshold = tgval - (stc.Intervall == null ?
                                    stc.ThresholdValue.Value : stc.Intervall.Value * stc.ThresholdValue.Value);
                                break;
                            case ThresholdTypes.ttDays:
                                // ttDays subtracts ThresholdValue directly from the target value,
                                // for example 1500 - 50 = 1450.
                                threshold = tgval - (stc.ThresholdValue.Value);
                                break;
                        }
                    }
                    result = threshold;
                }

                return result;
            }
        }

        #endregion
    }

    #endregion
}
