/*
 * Modal text prompt whose DataContext is a TextDialogModel. GetText creates the dialog owned by
 * the main window, fills in caption, message and starting text, shows it, and returns the edited
 * text on confirm or null otherwise. The view model closes the window by raising its close event,
 * which sets DialogResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for TextDialog.xaml
    /// </summary>
    public partial class TextDialog : Window
    {
        #region Constructor


        public TextDialog()
        {
            InitializeComponent();

            // Relies on the DataContext being a TextDialogModel once InitializeComponent has run.
            ViewModel.CloseDialogHandler += new CloseDialogHandler(ViewModel_CloseDialogHandler);
        }

        private void ViewModel_CloseDialogHandler(ViewModelBase sender, bool dialogResult)
        {
            // Setting DialogResult closes the window and becomes the value ShowDialog returns in
            // GetText.
            DialogResult = dialogResult;
        }

        #endregion Constructor

        #region Properties

        protected TextDialogModel ViewModel
        {
            get { return this.DataContext as TextDialogModel; }
        }

        public static string GetText(string caption, string msg, string text)
        {
            TextDialog td = new TextDialog();

            td.Owner = Model.Instance.MainWindow;

            td.ViewModel.Caption = caption;
            td.ViewModel.Message = msg;
            td.ViewModel.Text = text;

            if (td.ShowDialog() == true)
            {
                return td.ViewModel.Text;
            }
            return null;
        }

        #endregion Properties
    }

}
