/*
 * Shows one tracker timestamp read-only. CurrentTimestamp reads and writes through the
 * DataContext, which must be a ViewTimestampModel before either accessor is used, or the cast
 * throws.
 */
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Shows one tracker timestamp without changing it.
    /// </summary>
    public partial class ViewTimestampWindow : Window
    {
        public ViewTimestampWindow()
        {
            InitializeComponent();
        }

        public TrackerTimestamp CurrentTimestamp
        {
            get { return ((ViewTimestampModel)DataContext).CurrentTimestamp; }
            set { ((ViewTimestampModel)DataContext).CurrentTimestamp = value; }
        }
    }
}
