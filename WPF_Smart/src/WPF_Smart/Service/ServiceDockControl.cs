using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Service
{
    /// <summary>
    /// The place where a page or the service window shows the one shared service-task control;
    /// ServiceDockModel moves the control between the docked places and the window.
    /// </summary>
    public class ServiceDockControl : UserControl
    {
        private readonly ContentControl host = new ContentControl();

        public ServiceDockControl()
        {
            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(new Button() { Content = "Eigenes Fenster", Margin = new Thickness(2), Command = ServiceDockModel.GlobalServiceDockModel.OpenServiceWindowCommand });
            buttons.Children.Add(new Button() { Content = "Andocken", Margin = new Thickness(2), Command = ServiceDockModel.GlobalServiceDockModel.CloseServiceWindowCommand });
            DockPanel.SetDock(buttons, Dock.Top);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(host);
            Content = panel;
        }

        /// <summary>
        /// The shared control shown here; null while another place holds it.
        /// </summary>
        public WPF_Smart.Controls.ServiceTaskInfoControl ServiceControl
        {
            get { return (WPF_Smart.Controls.ServiceTaskInfoControl)host.Content; }
            set { host.Content = value; }
        }

        /// <summary>
        /// Makes this the docked place of the shared control.
        /// </summary>
        public void MakeCurrent()
        {
            ServiceDockModel.DockServiceControl(this);
        }
    }
}
