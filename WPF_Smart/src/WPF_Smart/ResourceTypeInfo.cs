/*
 * Describes one resource type with a set of yes/no permissions and folds them into a single rights
 * value built from UserRightTypes. The constructor starts with the employee type, an empty name
 * and no rights granted.
 */
using System;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    public class ResourceTypeInfo
    {
        public ResourceTypeInfo()
        {
            type = ResourceTypes.rtEmployee;
            name = "";
            readaccess = false;
            writeaccess = false;
            createaccess = false;
            deleteaccess = false;
            manualassignment = false;
        }

        public ResourceTypes type { get; set; }
        public String name { get; set; }
        public bool readaccess { get; set; }
        public bool writeaccess { get; set; }
        public bool createaccess { get; set; }
        public bool deleteaccess { get; set; }
        public bool manualassignment { get; set; }

        public uint Access()
        {
            // Each granted right adds its UserRightTypes value, so nothing granted gives 0, and
            // read plus write gives urtRead + urtWrite.
            uint i = 
                (readaccess ? (uint)UserRightTypes.urtRead : 0) +
                (writeaccess ? (uint)UserRightTypes.urtWrite : 0) +
                (createaccess ? (uint)UserRightTypes.urtCreate : 0) +
                (deleteaccess ? (uint)UserRightTypes.urtDelete : 0) +
                (manualassignment ? (uint)UserRightTypes.urtManualAssignment : 0);
            return i;
        }
    }
}
