/*
 * Holds the state a crew detail form binds to: the crew shown, whether it is being edited, and
 * which inner tab is open.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;


namespace WPF_Smart.Personnel
{
    public class CrewFormModel : ViewModelBase
    {
        private Crew _currentCrew;
        public Crew CurrentCrew
        {
            get => _currentCrew;
            set
            {
                _currentCrew = value;
                OnPropertyChanged();
            }
        }

        private bool _editMode;
        public bool EditMode
        {
            get => _editMode;
            set
            {
                _editMode = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CurrentCrew));
                OnPropertyChanged(nameof(FormIsReadOnly));
            }
        }
        /// <summary>
        /// Has no backing field and is computed from EditMode, so the view only learns of a change
        /// because the EditMode setter raises a notification for it.
        /// </summary>
        public bool FormIsReadOnly
        {
            get => !EditMode;
        }

        private int _activeTab;
		public int ActiveTab
		{
			get => _activeTab;
			set
			{
				_activeTab = value;
				OnPropertyChanged();
			}
		}
	}
}
