using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Window content comes entirely from its markup; callers set only the title.
        /// </summary>
        public MessageWindow()
        {
            InitializeComponent();
        }
    }
}
