using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// The header of a section tab of the main window: its text, marked while the section is
    /// collapsed and hides sub-tabs (HasSubTabs, set by MainWindow.OpenCloseMainTab).
    /// </summary>
    public partial class TabItemHeaderControl : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TabItemHeaderControl), new PropertyMetadata(""));

        public static readonly DependencyProperty HasSubTabsProperty =
            DependencyProperty.Register("HasSubTabs", typeof(bool), typeof(TabItemHeaderControl), new PropertyMetadata(false));

        public TabItemHeaderControl()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool HasSubTabs
        {
            get { return (bool)GetValue(HasSubTabsProperty); }
            set { SetValue(HasSubTabsProperty, value); }
        }
    }
}
