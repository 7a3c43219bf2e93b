using System.Windows;

namespace WPF_Smart.Misc
{
    /// <summary>
    /// The look of EnumerationComboBox; a view that uses the control merges this dictionary into
    /// its resources.
    /// </summary>
    public partial class EnumerationComboBoxStyle : ResourceDictionary
    {
        public EnumerationComboBoxStyle()
        {
            InitializeComponent();
        }
    }
}
