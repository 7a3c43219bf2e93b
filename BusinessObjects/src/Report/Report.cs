/*
 * Models a report result as a date range plus a table of typed columns and rows of cells, carried
 * by data contract. Column fixes each column's logical type, either directly or by mapping a CLR
 * type, and Row flattens its cells into plain values. Table.ToDataTable joins the two by creating
 * one DataTable column per Column and then loading each row's values in column order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects.Report
{
    [DataContract]
    public class Report
    {
        [DataMember]
        public DateTime FromDate { get; set; }

        [DataMember]
        public DateTime UntilDate { get; set; }

        [DataMember]
        public Table Table { get; set; }
    }

    [DataContract]
    public class Table
    {
        /// <summary>
        /// The lists are created here for tables built in code. DataContractSerializer does not run
        /// constructors, so after deserialization the lists hold only what the data supplied.
        /// </summary>
        public Table()
        {
            Columns = new List<Column>();
            Rows = new List<Row>();
        }

        [DataMember]
        public List<Column> Columns { get; set; }

        [DataMember]
        public List<Row> Rows { get; set; }

        /// <summary>
        /// Integer columns become long, and the other three types map to their matching CLR types,
        /// the same mapping CLRType uses. Values are matched to columns by position, so each Row's
        /// Cells must follow the order of Columns. Duplicate keys make Columns.Add throw. The table
        /// has no primary key, so LoadDataRow appends a new row on every call.
        /// </summary>
        public DataTable ToDataTable()
        {
            var dt = new DataTable();
            foreach (var item in Columns)
            {
                switch (item.DataType)
                {
                    case ColumnType.DateTime:
                        dt.Columns.Add(item.Key, typeof(DateTime));
                        break;
                    case ColumnType.Double:
                        dt.Columns.Add(item.Key, typeof(double));
                        break;
                    case ColumnType.Integer:
                        dt.Columns.Add(item.Key, typeof(long));
                        break;
                    case ColumnType.String:
                        dt.Columns.Add(item.Key, typeof(string));
                        break;
                }
            }
            foreach (var item in Rows)
            {
                dt.LoadDataRow(item.GetCellValues(), LoadOption.OverwriteChanges);
            }
            return dt;
        }

        /// <summary>
        /// Runs a linear, case-sensitive search and returns the first column whose Key equals key,
        /// or -1 if none does. With keys "From" and "Hours", looking up "Hours" yields 1 and
        /// "hours" yields -1.
        /// </summary>
        public int GetColumnIndex(string key)
        {
            for (int i = 0; i < Columns.Count; i++)
                if(Columns[i].Key == key)
                    return i;

            return -1;
        }
    }

    [DataContract]
    public class Column
    {
        public Column() { }
        public Column(string key, string caption, ColumnType type, ColumnFormatType format = ColumnFormatType.NoFormat)
        {
            Key = key;
            Caption = caption;
            DataType = type;
            FormatType = format;
        }

        public Column(string key, string caption, Type type, ColumnFormatType format = ColumnFormatType.NoFormat)
        {
            Key = key;
            Caption = caption;
            // Unwrapping Nullable makes int? map like int, to Integer. Enums become String, and
            // any type not listed, such as decimal or bool, also falls back to String.
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum)
                DataType = ColumnType.String;
            else if (t == typeof(DateTime))
                DataType = ColumnType.DateTime;
            else if (t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(byte) || t == typeof(ulong) || t == typeof(uint) || t == typeof(ushort) || t == typeof(sbyte))
                DataType = ColumnType.Integer;
            else if (t == typeof(double) || t == typeof(float))
                DataType = ColumnType.Double;
            else
                DataType = ColumnType.String;

            FormatType = format;
        }


        [DataMember]
        public string Key { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public ColumnType DataType { get; set; }

        [DataMember]
        public ColumnFormatType FormatType { get; set; }

        // doesn't need to be data member
        // this is computed from the DataType property
        [XmlIgnore]
        [IgnoreDataMember]
        public Type CLRType
        {
            get
            {
                // Any DataType other than DateTime, Double or Integer maps to string.
                switch (DataType)
                {
                    case ColumnType.DateTime:
                        return typeof(DateTime);
                    case ColumnType.Double:
                        return typeof(double);
                    case ColumnType.Integer:
                        return typeof(long);
                    default:
                        return typeof(string);
                }
            }
        }
    }

    [DataContract]
    public class Row
    {
        [DataMember]
        public bool Bold { get; set; }

        /// <summary>
        /// The checks run in a fixed order and each match overwrites the previous one. If a cell
        /// carries several values, the string wins, then the date, then the double, then the
        /// integer. A cell marked IsNull, or one holding none of these values, yields null at its
        /// index.
        /// </summary>
        public object[] GetCellValues()
        {
            var objects = new object[Cells.Count];

            for (int i = 0; i < Cells.Count; i++)
            {
                objects[i] = null;
                if (!Cells[i].IsNull)
                {
                    if (Cells[i].IntegerValue.HasValue)
                        objects[i] = Cells[i].IntegerValue.Value;
                    if (Cells[i].DoubleValue.HasValue)
                        objects[i] = Cells[i].DoubleValue.Value;
                    if (Cells[i].DateTimeValue.HasValue)
                        objects[i] = Cells[i].DateTimeValue.Value;
                    if (Cells[i].StringValue != null)
                        objects[i] = Cells[i].StringValue;
                }
            }

            return objects;
        }

        /// <summary>
        /// Excluded from the data contract, so this flag stays on the side where it was set.
        /// </summary>
        [IgnoreDataMember]
        public bool Dirty { get; set; }

        [DataMember]
        public List<Cell> Cells { get; set; } = new List<Cell>();
    }
}
