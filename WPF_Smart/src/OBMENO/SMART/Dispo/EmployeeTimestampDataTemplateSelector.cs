/*
 * Picks the XAML template for a timeline bar from the kind of item it is bound to, looking the
 * template up by resource key from the bar's container.
 */
namespace OBMENO.SMART.Dispo
{
    using ElneRel.SmartDispo.BusinessObjects;
    using OBMENO.Controls.TimelineControls;
    using System.Windows;
    using System.Windows.Controls;

    public class EmployeeTimestampDataTemplateSelector : DataTemplateSelector
    {
        #region Methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement host = container as FrameworkElement;
            EmployeeLocationTimespan locationTimespan = item as EmployeeLocationTimespan;
            if (locationTimespan != null)
            {
                // A location assignment wins over a crew assignment when both IDs are set; with
                // neither set, the item falls through both checks and null is returned.
                if (locationTimespan.LocationID.HasValue)
                    return host.TryFindResource("DefaultEmployeeLocationTimespan") as DataTemplate;
                else if (locationTimespan.CrewID.HasValue)
                    return host.TryFindResource("DefaultEmployeeCrewTimespan") as DataTemplate;
            }
            CrewLocationTimespan crewTimespan = item as CrewLocationTimespan;
            if (crewTimespan != null)
                return host.TryFindResource("DefaultCrewLocationTimespan") as DataTemplate;
            return null;
        }
        #endregion
    }
}
