/*
 * Stores an index and a string key for each DataGrid column in weak tables, so a column can carry
 * these values without holding it in memory. The getters create an entry on first use, so a column
 * never set reports index -1 and a null key.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Markup;

namespace WPF_Smart.Evaluation
{
    public static class DataGridColumnExtension
    {
        /// <summary>
        /// Box for the index; the -1 default is what GetIndex returns for a column whose index was
        /// never set.
        /// </summary>
        private class IntObject
        {
            public int Value { get; set; } = -1;
        }

        private class KeyObject
        {
            public string Key { get; set; }
        }

        /// <summary>
        /// Entries live only as long as their column.
        /// </summary>
        private static readonly ConditionalWeakTable<DataGridColumn, IntObject> Indexes = new ConditionalWeakTable<DataGridColumn, IntObject>();
        private static readonly ConditionalWeakTable<DataGridColumn, KeyObject> Keys = new ConditionalWeakTable<DataGridColumn, KeyObject>();

        public static int GetIndex(this DataGridColumn col) => Indexes.GetOrCreateValue(col).Value;
        public static void SetIndex(this DataGridColumn col, int val) => Indexes.GetOrCreateValue(col).Value = val;


        public static string GetKey(this DataGridColumn col) => Keys.GetOrCreateValue(col).Key;
        public static void SetKey(this DataGridColumn col, string val) => Keys.GetOrCreateValue(col).Key = val;
    }
}
