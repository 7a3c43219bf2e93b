/*
 * Exposes EditMode and CurrentCrew as dependency properties so a parent view can bind them, and
 * passes each new value on to the CrewFormModel that serves as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Personnel
{
    /// <summary>
    /// The form of one crew; CurrentCrew and EditMode are passed on to its view model.
    /// </summary>
    public partial class CrewForm : UserControl
    {
        /// <summary>
        /// WPF runs these callbacks only when the value actually changes, so the defaults are never
        /// pushed. They also need DataContext to be a CrewFormModel already, since ViewModel is
        /// null otherwise.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register(
            "EditMode", typeof(bool), typeof(CrewForm), new PropertyMetadata(false, (o, e) =>
            {
                (o as CrewForm).ViewModel.EditMode = (bool)e.NewValue;
            }));

        public static readonly DependencyProperty CurrentCrewProperty = DependencyProperty.Register(
            "CurrentCrew", typeof(Crew), typeof(CrewForm), new PropertyMetadata(null, (o, e) =>
            {
                (o as CrewForm).ViewModel.CurrentCrew = e.NewValue as Crew;
            }));

        public CrewForm()
        {
            InitializeComponent();
        }

        public CrewFormModel ViewModel => DataContext as CrewFormModel;

        public bool EditMode
        {
            get => (bool)GetValue(EditModeProperty);
            set => SetValue(EditModeProperty, value);
        }

        public Crew CurrentCrew
        {
            get => (Crew)GetValue(CurrentCrewProperty);
            set => SetValue(CurrentCrewProperty, value);
        }
    }
}
