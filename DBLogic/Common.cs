using System;
using System.Collections.Generic;

namespace ElneRel.SmartDispo.DBLogic
{
    public static class Common
    {
        /// <summary>
        /// True when every word of search occurs in text, in any case; an empty search finds
        /// everything.
        /// </summary>
        public static bool SearchCompare(string search, string text)
        {
            if (string.IsNullOrWhiteSpace(search))
                return true;
            if (text == null)
                return false;
            foreach (string word in search.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                if (text.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) < 0)
                    return false;
            return true;
        }

        /// <summary>
        /// The same over the values of a row (joined by spaces), e.g. the displayed cells of a grid row.
        /// </summary>
        public static bool SearchCompare(string search, IEnumerable<string> values)
        {
            return SearchCompare(search, values == null ? null : string.Join(" ", values));
        }
    }
}
