/*
 * Builds a tree of filter nodes that renders to a parameterized SQL condition string. Each node
 * has an Operator. Column and Value nodes are leaves. Comparison and null-check nodes put a Column
 * leaf on the Left and, for comparisons, a Value leaf on the Right. AND and OR nodes join two
 * subtrees. The static Create methods assemble these shapes, and ToString walks the tree
 * depth-first, left before right, naming each Value leaf @value1, @value2 and so on, while the
 * actual values stay in typed SelectFilterValue objects.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class SelectFilter
    {
        /// <summary>
        /// The operator decides which of Left, Right, ColumnName and Value are used; the unused
        /// ones stay null and are left out of the serialized form.
        /// </summary>
        [DataMember]
        public SelectFilterOperator Operator { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SelectFilter Left { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SelectFilter Right { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ColumnName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SelectFilterValue Value { get; set; }


        /// <summary>
        /// Each CreateValue overload wraps a typed value in a new SelectFilterValue and marks the
        /// node as a Value leaf.
        /// </summary>
        public static SelectFilter CreateValue(String value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Operator = SelectFilterOperator.Value;
            retVal.Value = new SelectFilterValue(value);
            return retVal;
        }
        public static SelectFilter CreateValue(Int32 value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Operator = SelectFilterOperator.Value;
            retVal.Value = new SelectFilterValue(value);
            return retVal;
        }
        public static SelectFilter CreateValue(Double value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Operator = SelectFilterOperator.Value;
            retVal.Value = new SelectFilterValue(value);
            return retVal;
        }
        public static SelectFilter CreateValue(DateTime value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Operator = SelectFilterOperator.Value;
            retVal.Value = new SelectFilterValue(value);
            return retVal;
        }
        public static SelectFilter CreateValue(Boolean value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Operator = SelectFilterOperator.Value;
            retVal.Value = new SelectFilterValue(value);
            return retVal;
        }
        /// <summary>
        /// Stores the given SelectFilterValue reference as is, so later changes to that object show
        /// up in the filter.
        /// </summary>
        public static SelectFilter CreateValue(SelectFilterValue value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Operator = SelectFilterOperator.Value;
            retVal.Value = value;
            return retVal;
        }
        public static SelectFilter CreateColumn(String column)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Operator = SelectFilterOperator.Column;
            retVal.ColumnName = column;
            return retVal;
        }
        public static SelectFilter CreateIsEqual(String column, SelectFilterValue value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Left = CreateColumn(column);
            retVal.Operator = SelectFilterOperator.Equal;
            retVal.Right = CreateValue(value);
            return retVal;
        }
        public static SelectFilter CreateIsUnequal(String column, SelectFilterValue value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Left = CreateColumn(column);
            retVal.Operator = SelectFilterOperator.Unequal;
            retVal.Right = CreateValue(value);
            return retVal;
        }
        public static SelectFilter CreateIsGreater(String column, SelectFilterValue value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Left = CreateColumn(column);
            retVal.Operator = SelectFilterOperator.Greater;
            retVal.Right = CreateValue(value);
            return retVal;
        }
        /// <summary>
        /// A Leaser node renders as &lt;, and the LeaserOrEqual variant renders as &lt;=.
        /// </summary>
        public static SelectFilter CreateIsLeaser(String column, SelectFilterValue value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Left = CreateColumn(column);
            retVal.Operator = SelectFilterOperator.Leaser;
            retVal.Right = CreateValue(value);
            return retVal;
        }
        public static SelectFilter CreateIsGreaterOrEqual(String column, SelectFilterValue value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Left = CreateColumn(column);
            retVal.Operator = SelectFilterOperator.GreaterOrEqual;
            retVal.Right = CreateValue(value);
            return retVal;
        }
        public static SelectFilter CreateIsLeaserOrEqual(String column, SelectFilterValue value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Left = CreateColumn(column);
            retVal.Operator = SelectFilterOperator.LeaserOrEqual;
            retVal.Right = CreateValue(value);
            return retVal;
        }
        public static SelectFilter CreateLike(String column, String value)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Left = CreateColumn(column);
            retVal.Operator = SelectFilterOperator.Like;
            retVal.Right = CreateValue(value);
            return retVal;
        }
        /// <summary>
        /// Null checks have no Right node, so they use up no placeholder number.
        /// </summary>
        public static SelectFilter CreateIsNull(String column)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Left = CreateColumn(column);
            retVal.Operator = SelectFilterOperator.IsNull;
            return retVal;
        }
        public static SelectFilter CreateIsNotNull(String column)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Left = CreateColumn(column);
            retVal.Operator = SelectFilterOperator.IsNotNull;
            return retVal;
        }
        /// <summary>
        /// Neither side is checked here, but both must be non-null before ToString runs, since
        /// rendering reads Left and Right. The pair is wrapped in parentheses when rendered.
        /// </summary>
        public static SelectFilter CreateAND(SelectFilter left, SelectFilter right)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Operator = SelectFilterOperator.AND;
            retVal.Left = left;
            retVal.Right = right;
            return retVal;
        }
        public static SelectFilter CreateOR(SelectFilter left, SelectFilter right)
        {
            SelectFilter retVal = new SelectFilter();
            retVal.Operator = SelectFilterOperator.OR;
            retVal.Left = left;
            retVal.Right = right;
            return retVal;
        }


        private String ToString(ref Int32 nvalNumber)
        {
            switch (Operator)
            {
                case SelectFilterOperator.AND:
                    return "(" + Left.ToString(ref nvalNumber) + " AND " + Right.ToString(ref nvalNumber) + ")";

                case SelectFilterOperator.OR:
                    return "(" + Left.ToString(ref nvalNumber) + " OR " + Right.ToString(ref nvalNumber) + ")";

                case SelectFilterOperator.Column:
                    // The column name is written into the text unchanged, with no quoting.
                    return ColumnName;

                case SelectFilterOperator.Value:
                    // Increments before building the name, so numbering starts at 1.
                    nvalNumber++;
                    string nvalName = "value" + nvalNumber.ToString();
                    return "@" + nvalName;

                case SelectFilterOperator.IsNull:
                    return Left.ToString(ref nvalNumber) + " IS NULL";

                case SelectFilterOperator.IsNotNull:
                    // Rendered as NOT column IS NULL, not as IS NOT NULL.
                    return "NOT " + Left.ToString(ref nvalNumber) + " IS NULL";

                case SelectFilterOperator.Equal:
                    return Left.ToString(ref nvalNumber) + " = " + Right.ToString(ref nvalNumber) + "";

                case SelectFilterOperator.Unequal:
                    return Left.ToString(ref nvalNumber) + " <> " + Right.ToString(ref nvalNumber) + "";

                case SelectFilterOperator.Like:
                    return Left.ToString(ref nvalNumber) + " like " + Right.ToString(ref nvalNumber) + "";

                case SelectFilterOperator.Greater:
                    return Left.ToString(ref nvalNumber) + " > " + Right.ToString(ref nvalNumber) + "";

                case SelectFilterOperator.GreaterOrEqual:
                    return Left.ToString(ref nvalNumber) + " >= " + Right.ToString(ref nvalNumber) + "";

                case SelectFilterOperator.Leaser:
                    return Left.ToString(ref nvalNumber) + " < " + Right.ToString(ref nvalNumber) + "";

                case SelectFilterOperator.LeaserOrEqual:
                    return Left.ToString(ref nvalNumber) + " <= " + Right.ToString(ref nvalNumber) + "";

            }
            // Any operator not handled above renders as an empty string.
            return "";
        }
        /// <summary>
        /// Resets the counter to 0 on each call, so rendering the same tree twice gives the same
        /// placeholder names.
        /// </summary>
        public override string ToString()
        {
            int nvalCounter = 0;
            return ToString(ref nvalCounter);
        }
    }

    /// <summary>
    /// Tagged value holder: Type tells which single nullable field carries the value, and the
    /// others stay null and are omitted when serialized.
    /// </summary>
    [DataContract]
    public class SelectFilterValue
    {
        [DataMember]
        public SelectFilterValueType Type { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string SValue { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Int32? IValue { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Double? DValue { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime? DTValue { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Boolean? BValue { get; set; }

        /// <summary>
        /// Each constructor sets the type tag together with its matching field, so at construction
        /// Type and the filled field agree.
        /// </summary>
        public SelectFilterValue(string value)
        {
            this.Type = SelectFilterValueType.String;
            this.SValue = value;
        }
        public SelectFilterValue(Int32 value)
        {
            this.Type = SelectFilterValueType.Integer;
            this.IValue = value;
        }
        public SelectFilterValue(Double value)
        {
            this.Type = SelectFilterValueType.Double;
            this.DValue = value;
        }
        public SelectFilterValue(DateTime value)
        {
            this.Type = SelectFilterValueType.DateTime;
            this.DTValue = value;
        }
        public SelectFilterValue(Boolean value)
        {
            this.Type = SelectFilterValueType.Bool;
            this.BValue = value;
        }

    }
}
