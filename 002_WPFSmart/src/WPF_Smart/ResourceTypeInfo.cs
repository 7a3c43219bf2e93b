using System;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    public class ResourceTypeInfo
    {
        public ResourceTypeInfo()
        {
            type = ResourceTypes.Person;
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
            uint i = 
                (readaccess ? (uint)AccessRightsFlags.Read : 0) +
                (writeaccess ? (uint)AccessRightsFlags.Write : 0) +
                (createaccess ? (uint)AccessRightsFlags.Create : 0) +
                (deleteaccess ? (uint)AccessRightsFlags.Delete : 0) +
                (manualassignment ? (uint)AccessRightsFlags.ManualAssignment : 0);
            return i;
        }
    }
}
