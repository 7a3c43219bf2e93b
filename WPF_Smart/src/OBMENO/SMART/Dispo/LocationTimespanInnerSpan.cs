/*
 * A plain start/end pair marking one stretch of working hours inside a timeline bar.
 */
using OBMENO.Controls.TimelineControls;
using System;

namespace OBMENO.SMART.Dispo
{

    public class LocationTimespanInnerSpan : IInnerSpan
    {
        public DateTime Start
        {
            get;
            set;
        }

        public DateTime End
        {
            get;
            set;
        }
    }
}
