/*
 * Names one sort column and a direction, with helpers that build a single-column ascending or
 * descending sort.
 */
using System;
using System.Collections.Generic;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public struct OrderByItem
    {
        public string Column { get; set; }
        public bool Descending { get; set; }

        /// <summary>
        /// Strips every space, so "Created At" becomes "CreatedAt". Column must be set, because a
        /// null Column throws.
        /// </summary>
        public string CheckedColumn()
        {
            return Column.Replace(" ", "");
        }

        public static List<OrderByItem> GetDefault(string col)
        {
            return new List<OrderByItem>() { new OrderByItem() { Column = col, Descending = false } };
        }

        public static List<OrderByItem> GetDefaultDescending(string col)
        {
            return new List<OrderByItem>() { new OrderByItem() { Column = col, Descending = true } };
        }
    }
}
