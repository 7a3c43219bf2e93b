using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart
{
    public partial class AssetPage : UserControl
    {
    }
}
