/*
 * Keeps the map window's size, position and state across sessions in the shared model's settings.
 * Loading reads them back and closing writes them. Positions are stored relative to a monitor:
 * closing finds the screen whose bounds contain the window's top-left corner, then saves that
 * screen's index and the offset from its corner. Loading adds the offset back to the saved
 * screen's corner, and falls back to the primary screen when the saved index is out of range.
 * Closing saves the settings and then has MapModel close the map window.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;

namespace OBMENO.SMART.Map
{
    /// <summary>
    /// Interaction logic for MapWindow.xaml
    /// </summary>
    public partial class MapWindow : Window
    {
        public MapWindow()
        {
            this.DataContext = WPF_Smart.Model.Instance;
            InitializeComponent();
            this.Title = (WPF_Smart.Model.Instance.IsGSSmart ? "Partner-Smart" : "OBMENO-Smart") + " - " + (string)this.Resources["WindowTitle"];
            this.Closing += new CancelEventHandler(MapWindow_Closing);
            this.Loaded += new RoutedEventHandler(MapWindow_Loaded);
        }

        void MapWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Restoring runs only when both a window state and a monitor index were saved;
            // otherwise the window keeps its XAML defaults.
            if (WPF_Smart.Model.Instance.Settings.MapWindowState != null)
            {
                if (WPF_Smart.Model.Instance.Settings.MapWindowMonitorIndex != null)
                {
                    Screen s = null;
                    // Example: with two screens, a saved index of 2 is out of range, so the loop
                    // below picks the primary screen instead.
                    if (WPF_Smart.Model.Instance.Settings.MapWindowMonitorIndex.Value >= 0 && WPF_Smart.Model.Instance.Settings.MapWindowMonitorIndex.Value < Screen.AllScreens.Length)
                        s = Screen.AllScreens[WPF_Smart.Model.Instance.Settings.MapWindowMonitorIndex.Value];
                    else
                        for (int i = 0; i < Screen.AllScreens.Length; i++)
                        {
                            Screen tmp = Screen.AllScreens[i];
                            if (tmp.Primary)
                            {
                                s = tmp;
                                break;
                            }
                        }
                    if (WPF_Smart.Model.Instance.Settings.MapWindowWidth != null)
                        this.Width = WPF_Smart.Model.Instance.Settings.MapWindowWidth.Value;
                    if (WPF_Smart.Model.Instance.Settings.MapWindowHeight != null)
                        this.Height = WPF_Smart.Model.Instance.Settings.MapWindowHeight.Value;
                    if (WPF_Smart.Model.Instance.Settings.MapWindowTop != null)
                        this.Top = s.Bounds.Top + WPF_Smart.Model.Instance.Settings.MapWindowTop.Value;
                    // Example: a screen whose Left is 1920 plus a saved offset of 100 puts the
                    // window at Left 2020.
                    if (WPF_Smart.Model.Instance.Settings.MapWindowLeft != null)
                        this.Left = s.Bounds.Left + WPF_Smart.Model.Instance.Settings.MapWindowLeft.Value;
                    this.WindowState = WPF_Smart.Model.Instance.Settings.MapWindowState.Value;
                }
            }
        }

        void MapWindow_Closing(object sender, CancelEventArgs e)
        {
            WPF_Smart.Model.Instance.Settings.MapWindowState = this.WindowState;
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                Screen s = Screen.AllScreens[i];
                // If the top-left corner lies on no screen, the monitor index, offsets and size
                // keep their old values and only the window state is updated.
                if (s.Bounds.Contains(new System.Drawing.Point((int)this.Left, (int)this.Top)))
                {
                    WPF_Smart.Model.Instance.Settings.MapWindowMonitorIndex = i;
                    WPF_Smart.Model.Instance.Settings.MapWindowLeft = (int)this.Left - s.Bounds.Left;
                    WPF_Smart.Model.Instance.Settings.MapWindowTop = (int)this.Top - s.Bounds.Top;
                    WPF_Smart.Model.Instance.Settings.MapWindowHeight = (int)this.Height;
                    WPF_Smart.Model.Instance.Settings.MapWindowWidth = (int)this.Width;
                    break;
                }
            }
            WPF_Smart.Model.Instance.Settings.SaveSettings();
            MapModel.CloseMapWindow(false);
        }
    }
}
