/*
 * Defines a fixed set of sort options, each a static instance carrying a short code string that
 * ToString returns. Callers can compare options by reference. GetSortItemByString turns a code
 * string back into its instance.
 */
using System;
#pragma warning disable 1591

namespace WPF_Smart.Controls
{
    public sealed class SortComboItems
    {
        /// <summary>
        /// The code string matched by GetSortItemByString and returned by ToString.
        /// </summary>
        readonly string name;

        /// <summary>
        /// The constructor is private, so the nine static fields are the only instances that can
        /// exist.
        /// </summary>
        SortComboItems(string name)
        {
            this.name = name;
        }

        public override string ToString() { return name; }

        public static readonly SortComboItems SORTBYNAME = new SortComboItems("ABC");
        public static readonly SortComboItems SORTBYNAMEDESC = new SortComboItems("ZYX");
        public static readonly SortComboItems SORTBYTYPE = new SortComboItems("TABC");
        public static readonly SortComboItems SORTBYTYPEDESC = new SortComboItems("TZYX");
        public static readonly SortComboItems SORTBYCAT = new SortComboItems("CAT");
        public static readonly SortComboItems SORTBYLOCATION = new SortComboItems("LABC");
        public static readonly SortComboItems SORTBYLOCATIONDESC = new SortComboItems("LZYX");
        public static readonly SortComboItems SORTBYERP = new SortComboItems("ERPABC");
        public static readonly SortComboItems SORTBYERPDESC = new SortComboItems("ERPZYX");
        /// <summary>
        /// Upper-cases the input and compares it case-sensitively against each code in turn, so
        /// "labc" maps to SORTBYLOCATION. An unknown code returns null, and a null name throws on
        /// ToUpper.
        /// </summary>
        public static SortComboItems GetSortItemByString(String name)
        {
            string s = name.ToUpper();
            if (string.Compare(s, SORTBYNAME.name) == 0)
                return (SORTBYNAME);
            if (string.Compare(s, SORTBYNAMEDESC.name) == 0)
                return (SORTBYNAMEDESC);
            if (string.Compare(s, SORTBYTYPE.name) == 0)
                return (SORTBYTYPE);
            if (string.Compare(s, SORTBYTYPEDESC.name) == 0)
                return (SORTBYTYPEDESC);
            if (string.Compare(s, SORTBYCAT.name) == 0)
                return (SORTBYCAT);
            if (string.Compare(s, SORTBYLOCATION.name) == 0)
                return (SORTBYLOCATION);
            if (string.Compare(s, SORTBYLOCATIONDESC.name) == 0)
                return (SORTBYLOCATIONDESC);
            if (string.Compare(s, SORTBYERP.name) == 0)
                return (SORTBYERP);
            if (string.Compare(s, SORTBYERPDESC.name) == 0)
                return (SORTBYERPDESC);

            return (null);
        }
    }
}
