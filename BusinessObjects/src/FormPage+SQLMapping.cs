/*
 * Names the formpage table, its columns and its key for the SQL mapping; the Fields collection has
 * no column.
 */
using System.Collections.Generic;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public partial class FormPage
    {
        public static string TableName = "formpage";
        public static List<string> Columns = new List<string>()
        {
            "FormPageID", "FormID", "Name", "Position", "Config"
        };
        public static string PrimaryKey = "FormPageID";
    }
}
