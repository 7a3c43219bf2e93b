/*
 * Code-behind for a page whose three button handlers each open a new non-modal MessageWindow. The
 * handlers differ only in the window title they look up from resources: new, reply or forward.
 */
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for MessagePage.xaml
    /// </summary>
    public partial class MessagePage : Page
    {

        public MessagePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Show returns at once, so several message windows can be open together; FindResource
        /// throws if the title key is missing.
        /// </summary>
        private void New_Message_Clicked(object sender, RoutedEventArgs e)
        {
            MessageWindow messageWindow = new MessageWindow();
            messageWindow.Title = (string)FindResource("TitleNew");
            messageWindow.Show();
        }

        private void bReply_Click(object sender, RoutedEventArgs e)
        {
            MessageWindow messageWindow = new MessageWindow();
            messageWindow.Title = (string)FindResource("TitleReply");
            messageWindow.Show();
        }

        private void bFWD_Click(object sender, RoutedEventArgs e)
        {
            MessageWindow messageWindow = new MessageWindow();
            messageWindow.Title = (string)FindResource("TitleForward");
            messageWindow.Show();
        }
    }
}
