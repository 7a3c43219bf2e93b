/*
 * Holds one condition of a service type as a data-contract object whose setters raise change
 * notifications. Stored fields hold IDs, enum choices and optional numbers and dates.
 * Attribute-type objects are not stored: they are looked up by ID through Common.DatabaseHelper on
 * every read. A derived Mode (date or value, with or without interval) is worked out from source
 * type, attribute types, interval and constant date, then cached. Setting Mode rewrites dependent
 * fields, and the option lists and Need flags read Mode, ConditionType and SourceType so bound
 * views can re-read them after the notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class ServiceType_Condition : NotifyBase
    {
        public static string TableName = "servicetype_condition";
        /// <summary>
        /// Column names mirror the fourteen stored fields one to one, in the same order as the
        /// private fields below.
        /// </summary>
        public static List<string> Columns = new List<string>() { "ServiceTypeConditionID", "ServiceTypeID", "ConditionType", "ComparisonMethod", "IntervallUnit", "Intervall", "CurrentAttributeTypeID", "BaseAttributeTypeID", "ThresholdValue", "ThresholdType", "SourceType", "UpdateBaseAttribute", "BaseConstValue", "BaseConstDate" };
        public static string PrimaryKey = "ServiceTypeConditionID";

        long _ServiceTypeConditionID;
        long _ServiceTypeID;
        ConditionTypes _ConditionType;
        ComparisonMethods _ComparisonMethod;
        IntervallUnits _IntervallUnit;
        double? _Intervall;
        long? _CurrentAttributeTypeID;
        long? _BaseAttributeTypeID;
        double? _ThresholdValue;
        ThresholdTypes _ThresholdType;
        ConditionSourceType _SourceType;
        bool _UpdateBaseAttribute;
        double? _BaseConstValue;
        DateTime? _BaseConstDate;

        /// <summary>
        /// Cache for Mode: null means not computed yet. Once filled it stays until Mode is set, so
        /// later changes to SourceType, Intervall, BaseConstDate or the attribute IDs do not
        /// recompute it.
        /// </summary>
        ServiceTypeConditionModes? _mode;

        public ServiceType_Condition()
        {
        }

        /// <summary>
        /// Copies all fourteen stored fields but not the cached mode, so the copy works out Mode
        /// from its own fields on first read, which may differ from a Mode set explicitly on the
        /// source.
        /// </summary>
        public ServiceType_Condition(ServiceType_Condition c)
        {
            _ServiceTypeConditionID = c._ServiceTypeConditionID;
            _ServiceTypeID = c._ServiceTypeID;
            _ConditionType = c._ConditionType;
            _ComparisonMethod = c._ComparisonMethod;
            _IntervallUnit = c._IntervallUnit;
            _Intervall = c._Intervall;
            _CurrentAttributeTypeID = c._CurrentAttributeTypeID;
            _BaseAttributeTypeID = c._BaseAttributeTypeID;
            _ThresholdType = c._ThresholdType;
            _ThresholdValue = c._ThresholdValue;
            _SourceType = c._SourceType;
            _UpdateBaseAttribute = c._UpdateBaseAttribute;
            _BaseConstDate = c._BaseConstDate;
            _BaseConstValue = c._BaseConstValue;
        }

        /// <summary>
        /// The hash uses only the ID, so conditions that Equals treats as equal by ID also hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _ServiceTypeConditionID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null and objects of other types fail the is test and give false.
            if (!(obj is ServiceType_Condition))
                return false;

            return Equals((ServiceType_Condition)obj);
        }

        public bool Equals(ServiceType_Condition other)
        {

            // Conditions without a positive ID, such as new ones with ID 0, are compared with the
            // == operator instead of by ID, so two unsaved conditions do not match just because
            // both have ID 0.
            if (_ServiceTypeConditionID <= 0)
                return this == other;

            return _ServiceTypeConditionID == other._ServiceTypeConditionID;
        }

        [DataMember]
        public long ServiceTypeConditionID
        {
            get { return _ServiceTypeConditionID; }
            set { _ServiceTypeConditionID = value; OnPropertyChanged("ServiceTypeConditionID"); }
        }

        [DataMember]
        public long ServiceTypeID
        {
            get { return _ServiceTypeID; }
            set { _ServiceTypeID = value; OnPropertyChanged("ServiceTypeID"); }
        }

        [DataMember]
        public ConditionTypes ConditionType
        {
            get { return _ConditionType; }
            set
            {
                // Runs only on an actual change. The field is assigned before clearing, so the
                // clear and the notifications see the new type.
                if (_ConditionType != value)
                {
                    _ConditionType = value;
                    if (_ConditionType == ElneRel.SmartDispo.BusinessObjects.ConditionTypes.ctNow)
                    {
                        // Switching to ctNow clears the current attribute through its setter,
                        // which nulls the ID and raises its own notifications.
                        CurrentAttributeType = null;
                    }

                    OnPropertyChanged("ConditionType");
                    // NeedCurrentAttributeType reads _ConditionType directly, so it must be
                    // re-announced here.
                    OnPropertyChanged("NeedCurrentAttributeType");
                }

            }
        }

        [DataMember]
        public ComparisonMethods ComparisonMethod
        {
            get { return _ComparisonMethod; }
            set { _ComparisonMethod = value; OnPropertyChanged("ComparisonMethod"); }
        }

        [DataMember]
        public IntervallUnits IntervallUnit
        {
            get { return _IntervallUnit; }
            set { _IntervallUnit = value; OnPropertyChanged("IntervallUnit"); }
        }

        [DataMember]
        public double? Intervall
        {
            get { return _Intervall; }
            set { _Intervall = value; OnPropertyChanged("Intervall"); }
        }

        [DataMember]
        public long? CurrentAttributeTypeID
        {
            get { return _CurrentAttributeTypeID; }
            set
            {
                _CurrentAttributeTypeID = value; OnPropertyChanged("CurrentAttributeTypeID");
                // CurrentAttributeType is derived from this ID, so bound views are told to re-read
                // it too.
                OnPropertyChanged("CurrentAttributeType");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public AttributeType CurrentAttributeType
        {
            // No value is cached: each read repeats the database lookup. The result is null when
            // no ID is set or when no DatabaseHelper is registered.
            get
            {
                if (_CurrentAttributeTypeID.HasValue && Common.DatabaseHelper != null)
                {
                    return Common.DatabaseHelper.GetAttributeType(_CurrentAttributeTypeID.Value);
                }

                return null;
            }
            set
            {
                // A null object or one with a negative ID clears the reference, so a placeholder
                // with ID -1 stores null. ID 0 is not negative and is stored as 0.
                if (value == null || value.AttributeTypeID < 0)
                {
                    CurrentAttributeTypeID = null;
                    return;
                }

                CurrentAttributeTypeID = value.AttributeTypeID;
            }
        }

        [DataMember]
        public long? BaseAttributeTypeID
        {
            get { return _BaseAttributeTypeID; }
            set
            {
                _BaseAttributeTypeID = value; OnPropertyChanged("BaseAttributeTypeID");
                OnPropertyChanged("BaseAttributeType");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public AttributeType BaseAttributeType
        {
            // Same lookup rules as CurrentAttributeType, for the base attribute ID.
            get
            {
                if (_BaseAttributeTypeID.HasValue && Common.DatabaseHelper != null)
                {
                    return Common.DatabaseHelper.GetAttributeType(_BaseAttributeTypeID.Value);
                }

                return null;
            }
            set
            {
                // Same clearing rule as CurrentAttributeType: null or a negative ID stores null.
                if (value == null || value.AttributeTypeID < 0)
                {
                    BaseAttributeTypeID = null;
                    return;
                }

                BaseAttributeTypeID = value.AttributeTypeID;
            }
        }

        [DataMember]
        public double? ThresholdValue
        {
            get { return _ThresholdValue; }
            set { _ThresholdValue = value; OnPropertyChanged("ThresholdValue"); }
        }

        [DataMember]
        public ThresholdTypes ThresholdType
        {
            get { return _ThresholdType; }
            set { _ThresholdType = value; OnPropertyChanged("ThresholdType"); }
        }

        [DataMember]
        public ConditionSourceType SourceType
        {
            get { return _SourceType; }
            set
            {
                // Runs only on an actual change. Any source other than csAttribute drops the base
                // attribute, and the two Need flags read _SourceType, so they are re-announced.
                if (_SourceType != value)
                {
                    _SourceType = value;
                    if (_SourceType != ConditionSourceType.csAttribute)
                    {
                        BaseAttributeType = null;
                    }

                    OnPropertyChanged("SourceType");
                    OnPropertyChanged("NeedBaseAttributeType");
                    OnPropertyChanged("NeedConstant");
                }
            }
        }

        [DataMember]
        public bool UpdateBaseAttribute
        {
            get { return _UpdateBaseAttribute; }
            set { _UpdateBaseAttribute = value; OnPropertyChanged("UpdateBaseAttribute"); }
        }

        [DataMember]
        public double? BaseConstValue
        {
            get { return _BaseConstValue; }
            set
            {
                _BaseConstValue = value; OnPropertyChanged("BaseConstValue");
            }
        }

        [DataMember]
        public DateTime? BaseConstDate
        {
            get { return _BaseConstDate; }
            set
            {
                _BaseConstDate = value; OnPropertyChanged("BaseConstDate");
                OnPropertyChanged("BaseConstDateLocal");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime? BaseConstDateLocal
        {
            // BaseConstDate holds the value converted to universal time. This view converts it
            // back to local time for display and editing.
            get
            {
                if (_BaseConstDate.HasValue)
                    return _BaseConstDate.Value.ToLocalTime();
                return null;
            }
            set
            {
                // Stores through BaseConstDate, so both notifications fire. Values of Unspecified
                // kind are treated as local by ToUniversalTime.
                if (value.HasValue)
                    BaseConstDate = value.Value.ToUniversalTime();
                else
                    BaseConstDate = null;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public ServiceTypeConditionModes Mode
        {
            get
            {
                // Example: source csConstant with BaseConstDate set and Intervall 3 gives
                // DateWithIntervall. The same source with no date and no Intervall gives Value.
                if (!_mode.HasValue)
                {
                    switch (SourceType)
                    {
                        case ConditionSourceType.csAttribute:
                            // If the base attribute cannot be looked up (no ID, or no
                            // DatabaseHelper yet), this falls into the value branch, and that
                            // result stays cached even after the helper becomes available.
                            if (BaseAttributeType != null && BaseAttributeType.IsDateTime)
                            {
                                _mode = Intervall.HasValue ?
                                        ServiceTypeConditionModes.DateWithIntervall
                                        : ServiceTypeConditionModes.Date;
                            }
                            else
                            {
                                _mode = Intervall.HasValue ?
                                        ServiceTypeConditionModes.ValueWithIntervall
                                        : ServiceTypeConditionModes.Value;
                            }
                            break;

                        case ConditionSourceType.csConstant:
                            // The presence of a constant date alone decides date or value.
                            // BaseConstValue is not consulted.
                            _mode = BaseConstDate.HasValue ?
                                    (Intervall.HasValue ?
                                            ServiceTypeConditionModes.DateWithIntervall
                                            : ServiceTypeConditionModes.Date)
                                    : (Intervall.HasValue ?
                                            ServiceTypeConditionModes.ValueWithIntervall
                                            : ServiceTypeConditionModes.Value);
                            break;

                        case ConditionSourceType.csCreatedAt:
                            // A creation-time source is always date-based.
                            _mode = Intervall.HasValue ?
                                    ServiceTypeConditionModes.DateWithIntervall
                                    : ServiceTypeConditionModes.Date;
                            break;

                        case ConditionSourceType.csUserInput:
                            // With no current attribute, a user-input condition defaults to a date
                            // mode.
                            if (CurrentAttributeType != null)
                            {
                                if (CurrentAttributeType.IsDateTime)
                                {
                                    _mode = Intervall.HasValue ?
                                            ServiceTypeConditionModes.DateWithIntervall
                                            : ServiceTypeConditionModes.Date;
                                }
                                else
                                {
                                    _mode = Intervall.HasValue ?
                                            ServiceTypeConditionModes.ValueWithIntervall
                                            : ServiceTypeConditionModes.Value;
                                }
                            }
                            else
                            {
                                _mode = Intervall.HasValue ?
                                        ServiceTypeConditionModes.DateWithIntervall
                                        : ServiceTypeConditionModes.Date;
                            }
                            break;

                        default:
                            // Any other source type yields Date, whatever Intervall holds.
                            _mode = ServiceTypeConditionModes.Date;
                            break;
                    }
                }

                return _mode.Value;
            }
            set
            {
                // Acts on the first explicit set or on a change. _mode is assigned first, so
                // IsDateCondition below already sees the new mode.
                if (!_mode.HasValue || _mode.Value != value)
                {
                    _mode = value;

                    // Plain Date or Value modes carry no interval.
                    if (_mode.Value == ServiceTypeConditionModes.Date || _mode.Value == ServiceTypeConditionModes.Value)
                    {
                        Intervall = null;
                    }

                    // Creation time only fits date modes. For example, setting Value while the
                    // source is csCreatedAt moves the source to csUserInput, whose setter also
                    // clears the base attribute.
                    if (SourceType == ConditionSourceType.csCreatedAt &&
                        (_mode.Value == ServiceTypeConditionModes.Value || _mode.Value == ServiceTypeConditionModes.ValueWithIntervall))
                    {
                        SourceType = ConditionSourceType.csUserInput;
                    }

                    if (ConditionType != ElneRel.SmartDispo.BusinessObjects.ConditionTypes.ctAttribute)
                    {
                        CurrentAttributeType = null;
                    }

                    if (SourceType != ConditionSourceType.csAttribute)
                    {
                        BaseAttributeType = null;
                    }

                    // Value conditions always use iuFloatValue. Date conditions replace a leftover
                    // iuFloatValue with iuYears and keep any other date unit.
                    if (!IsDateCondition)
                    {
                        IntervallUnit = IntervallUnits.iuFloatValue;
                    }
                    else if (IntervallUnit == IntervallUnits.iuFloatValue)
                    {
                        IntervallUnit = IntervallUnits.iuYears;
                    }

                    // Every list and flag below derives from Mode, ConditionType or SourceType, so
                    // all are re-announced after the mode change.
                    OnPropertyChanged("IsDateCondition");
                    OnPropertyChanged("Mode");
                    OnPropertyChanged("AttributeTypes");
                    OnPropertyChanged("SourceTypes");
                    OnPropertyChanged("ConditionTypes");
                    OnPropertyChanged("NeedIntervall");
                    OnPropertyChanged("NeedCurrentAttributeType");
                    OnPropertyChanged("NeedBaseAttributeType");
                    OnPropertyChanged("NeedConstant");
                    OnPropertyChanged("NeedIntervallUnit");
                }
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public List<ConditionSourceType> SourceTypes
        {
            get
            {
                var types = new List<ConditionSourceType>();

                // csCreatedAt is offered only for date modes, and first in the list. This matches
                // the Mode setter, which moves csCreatedAt away when a value mode is chosen.
                if (Mode == ServiceTypeConditionModes.Date
                    || Mode == ServiceTypeConditionModes.DateWithIntervall)
                {
                    types.Add(ConditionSourceType.csCreatedAt);
                }

                types.Add(ConditionSourceType.csAttribute);
                types.Add(ConditionSourceType.csUserInput);
                types.Add(ConditionSourceType.csConstant);

                return types;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public List<IntervallUnits> DateIntervallUnits
        {
            // Returns a new list on each read. iuFloatValue is left out because the Mode setter
            // reserves it for value conditions.
            get
            {
                return new List<IntervallUnits>()
                {
                    IntervallUnits.iuYears, 
                    IntervallUnits.iuMonths, 
                    IntervallUnits.iuWeeks, 
                    IntervallUnits.iuDays, 
                    IntervallUnits.iuHours 
                };
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public List<AttributeType> AttributeTypes
        {
            get
            {
                var r = new List<AttributeType>();
                // Without a DatabaseHelper the list is empty.
                if (Common.DatabaseHelper != null)
                {
                    // Asset attribute types are filtered by mode: date conditions take
                    // non-anonymous date-time types, and value conditions take double or integer
                    // types. The anonymous check applies only in the date case.
                    var l = Common.DatabaseHelper.GetEntityAttributeTypes(EntityTypes.etAsset);

                    // ReSharper disable once ConvertClosureToMethodGroup
                    r.AddRange(l.Where(a => (!a.IsAnonym && IsDateCondition && a.IsDateTime) || (!IsDateCondition && (a.IsDouble || a.IsInteger))));
                }

                return r;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public List<ConditionTypes> ConditionTypes
        {
            get
            {
                var types = new List<ConditionTypes>();

                // ctAttribute is always offered. ctNow is added only for date conditions.
                types.Add(ElneRel.SmartDispo.BusinessObjects.ConditionTypes.ctAttribute);
                if (IsDateCondition)
                {
                    types.Add(ElneRel.SmartDispo.BusinessObjects.ConditionTypes.ctNow);
                }

                return types;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsDateCondition
        {
            get
            {
                // Reading Mode can trigger its first computation and attribute lookups.
                return Mode == ServiceTypeConditionModes.Date || Mode == ServiceTypeConditionModes.DateWithIntervall;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool NeedIntervall
        {
            get
            {
                // True for both interval modes, date and value alike.
                return Mode == ServiceTypeConditionModes.DateWithIntervall || Mode == ServiceTypeConditionModes.ValueWithIntervall;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool NeedIntervallUnit
        {
            get
            {
                // Only date conditions with an interval need a unit choice. Value intervals use
                // iuFloatValue, which the Mode setter assigns.
                return NeedIntervall && IsDateCondition;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool NeedCurrentAttributeType
        {
            get
            {
                // Reads the field directly, so it does not depend on Mode.
                return _ConditionType == ElneRel.SmartDispo.BusinessObjects.ConditionTypes.ctAttribute;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool NeedConstant
        {
            get
            {
                // True only for csConstant. The Mode getter uses BaseConstDate to choose between a
                // date and a value constant.
                return _SourceType == ConditionSourceType.csConstant;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool NeedBaseAttributeType
        {
            get
            {
                // True only for csAttribute, which is also the only source for which the
                // SourceType and Mode setters keep the base attribute.
                return _SourceType == ConditionSourceType.csAttribute;
            }
        }
    }
}
