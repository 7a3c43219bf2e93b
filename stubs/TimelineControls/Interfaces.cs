// Stand-in for the TimelineControls library (data interfaces of OBMENO.Controls.TimelineControls),
// written from the client's calls.
using System;
using System.Collections.Generic;

namespace OBMENO.Controls.TimelineControls
{
    public delegate void RowsChangedHandler();

    public delegate void ItemChangedHandler(IDataItem item);

    public delegate void RangeChangedHandler(IDataRange range);

    /// <summary>
    /// The rows of a timeline. RowsChanged makes the timeline ask for all rows again.
    /// </summary>
    public interface IDataSource
    {
        event RowsChangedHandler RowsChanged;

        List<IDataRow> GetRows(int? offset = null, int? count = null);
    }

    /// <summary>
    /// One timeline row: its bars (Items), its background ranges (Ranges, may be null), whether
    /// overlapping bars go on lines of their own (MultiLine, ordered by the bars' LineNumberOrder
    /// when HasLineNumberOrder), the span in which the row is valid (null: open), and whether it
    /// is pinned to the top.
    /// </summary>
    public interface IDataRow
    {
        IRowItems Items { get; }

        IRowRanges Ranges { get; }

        bool MultiLine { get; }

        bool HasLineNumberOrder { get; }

        DateTime? MinimumDate { get; }

        DateTime? MaximumDate { get; }

        bool IsPinned { get; set; }
    }

    public interface IRowItems
    {
        event ItemChangedHandler ItemChanged;

        /// <summary>
        /// The bars that overlap the window start..end.
        /// </summary>
        List<IDataItem> GetItems(DateTime start, DateTime end);
    }

    public interface IRowRanges
    {
        event RangeChangedHandler RangeChanged;

        /// <summary>
        /// The ranges that overlap the window start..end.
        /// </summary>
        List<IDataRange> GetRanges(DateTime start, DateTime end);
    }

    /// <summary>
    /// A bar. A null End means it runs on without end. Data is what the bar's template shows;
    /// the inner spans are drawn as blocks inside the bar.
    /// </summary>
    public interface IDataItem
    {
        DateTime Start { get; }

        DateTime? End { get; }

        object Data { get; }

        long LineNumberOrder { get; }

        List<IInnerSpan> GetInnerSpans();
    }

    /// <summary>
    /// A background range of a row (an absence, say).
    /// </summary>
    public interface IDataRange
    {
        DateTime Start { get; }

        DateTime End { get; }

        object Data { get; }
    }

    public interface IInnerSpan
    {
        DateTime Start { get; }

        DateTime End { get; }
    }
}
