/*
 * Attached to an element, this behavior catches the mouse wheel in its preview phase, marks it
 * handled and re-raises it as a bubbling MouseWheel event from the element, so an enclosing scroll
 * container scrolls instead of the element itself. A DataGrid whose current cell item is a
 * ServiceType_Forms is left alone.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    public sealed class BubbleScrollEvent : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            // Removing the same handler added in OnAttached keeps the detached element from still
            // redirecting wheel events.
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is DataGrid)
            {
                DataGrid b = sender as DataGrid;
                
                if (b != null)
                {
                    if (b.CurrentCell.Item is ServiceType_Forms)
                        return; // die services-datagrid hat eigene scrollrechte
                }
            }

            // Marking the preview handled stops the element's own scrolling; the copied args,
            // retargeted to MouseWheelEvent and raised on the element, bubble up to ancestors such
            // as an outer ScrollViewer.
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            AssociatedObject.RaiseEvent(eventArg);
        }             
    }
}
