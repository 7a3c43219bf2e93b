/*
 * View model for the text prompt. It holds caption, message and editable text, and raises a change
 * notification on every set. Its Apply and Abort commands ask the owning view, through
 * RaiseCloseDialog from ViewModelBase, to close with true or false. TextDialog reads Text back
 * after an Apply.
 */
using System.Windows.Input;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// View model for TextDialog
    /// </summary>
    public class TextDialogModel : ViewModelBase
    {

        #region Properties

        private string _Caption = "";
        public string Caption
        {
            get { return _Caption; }
            set
            {
                _Caption = value;
                OnPropertyChanged("Caption", false);
            }
        }

        private string _Message = "";
        public string Message
        {
            get { return _Message; }
            set
            {
                _Message = value;
                OnPropertyChanged("Message", false);
            }
        }

        private string _Text = "";
        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                OnPropertyChanged("Text", false);
            }
        }

        #endregion Properties

        /// <summary>
        /// A new command object is created each time the property is read.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                return new WWS.Common.RelayCommand(param => this.Apply());
            }
        }

        public ICommand AbortCommand
        {
            get
            {
                return new WWS.Common.RelayCommand(param => this.Abort());
            }
        }

        /// <summary>
        /// After this, TextDialog.GetText returns the current Text.
        /// </summary>
        public void Apply()
        {
            RaiseCloseDialog(true);
        }

        /// <summary>
        /// Closes with false, so GetText returns null and any edited text is discarded.
        /// </summary>
        public void Abort()
        {
            RaiseCloseDialog(false);
        }
    }
}
