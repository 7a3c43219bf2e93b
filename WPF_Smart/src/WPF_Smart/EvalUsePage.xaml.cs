/*
 * Code-behind for a page that only loads its XAML content and declares no handlers or state here.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for EvalUsePage.xaml
    /// </summary>
    public partial class EvalUsePage : Page
    {
        public EvalUsePage()
        {
            InitializeComponent();
        }
    }
}
