using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    public delegate void SelectionMadeEventHandler(object sender, SelectionMadeEventArgs e);

    /// <summary>
    /// The asset a timeline row was chosen for and, when the click hit one, the span under it
    /// (otherwise null).
    /// </summary>
    public class SelectionMadeEventArgs : RoutedEventArgs
    {
        public SelectionMadeEventArgs(RoutedEvent routedEvent, Asset asset, TimeLineSpan span)
            : base(routedEvent)
        {
            this.asset = asset;
            this.span = span;
        }

        public Asset asset { get; private set; }

        public TimeLineSpan span { get; private set; }
    }
}
