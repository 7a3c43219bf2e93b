/*
 * Code-behind for the service window, which keeps its size, position and state across sessions.
 * Saved values are restored only if a window state was stored. They are then clamped so the window
 * fits the virtual screen. On closing, the current values are stored and saved, and the service
 * dock model is told the window is closed.
 */
using System.Windows;

namespace WPF_Smart.Service
{
    /// <summary>
    /// Interaction logic for ServiceWindow.xaml
    /// </summary>
    public partial class ServiceWindow
    {
        public ServiceWindow()
        {
            // Set before InitializeComponent, so bindings created during initialization already
            // see the model.
            DataContext = Model.Instance;
            InitializeComponent();
            // Picks one of two product names as the title prefix and appends the localized title
            // resource.
            Title = (Model.Instance.IsGSSmart ? "G+S-Smart" : "OBMENO-Smart") + " - " + (string)Resources["WindowTitle"];
            Closing += ServiceWindow_Closing;

            if (Model.Instance.Settings.ServiceWindowState != null)
            {
                if (Model.Instance.Settings.ServiceWindowWidth != null)
                    Width = (double)Model.Instance.Settings.ServiceWindowWidth;
                if (Model.Instance.Settings.ServiceWindowHeight != null)
                    Height = (double)Model.Instance.Settings.ServiceWindowHeight;

                if (Model.Instance.Settings.ServiceWindowTop != null)
                    Top = (double)Model.Instance.Settings.ServiceWindowTop;
                if (Model.Instance.Settings.ServiceWindowLeft != null)
                    Left = (double)Model.Instance.Settings.ServiceWindowLeft;
                WindowState = (WindowState)Model.Instance.Settings.ServiceWindowState;

                // Size is clamped before position, because the position checks below use the final
                // size.
                if (Height > SystemParameters.VirtualScreenHeight)
                    Height = SystemParameters.VirtualScreenHeight;
                if (Width > SystemParameters.VirtualScreenWidth)
                    Width = SystemParameters.VirtualScreenWidth;

                // Moves the window up when its vertical center is below the screen. For example,
                // Top 900 and Height 400 on a 1080-high screen gives 1100 > 1080, so Top becomes
                // 680.
                if (Top + (Height / 2d) > SystemParameters.VirtualScreenHeight)
                {
                    Top = SystemParameters.VirtualScreenHeight - Height;
                }
                if (Left + (Width / 2d) > SystemParameters.VirtualScreenWidth)
                {
                    Left = SystemParameters.VirtualScreenWidth - Width;
                }

                // Negative coordinates are reset to 0, so the left or top edge stays on screen.
                if (Left < 0)
                    Left = 0;
                if (Top < 0)
                    Top = 0;
            }
        }

        void ServiceWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Model.Instance.Settings.ServiceWindowState = WindowState;
            // Stored as whole numbers, so fractional sizes and positions are truncated.
            Model.Instance.Settings.ServiceWindowLeft = (int)Left;
            Model.Instance.Settings.ServiceWindowTop = (int)Top;
            Model.Instance.Settings.ServiceWindowHeight = (int)Height;
            Model.Instance.Settings.ServiceWindowWidth = (int)Width;
            Model.Instance.Settings.SaveSettings();
            // Run after the settings are saved, so the stored geometry is current.
            ServiceDockModel.CloseServiceWindow(false);
        }
    }
}
