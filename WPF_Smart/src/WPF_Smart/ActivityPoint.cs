using System;
using System.Collections.Generic;

namespace WPF_Smart
{
    /// <summary>
    /// One run of the activity diagram: from date on for duration the asset was active (activity
    /// true) or idle.
    /// </summary>
    public class ActivityPoint
    {
        public bool activity;
        public DateTime date;
        public TimeSpan duration;
    }

    /// <summary>
    /// The runs of an activity diagram in the order they were added.
    /// </summary>
    public class ActivityPointList : List<ActivityPoint>
    {
    }
}
