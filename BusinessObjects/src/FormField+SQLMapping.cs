/*
 * Names the formfield table, its columns and its key for the SQL mapping; SubFields and
 * EditPictureDocument have no column.
 */
using System.Collections.Generic;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public partial class FormField
    {
        public static string TableName = "formfield";
        public static List<string> Columns = new List<string>()
        {
            "FormFieldID", "ParentID", "ParentIsField", "IsContainer", "Name", "AttributeTypeID", "Position", "Config"
        };
        public static string PrimaryKey = "FormFieldID";
    }
}
