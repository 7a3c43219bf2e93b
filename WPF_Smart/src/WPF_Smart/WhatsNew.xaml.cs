using System.Windows.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// The news page of the help section: the program's version and where its changes are described.
    /// </summary>
    public partial class WhatsNew : UserControl
    {
        public WhatsNew()
        {
            InitializeComponent();
        }
    }
}
