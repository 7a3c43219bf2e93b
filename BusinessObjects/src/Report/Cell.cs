using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects.Report
{
    /// <summary>
    /// Contains the value of a record or table cell.
    /// The cell finds its data via its property "Type".
    /// </summary>
    [DataContract]
    public class Cell
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public Cell() 
        {
        }

        /// <summary>
        /// Constructs a new cell setting the specified string value.
        /// </summary>
        /// <param name="value">The string value.</param>
        public Cell(string value)
        {
            // Empty strings are stored as null, so an empty string and a null string both give a
            // null cell.
            StringValue = (!string.IsNullOrEmpty(value) ? value : null);
            // Only the string constructor sets IsNull; the numeric and date constructors leave it
            // false because they always carry a value.
            IsNull = (StringValue == null);
        }
        /// <summary>
        /// Constructs a new cell setting the specified integer value.
        /// </summary>
        /// <param name="value">The long integer value.</param>
        public Cell(long value)
        {
            IntegerValue = value;
        }
        /// <summary>
        /// Constructs a new cell setting the specified floating point value.
        /// </summary>
        /// <param name="value">The double precision floating point value.</param>
        public Cell(double value)
        {
            DoubleValue = value;
        }
        /// <summary>
        /// Constructs a new cell setting the specified date value.
        /// </summary>
        /// <param name="value">The date-time value.</param>
        public Cell(DateTime value)
        {
            DateTimeValue = value;
        }

        /// <summary>
        /// Constructs a new cell setting the specified value with a clear data type.
        /// </summary>
        /// <param name="value">A non-nullable data object.</param>
        /// <param name="type">The variable type.</param>
        public Cell(object value, Type type)
        {
            // A null value leaves every typed slot empty and IsNull false, so Data returns null
            // and ToString returns "" while IsNull stays false.
            if (value != null)
            {
                // A nullable type is unwrapped so that, for example, int? converts the value to
                // int and lands in IntegerValue.
                Type cellType = Nullable.GetUnderlyingType(type) ?? type;
                object cellValue = null;
                // Enums are parsed from their text and then fall to the default case below, so
                // they are stored by name, not by number.
                if (cellType.IsEnum)
                    cellValue = Enum.Parse(cellType, value.ToString());
                else
                    cellValue = Convert.ChangeType(value, cellType);

                // The cases are matched on the converted value, so the declared type decides the
                // slot and not the runtime type of the argument.
                switch (cellValue)
                {
                    case DateTime dateTime:
                        DateTimeValue = dateTime;
                        break;
                    case long longValue:
                        IntegerValue = longValue;
                        break;
                    case int intValue:
                        IntegerValue = intValue;
                        break;
                    case short shortValue:
                        IntegerValue = shortValue;
                        break;
                    case byte byteValue:
                        IntegerValue = byteValue;
                        break;
                    // Values above long.MaxValue wrap to negative numbers in this unchecked cast.
                    case ulong unsignedLongValue:
                        IntegerValue = (long)unsignedLongValue;
                        break;
                    case uint unsignedIntValue:
                        IntegerValue = unsignedIntValue;
                        break;
                    case ushort unsignedShortValue:
                        IntegerValue = unsignedShortValue;
                        break;
                    case sbyte signedByteValue:
                        IntegerValue = signedByteValue;
                        break;
                    case double doubleValue:
                        DoubleValue = doubleValue;
                        break;
                    case float floatValue:
                        DoubleValue = floatValue;
                        break;
                    case string strVal:
                        StringValue = strVal;
                        break;
                    // Decimal, bool, char, enums and any other type are stored as their ToString
                    // text, so a decimal is not formatted as a number later on.
                    default:
                        StringValue = cellValue.ToString();
                        break;
                }
            }
        }

        /// <summary>
        /// A null cell.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public static Cell NULL
        {
            // A new instance on every call, so changing the returned cell does not affect other
            // users of NULL.
            get { return new Cell() { IsNull = true }; }
        }
        /// <summary>
        /// The cell is null.
        /// </summary>
        [DataMember(Name = "Null", EmitDefaultValue = false, IsRequired = false)]
        public bool IsNull { get; set; }
        /// <summary>
        /// The cell meets a string value.
        /// </summary>
        [DataMember(Name = "StrV", EmitDefaultValue = false, IsRequired = false)]
        public string StringValue { get; set; }
        /// <summary>
        /// The cell meets an integer value.
        /// </summary>
        [DataMember(Name = "IntV", EmitDefaultValue = false, IsRequired = false)]
        public long? IntegerValue { get; set; }
        /// <summary>
        /// The cell meets a boolean value.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public bool? BoolValue
        {
            get
            {
                // Only exactly 1 counts as true; 0, 2 or -1 all give false, and a cell without an
                // integer gives null.
                if (IntegerValue.HasValue)
                    return IntegerValue.Value == 1;
                else
                    return null;
            }
        }
        /// <summary>
        /// The cell meets a floating point value.
        /// </summary>
        [DataMember(Name = "RealV", EmitDefaultValue = false, IsRequired = false)]
        public double? DoubleValue { get; set; }
        /// <summary>
        /// The cell meets a date/time value.
        /// </summary>
        [DataMember(Name = "DTV", EmitDefaultValue = false, IsRequired = false)]
        public DateTime? DateTimeValue { get; set; }

        /// <summary>
        /// The cell value as a string in invariant culture.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public string Value
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Datentyp der Zelle unabhängig vom Datentyp der Spalte.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public object Data
        {
            get
            {
                // The order is null flag, then string, integer, double, date, and the first value
                // found wins if more than one slot is set.
                if (IsNull)
                    return null;
                else if (StringValue != null)
                    return StringValue;
                else if (IntegerValue.HasValue)
                    return IntegerValue.Value;
                else if (DoubleValue.HasValue)
                    return DoubleValue;
                else if (DateTimeValue.HasValue)
                    return DateTimeValue;

                return null;
            }
        }
        /// <summary>
        /// The cell as a string in locale culture.
        /// </summary>
        public override string ToString()
        {
            // The same order as Data. Doubles always get two decimals in the current culture, so
            // 3.14159 shows as "3.14".
            if (IsNull)
                return "";
            else if (StringValue != null)
                return StringValue;
            // Dates are taken as UTC or unspecified and converted to local time before the current
            // culture's short date and time are used.
            if (IntegerValue != null)
                return IntegerValue.Value.ToString();
            else if (DoubleValue != null)
                return DoubleValue.Value.ToString("F2");
            else if (DateTimeValue != null)
                return DateTimeValue.Value.ToLocalTime().ToShortDateString() + " " + DateTimeValue.Value.ToLocalTime().ToShortTimeString();

            return "";
        }
        /// <summary>
        /// The cell as a string in locale culture.
        /// </summary>
        /// <param name="col">Eventuell vorformattierte Spalte.</param>
        public string ToString(Column col)
        {
            // Without a column this behaves like the parameterless ToString, including its local
            // time conversion of dates.
            if (col == null)
                return ToString();
            else if (IsNull)
                return "";
            else if (StringValue != null)
                return StringValue;
            if (IntegerValue != null)
            {
                // The custom format sends positive numbers to "Ja", zero to "0" and negatives to
                // "Nein". So 1 gives "Ja", 0 gives "0" and -1 gives "Nein"; that differs from
                // BoolValue.
                if (col.FormatType == ColumnFormatType.Boolean)
                    return string.Format("{0:Ja;0;Nein}", IntegerValue.Value);
                else
                    return IntegerValue.Value.ToString();
            }
            else if (DoubleValue != null)
            {
                // Column formats with no case here fall back to plain "{0}", which shows the full
                // precision in the current culture.
                string format = "{0}";
                switch (col.FormatType)
                {
                    case ColumnFormatType.Currency:
                        format = "{0:C}";
                        break;
                    case ColumnFormatType.DoubleF0:
                        format = "{0:F0}";
                        break;
                    case ColumnFormatType.DoubleF1:
                        format = "{0:F1}";
                        break;
                    case ColumnFormatType.DoubleF2:
                        format = "{0:F2}";
                        break;
                    case ColumnFormatType.DoubleF3:
                        format = "{0:F3}";
                        break;
                    case ColumnFormatType.DoubleF4:
                        format = "{0:F4}";
                        break;
                    case ColumnFormatType.DoubleF5:
                        format = "{0:F5}";
                        break;
                    case ColumnFormatType.DoubleF6:
                        format = "{0:F6}";
                        break;
                }
                return string.Format(format, DoubleValue.Value);
            }
            else if (DateTimeValue != null)
            {
                // Unlike the parameterless ToString, dates are shown as stored, without conversion
                // to local time, in a fixed day.month.year pattern.
                string format = "{0:dd.MM.yyyy HH:mm}";
                if (col.FormatType == ColumnFormatType.DateTimeDate)
                    format = "{0:dd.MM.yyyy}";

                return string.Format(format, DateTimeValue.Value);
            }

            return "";
        }
    }
}
