/*
 * Tracks which work spans are selected across the per-day controls and applies selection, moving,
 * copying, deleting and clipboard operations to that selection. Each per-day control is registered
 * by day number through SetControl, and the selection list stores only span IDs with their day, so
 * every operation finds the control for the day and resolves the live span from it. Selection
 * changes go both into the list and out to the controls, which is why the list has to be updated
 * in step with them. Move operations first check every span and change nothing unless all pass.
 * Copy and move operations put fresh copies with new IDs into the target day, and the clipboard
 * keeps detached copies that can be pasted repeatedly.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
    public class WorkTimeSelection
    {
        /// <summary>
        /// Detached copies with Workday -1 that belong to no day; they stay until the next copy or
        /// move to the clipboard replaces them.
        /// </summary>
        List<SelectableWorkSpan> Clipboard = new List<SelectableWorkSpan>();
        /// <summary>
        /// Day number to control; filled only by SetControl, and a later call for the same day
        /// replaces the earlier control.
        /// </summary>
        Dictionary<int, WorkTimeSingleDayControl> workTimeControls = new Dictionary<int, WorkTimeSingleDayControl>();
        /// <summary>
        /// The selection as ID and day pairs, in the order the spans were selected.
        /// </summary>
        List<SSpan> sSpans = new List<SSpan>();
        /// <summary>
        /// The day is kept beside the ID so that GetCtrlOfDay can find the control that owns the
        /// span.
        /// </summary>
        class SSpan
        {
            public long ID;
            public int day;

            public SSpan(long id, int workday)
            {
                ID = id;
                day = workday;
            }
        }

        /// <summary>
        /// Without ctrl, the clicked span becomes the only selection; with ctrl, its selection is
        /// toggled and the others are kept. Clicking a span that is already selected without ctrl
        /// keeps it selected and drops the rest.
        /// </summary>
        public void ChangeSelection(SelectableWorkSpan span, bool ctrl = false)
        {
            if (span == null)
                return;

            if (IsIDSelected(span.SelectableWorkSpanID))
            {
                if (ctrl == false)
                {
                    // The controls are deselected before the list is trimmed, because
                    // DeselectAllOther finds each control through the entries that
                    // RemoveAllOtherID deletes.
                    DeselectAllOther(span.SelectableWorkSpanID);
                    RemoveAllOtherID(span.SelectableWorkSpanID);
                }
                else
                {
                    DeselectID(span.SelectableWorkSpanID);
                    RemoveID(span.SelectableWorkSpanID);
                }
            }
            else
            {
                if (ctrl == false)
                {
                    DeselectAllOther(span.SelectableWorkSpanID);
                    RemoveAllOtherID(span.SelectableWorkSpanID);
                    // The entry is added before SelectID runs, because SelectID finds the control
                    // only through entries in sSpans.
                    sSpans.Add(new SSpan(span.SelectableWorkSpanID, span.Workday));
                    SelectID(span.SelectableWorkSpanID);
                }
                else
                {
                    sSpans.Add(new SSpan(span.SelectableWorkSpanID, span.Workday));
                    SelectID(span.SelectableWorkSpanID);
                }
            }
        }

        /// <summary>
        /// Only controls registered for a day are touched; sSpans itself is not changed here.
        /// </summary>
        public void DeselectAllOther(long ID)
        {
            foreach (var sspan in sSpans)
            {
                if (sspan.ID != ID)
                {
                    WorkTimeSingleDayControl ctrl = GetCtrlOfDay(sspan.day);
                    if (ctrl != null)
                    { ctrl.DeselectSpanID(sspan.ID); }
                }
            }
        }

        /// <summary>
        /// Does nothing for an ID that has no entry in sSpans, so the entry must be added first.
        /// </summary>
        public void SelectID(long ID)
        {
            foreach (var sspan in sSpans)
            {
                if (sspan.ID == ID)
                {
                    WorkTimeSingleDayControl ctrl = GetCtrlOfDay(sspan.day);
                    if (ctrl != null)
                    { ctrl.SelectSpanID(sspan.ID); }
                }
            }
        }

        public void DeselectID(long ID)
        {
            foreach (var sspan in sSpans)
            {
                if (sspan.ID == ID)
                {
                    WorkTimeSingleDayControl ctrl = GetCtrlOfDay(sspan.day);
                    if (ctrl != null)
                    { ctrl.DeselectSpanID(sspan.ID); }
                }
            }
        }

        /// <summary>
        /// Returns null for a day that no control was registered for, and callers skip or reject
        /// such spans.
        /// </summary>
        public WorkTimeSingleDayControl GetCtrlOfDay(int day)
        {
            if (workTimeControls.ContainsKey(day) == false)
                return null;

            return workTimeControls[day];
        }

        public bool IsIDSelected(long ID)
        {
            foreach (var sspan in sSpans)
            {
                if (sspan.ID == ID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes only the first entry with the ID. The immediate return is required, because
        /// removing from a list and then continuing its foreach would throw
        /// InvalidOperationException.
        /// </summary>
        public void RemoveID(long ID)
        {
            foreach (var sspan in sSpans)
            {
                if (sspan.ID == ID)
                {
                    sSpans.Remove(sspan);
                    return;
                }
            }
        }

        /// <summary>
        /// IDs are collected first and removed afterwards, since removing inside the first loop
        /// would break its enumeration. An ID listed twice is removed twice, one entry per call.
        /// </summary>
        public void RemoveAllOtherID(long ID)
        {
            List<long> toremove = new List<long>();
            foreach (var sspan in sSpans)
            {
                if (sspan.ID != ID)
                {
                    toremove.Add(sspan.ID);
                }
            }

            foreach (long remove_id in toremove)
            {
                RemoveID(remove_id);
            }
        }

        internal void SetControl(WorkTimeSingleDayControl workTimeControl, int workDay)
        {
            workTimeControls[workDay] = workTimeControl;
        }

        /// <summary>
        /// Returns null when the day has no control, or when the control cannot resolve the ID.
        /// </summary>
        SelectableWorkSpan GetSpan(SSpan span)
        {
            if (span == null)
                return null;

            WorkTimeSingleDayControl ctrl = GetCtrlOfDay(span.day);
            if (ctrl == null)
                return null;

            return ctrl.GetSpanFromID(span.ID);

        }
        public bool MoveAll(double v)
        {
            // Rounds the offset down to a multiple of 1/300 of a StartHour.Time unit; Math.Floor
            // rounds toward negative infinity, so 0.0105 gives floor(3.15)/300 = 0.01 and -0.0105
            // gives floor(-3.15)/300 = -4/300.
            v = Math.Floor(v * 60 * 5) / 300;

            bool ret = true;
            //check if all can move
            foreach (var sspan in sSpans)
            {
                SelectableWorkSpan span = GetSpan(sspan);
                if (span != null)
                {
                    // Bounds are checked for all spans before any span moves, so a rejected move
                    // leaves everything unchanged.
                    if (span.StartHour.Time + v < 0)
                    {
                        ret = false;
                        break;
                    }

                    if (span.EndHour.Time + v >= WorkTimeSingleDayControl.MaxHoursPerDay)
                    {
                        ret = false;
                        break;
                    }

                }
            }

            //move all
            if (ret)
            {
                List<SelectableWorkSpan> before = new List<SelectableWorkSpan>();
                foreach (var sspan in sSpans)
                {
                    SelectableWorkSpan span = GetSpan(sspan);
                    if (span != null)
                    {
                        // Snapshots of the old positions, in the same order as sSpans with
                        // unresolved spans left out, which the rollback below relies on.
                        before.Add(new SelectableWorkSpan(span));
                        span.StartHour += v;
                        span.EndHour += v;
                    }
                }

                // Passing the span itself lets Collision leave the span out of the check
                // against its own position. The other selected spans are already at their new
                // positions. A collision puts every span back.
                foreach (var sspan in sSpans)
                {
                    SelectableWorkSpan span = GetSpan(sspan);
                    // GetCtrlOfDay cannot be null here, because GetSpan returned a span only after
                    // finding the control.
                    if (span != null && GetCtrlOfDay(sspan.day).Collision(span.StartHour, span.EndHour, span))
                    {
                        ret = false;
                        break;
                    }
                }

                if (ret == false)
                {
                    // i advances only for resolved spans, the same ones that were added to before,
                    // so before[i] matches the span being restored.
                    int i = 0;
                    foreach (var sspan in sSpans)
                    {
                        SelectableWorkSpan span = GetSpan(sspan);
                        if (span != null)
                        {
                            span.StartHour = before[i].StartHour;
                            span.EndHour = before[i].EndHour;
                            i++;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Moves only the start of each selected span by v and keeps the end fixed.
        /// </summary>
        public bool MoveLeft(double v)
        {
            v = Math.Floor(v * 60 * 5) / 300;

            bool ret = true;
            //check if all can move
            foreach (var sspan in sSpans)
            {
                SelectableWorkSpan span = GetSpan(sspan);
                if (span != null)
                {
                    if (span.StartHour.Time + v < 0)
                    {
                        ret = false;
                        break;
                    }

                    // Keeps at least 5/60 between start and end; with start 8, end 8.5 and v 0.45,
                    // the new start 8.45 is past 8.5 - 0.0833 = 8.4167, so the move is rejected.
                    if (span.StartHour.Time + v > span.EndHour.Time - 5.0 / 60)
                    {
                        ret = false;
                        break;
                    }

                    // Each span is checked at its new start while the other selected spans are
                    // still at their old positions.
                    if (GetCtrlOfDay(sspan.day).Collision(span.StartHour + v, span.EndHour, span))
                    {
                        ret = false;
                        break;
                    }
                }
            }

            //move all
            if (ret)
            {
                foreach (var sspan in sSpans)
                {
                    SelectableWorkSpan span = GetSpan(sspan);
                    if (span != null)
                    {
                        span.StartHour += v;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Moves only the end of each selected span by v; a negative v shrinks the span, down to
        /// the 5/60 minimum.
        /// </summary>
        public bool MoveRight(double v)
        {
            v = Math.Floor(v * 60 * 5) / 300;

            bool ret = true;
            //check if all can move
            foreach (var sspan in sSpans)
            {
                SelectableWorkSpan span = GetSpan(sspan);
                if (span != null)
                {
                    if (span.EndHour.Time + v >= WorkTimeSingleDayControl.MaxHoursPerDay)
                    {
                        ret = false;
                        break;
                    }

                    if (span.EndHour.Time + v < span.StartHour.Time + 5.0 / 60)
                    {
                        ret = false;
                        break;
                    }

                    if (GetCtrlOfDay(sspan.day).Collision(span.StartHour, span.EndHour + v, span))
                    {
                        ret = false;
                        break;
                    }
                }
            }

            //move all
            if (ret)
            {
                foreach (var sspan in sSpans)
                {
                    SelectableWorkSpan span = GetSpan(sspan);
                    if (span != null)
                    {
                        span.EndHour += v;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes the selection highlight in the controls and empties the selection; the spans
        /// themselves remain.
        /// </summary>
        public void ClearAll()
        {
            foreach (var sspan in sSpans)
            {
                WorkTimeSingleDayControl ctrl = GetCtrlOfDay(sspan.day);
                if (ctrl != null)
                {
                    ctrl.DeselectSpanID(sspan.ID);
                }
            }

            sSpans.Clear();
        }

        /// <summary>
        /// Deletes the selected spans from their day controls and then empties the selection.
        /// </summary>
        public void RemoveAll()
        {
            foreach (var sspan in sSpans)
            {
                WorkTimeSingleDayControl ctrl = GetCtrlOfDay(sspan.day);
                if (ctrl != null)
                {
                    ctrl.DeleteSpanID(sspan.ID);
                }
            }

            sSpans.Clear();
        }

        /// <summary>
        /// Valid days are 0 through 7. The check fails if any selected span is already on the
        /// target day, if the selection covers more than one day, if a span cannot be resolved, or
        /// if a span would collide with spans already there. An empty selection passes, because the
        /// loop never runs.
        /// </summary>
        public bool CanCopyTo(int workDay)
        {
            if (workDay < 0)
                return false;
            if (workDay > 7)
                return false;

            WorkTimeSingleDayControl ctrl = GetCtrlOfDay(workDay);
            if (ctrl == null)
                return false;

            int sday = -1;
            foreach (var sspan in sSpans)
            {
                if (sspan.day == workDay)
                    return false;

                if (sday < 0)
                {
                    sday = sspan.day;
                }
                else
                {
                    if (sspan.day != sday)
                        return false;
                }

                SelectableWorkSpan span = GetSpan(sspan);
                if (span == null)
                    return false;

                // null excludes no span, so each span is checked against every existing span of
                // the target day; selected spans are not checked against each other.
                if (ctrl.Collision(span.StartHour, span.EndHour, null))
                    return false;
            }

            return true;
        }

        public void CopyTo(int workDay)
        {
            if (CanCopyTo(workDay) == false)
                return;

            WorkTimeSingleDayControl ctrl = GetCtrlOfDay(workDay);
            if (ctrl == null)
                return;

            foreach (var sspan in sSpans)
            {
                SelectableWorkSpan span = GetSpan(sspan);
                if (span != null)
                {
                    // The copy gets a new ID, so it never shares an ID with its source span.
                    SelectableWorkSpan copy = new SelectableWorkSpan(span);
                    copy.NewID();
                    copy.Workday = workDay;
                    copy.Selected = false;

                    ctrl.AddSpan(copy);
                }
            }

            // The originals stay where they are and only lose their selection.
            ClearAll();
        }

        public void MoveTo(int workDay)
        {
            if (CanCopyTo(workDay) == false)
                return;

            WorkTimeSingleDayControl ctrl = GetCtrlOfDay(workDay);
            if (ctrl == null)
                return;

            foreach (var sspan in sSpans)
            {
                SelectableWorkSpan span = GetSpan(sspan);
                if (span != null)
                {
                    SelectableWorkSpan copy = new SelectableWorkSpan(span);
                    copy.NewID();
                    copy.Workday = workDay;
                    copy.Selected = false;

                    ctrl.AddSpan(copy);
                }
            }

            // The originals are deleted only after all copies have been added to the target day.
            RemoveAll();
            ClearAll();
        }

        /// <summary>
        /// A day outside 0 to 7 returns before the selection is cleared; a valid but unregistered
        /// day clears the selection and then selects nothing.
        /// </summary>
        public void SelectDay(int workDay)
        {
            if (workDay < 0)
                return;
            if (workDay > 7)
                return;

            ClearAll();

            WorkTimeSingleDayControl ctrl = GetCtrlOfDay(workDay);
            if (ctrl == null)
                return;

            if (ctrl.CurrentSpans == null)
                return;

            foreach (var span in ctrl.CurrentSpans)
            {
                // With ctrl true, each span is added to the selection that ClearAll emptied, so
                // all spans of the day end up selected.
                ChangeSelection(span, true);
            }
        }

        public bool ClipboardEmpty()
        {
            return Clipboard.Count == 0;
        }

        /// <summary>
        /// The clipboard is cleared only after the one-day check passes, so a failed copy keeps the
        /// earlier contents. Spans that cannot be resolved are skipped, so the clipboard can hold
        /// fewer spans than are selected.
        /// </summary>
        public bool CopyToClipboard()
        {
            if (AllSelectedOneDay() == false)
                return false;

            Clipboard.Clear();
            foreach (var sspan in sSpans)
            {
                SelectableWorkSpan span = GetSpan(sspan);
                if (span != null)
                {
                    SelectableWorkSpan copy = new SelectableWorkSpan(span);
                    copy.NewID();
                    copy.Workday = -1;
                    copy.Selected = false;
                    Clipboard.Add(copy);
                }
            }

            return true;
        }

        /// <summary>
        /// Works like CopyToClipboard but also deletes the selected originals from their days.
        /// </summary>
        public bool MoveToClipboard()
        {
            if (AllSelectedOneDay() == false)
                return false;

            Clipboard.Clear();
            foreach (var sspan in sSpans)
            {
                SelectableWorkSpan span = GetSpan(sspan);
                if (span != null)
                {
                    SelectableWorkSpan copy = new SelectableWorkSpan(span);
                    copy.NewID();
                    copy.Workday = -1;
                    copy.Selected = false;
                    Clipboard.Add(copy);
                }
            }

            RemoveAll();

            ClearAll();

            return true;
        }

        /// <summary>
        /// Each clipboard span is checked against the existing spans of the target day with nothing
        /// excluded. The clipboard spans are not checked against each other, since they come from
        /// one day.
        /// </summary>
        public bool CanInsertTo(int workDay)
        {
            if (ClipboardEmpty())
                return false;
            if (workDay < 0)
                return false;
            if (workDay > 7)
                return false;

            WorkTimeSingleDayControl ctrl = GetCtrlOfDay(workDay);
            if (ctrl == null)
                return false;

            foreach (var span in Clipboard)
            {
                if (ctrl.Collision(span.StartHour, span.EndHour, null))
                    return false;
            }

            return true;
        }

        public void InsertClipboard(int workDay)
        {
            if (ClipboardEmpty())
                return;

            if (CanInsertTo(workDay) == false)
                return;

            WorkTimeSingleDayControl ctrl = GetCtrlOfDay(workDay);
            if (ctrl == null)
                return;

            foreach (var span in Clipboard)
            {
                if (span != null)
                {
                    // A fresh copy with a new ID is made on each paste, so the same clipboard can
                    // be pasted into several days without repeating IDs.
                    SelectableWorkSpan copy = new SelectableWorkSpan(span);
                    copy.NewID();
                    copy.Workday = workDay;
                    copy.Selected = false;

                    ctrl.AddSpan(copy);
                }
            }

            // Drops whatever selection existed before the paste; the inserted copies are not
            // selected.
            ClearAll();
        }

        /// <summary>
        /// False for an empty selection and true for a single span; otherwise every entry is
        /// compared with the day of the first.
        /// </summary>
        public bool AllSelectedOneDay()
        {
            if (NumSelected == 0)
                return false;

            if (NumSelected == 1)
                return true;

            int day = sSpans[0].day;
            for (int i = 1; i < sSpans.Count; i++)
            {
                if (sSpans[i].day != day)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Counts entries in sSpans, including those whose control or span can no longer be
        /// resolved.
        /// </summary>
        public int NumSelected { get { return sSpans.Count; } }

    }
}
