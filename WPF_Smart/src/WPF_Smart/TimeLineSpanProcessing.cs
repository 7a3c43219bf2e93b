using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// The steps of a span's ProcessingState the delivery notes are decided by, named after the
    /// step a span has reached: the state holds the flags of TimeLineSpanProcessStates, and a
    /// state below a step has none of that step's flag or a later one.
    /// </summary>
    public static class TimeLineSpanProcessing
    {
        /// <summary>
        /// The picking list of the way there is made.
        /// </summary>
        public const int repairoff = (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_PickingPlanned;

        /// <summary>
        /// The delivery there is made (or not needed): the way there is done.
        /// </summary>
        public const int inprogress = (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_DeliveryPlanned;

        /// <summary>
        /// The transport back is made (or not needed): no further delivery note is needed.
        /// </summary>
        public const int nodnoteneeded = (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_EndTransportPlanned;

        /// <summary>
        /// The asset stays where it is after the span: nothing is to be brought back.
        /// </summary>
        public const int stayingalready = (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_EndTransportPlanned;
    }
}
