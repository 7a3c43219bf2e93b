/*
 * Holds one integrity check's row data: selection flag, name, error and warning counts, completion
 * and duration text, plus the action that runs it.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.IO.Compression;
using System.Runtime.InteropServices.ComTypes;

namespace WPF_Smart
{
    public class IC_Hits
    {
        public int ID { get; set; }
        public bool Check { get; set; }
        public string Name { get; set; }
        public int numerror { get; set; }
        public int numwarning { get; set; }
        public bool finished { get; set; }
        public string duration { get; set; }
        public Action RunCheck { get; set; }
    }
}
