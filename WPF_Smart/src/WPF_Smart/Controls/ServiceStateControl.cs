using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// A dot in the colour of an asset's service state, with the state's text as tooltip: red when
    /// a service is overdue, orange when one is due, blue while one is in progress, green when all
    /// is in order, none without services.
    /// </summary>
    public class ServiceStateControl : UserControl
    {
        private readonly Ellipse dot = new Ellipse { Width = 10, Height = 10, VerticalAlignment = VerticalAlignment.Center };

        public ServiceStateControl()
        {
            Content = dot;
            ServiceStateChanged();
        }

        public ServiceStates ServiceState
        {
            get { return (ServiceStates)GetValue(ServiceStateProperty); }
            set { SetValue(ServiceStateProperty, value); }
        }

        public static readonly DependencyProperty ServiceStateProperty =
            DependencyProperty.Register("ServiceState", typeof(ServiceStates), typeof(ServiceStateControl),
            new PropertyMetadata(ServiceStates.ssNoServices, (d, e) => ((ServiceStateControl)d).ServiceStateChanged()));

        private void ServiceStateChanged()
        {
            switch (ServiceState)
            {
                case ServiceStates.ssServiceOverdone:
                case ServiceStates.ssAfterDate:
                case ServiceStates.ssExceeded:
                    dot.Fill = Brushes.Red;
                    break;
                case ServiceStates.ssWarning:
                case ServiceStates.ssBeforeDate:
                case ServiceStates.ssNeedInput:
                    dot.Fill = Brushes.Orange;
                    break;
                case ServiceStates.ssServiceInProgress:
                    dot.Fill = Brushes.DodgerBlue;
                    break;
                case ServiceStates.ssOK:
                    dot.Fill = Brushes.Green;
                    break;
                default:
                    dot.Fill = Brushes.Transparent;
                    break;
            }
            ToolTip = ServiceState == ServiceStates.ssNoServices ? null : new ServiceStateToStringConverter().Convert(ServiceState, typeof(string), null, null);
        }
    }
}
