using System;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// The main window: the name of the program, and whether its tabs and profile menu may be
    /// used.
    /// </summary>
    public partial class Model
    {
        #region main window
        /// <summary>
        /// The partner edition of the program: the global configuration VERSIONTYPE is "GS".
        /// </summary>
        public bool IsGSSmart
        {
            get { return string.Equals(GetConfiguration(ConfigurationNames.VersionType), "GS", StringComparison.OrdinalIgnoreCase); }
        }

        private string _softwareName = "OBMENO-Smart";

        public string SoftwareName
        {
            get { return _softwareName; }
            set
            {
                _softwareName = value;
                OnPropertyChanged(nameof(SoftwareName));
            }
        }

        private bool _startEnabled;

        /// <summary>
        /// The tabs can be used once the data cache has made its first run.
        /// </summary>
        public bool StartEnabled
        {
            get { return _startEnabled; }
            set
            {
                _startEnabled = value;
                OnPropertyChanged(nameof(StartEnabled));
            }
        }

        private bool _editModeLock;

        /// <summary>
        /// A screen is being edited (MainWindow.DisableMainUI): no other tab may be chosen.
        /// </summary>
        public bool EditModeLock
        {
            get { return _editModeLock; }
            set
            {
                _editModeLock = value;
                OnPropertyChanged(nameof(EditModeLock));
            }
        }

        private bool _profileMenuEnabled = true;

        /// <summary>
        /// Whether the user can be changed; not while a screen is being edited.
        /// </summary>
        public bool ProfileMenuEnabled
        {
            get { return _profileMenuEnabled; }
            set
            {
                _profileMenuEnabled = value;
                OnPropertyChanged(nameof(ProfileMenuEnabled));
            }
        }
        #endregion
    }
}
