/*
 * Extends WorkSpan with a selection flag, a workday number and a numeric ID taken from a shared
 * static counter. Each property raises a change notification through NotifyPropertyChanged only
 * when its value actually changes. New instances take the next counter value, while the copy
 * constructor keeps the source's ID.
 */
using System;
using System.Linq;

namespace WPF_Smart.Controls
{
    public class SelectableWorkSpan : WorkSpan
    {
        /// <summary>
        /// Starts at 0 and is post-incremented on each use, so the first three spans created get
        /// IDs 0, 1 and 2.
        /// </summary>
        public static long NextSelectableWorkSpanID;
        private bool _Selected;
        private long _SelectableWorkSpanID = -1;
        private int _Workday = -1;

        public SelectableWorkSpan()
        {
            SelectableWorkSpanID = NextSelectableWorkSpanID++;
        }

        public SelectableWorkSpan(WorkTime from, WorkTime until, int WorkDay)
            : base(from, until)
        {
            this.Workday = WorkDay;
            SelectableWorkSpanID = NextSelectableWorkSpanID++; 
        }
        public SelectableWorkSpan(SelectableWorkSpan org)
            : base(org)


        {

            Selected = org.Selected;
            // Reuses the source's ID instead of drawing a new one; call NewID afterward if the
            // copy needs its own ID.
            SelectableWorkSpanID = org.SelectableWorkSpanID;
            this.Workday = org.Workday;


        }

        public override bool Equals(object obj)
        {
            if (obj is SelectableWorkSpan o)
            {
                // Casting both sides to WorkSpan picks whatever == WorkSpan defines, so Selected,
                // ID and Workday play no part in the comparison.
                return (WorkSpan)this == (WorkSpan)o;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();

        }


        public bool Selected
        {
            get { return _Selected; }
            set
            {
                if (_Selected != value)
                {
                    _Selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }

        public long SelectableWorkSpanID
        {
            get
            {
                
                return _SelectableWorkSpanID;
            }
            set
            {
                if (_SelectableWorkSpanID != value)
                {
                    _SelectableWorkSpanID = value;
                    NotifyPropertyChanged("SelectableWorkSpanID");
                }
            }
        }

        public int Workday
        {
            get { return _Workday; }
            set { if(value!=_Workday)
                {
                    _Workday = value;
                    NotifyPropertyChanged("Workday");
                } }
        }

        /// <summary>
        /// Replaces this span's ID with the next value from the shared counter.
        /// </summary>
        public void NewID()
        {
            SelectableWorkSpanID = NextSelectableWorkSpanID++;


        }
    }
}
