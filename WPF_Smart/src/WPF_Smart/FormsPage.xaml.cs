/*
 * Lists service-task forms in a searchable grid and lets the user add, clone, delete, edit and
 * save them in an embedded form editor. When DataModel reports its data as loaded, the page builds
 * a filtered collection over the model's forms that runs formFilter on each form. A change to the
 * search text is copied into a field and then refreshes that collection. Editing loads a copy of
 * the selected form into formControl and Model.Instance.EditForm, and setEdit locks the list and
 * main window until save or cancel leaves edit mode.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF_Smart
{
    public partial class FormsPage : UserControl
    {
        public static readonly DependencyProperty FormListProperty = DependencyProperty.Register("FormList", typeof(AsyncFilterCollection<Form>), typeof(FormsPage), new PropertyMetadata(null));

        public FormsPage()
        {
            InitializeComponent();
            DataModel.Instance.OnDataLoaded += new DataModel.DataLoadedHandler(Instance_OnDataLoaded);
        }

        public AsyncFilterCollection<Form> FormList
        {
            get { return (AsyncFilterCollection<Form>)GetValue(FormListProperty); }
            set { SetValue(FormListProperty, value); }
        }

        private void Instance_OnDataLoaded()
        {
            // The collection is rebuilt on each load, so the filter and the refresh handlers are
            // attached again to the new instance.
            FormList = new AsyncFilterCollection<Form>(DataModel.Instance.FormList, formFilter);
            FormList.BeforeRefresh += new RefreshHandler<Form>(FormList_BeforeRefresh);
            FormList.AfterRefresh += new RefreshHandler<Form>(FormList_AfterRefresh);
            FormList.Refresh();
        }

        private void FormList_AfterRefresh(AsyncFilterCollection<Form> sender)
        {
            // Clearing the grid's selected item can change the selection, so the selected form is
            // saved first and written back afterwards, keeping it selected across a refresh.
            Form selectedForm = Model.Instance.SelectedForm;
            dgForms.SelectedDataItem = null;
            Model.Instance.SelectedForm = selectedForm;
        }

        private void FormList_BeforeRefresh(AsyncFilterCollection<Form> sender)
        {
        }

        private void ButtonClearSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchText = "";
        }

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            nameof(SearchText), typeof(string), typeof(FormsPage), new PropertyMetadata(null, SearchTextChangedStatic));

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        /// <summary>
        /// This holds the search text that formFilter compares against. SearchTextChanged sets it
        /// before refreshing, so a refresh sees the new text.
        /// </summary>
        private string _SearchText;

        private static void SearchTextChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FormsPage)d).SearchTextChanged();
        }

        private void SearchTextChanged()
        {
            _SearchText = SearchText;
            // FormList is null until the data has loaded, so search changes made before then only
            // update the field.
            FormList?.Refresh();
        }

        /// <summary>
        /// Only forms for service tasks are listed. With search text set, a form matches on the
        /// space-joined values of its grid row, so any visible column can be searched.
        /// </summary>
        private bool formFilter(Form f)
        {
            if (f.FormEntityType != EntityTypes.etServiceTask)
                return false;
            if (!String.IsNullOrWhiteSpace(_SearchText))
            {
                String rowValuesString = String.Join(" ", dgForms.GetRowValues(f));
                return Common.SearchCompare(_SearchText, rowValuesString);
            }
            return true;
        }

        private void setEdit(bool edit)
        {
            // While editing, the form list and the main UI are disabled, so the selection cannot
            // change under the form being edited. Passing false re-enables both.
            formControl.EditMode = edit;
            dpFormList.IsEnabled = !edit;
            Model.Instance.MainWindow.DisableMainUI(edit);
        }

        private void ButtonAddForm_Click(object sender, RoutedEventArgs e)
        {
            Form f = new Form() { Name = "Formular", IsTemplate = true, FormEntityType = EntityTypes.etServiceTask };
            FormPage page = new FormPage();
            page.FormID = f.FormID;
            // The page count is read before the Add, so a form with no pages names its first page
            // Page0.
            page.Name = "Page" + f.Pages.Count.ToString();
            page.ConfigObject.Caption.Default = "Erster Abschnitt";
            f.Pages.Add(page);

            // The new form exists only locally until it is saved. BtSaveForm_Click then sends it
            // through CreateForm, unless its FormID is above zero.
            Model.Instance.EditForm = f;
            formControl.CurrentForm = f;
            setEdit(true);
        }

        private void ButtonDelForm_Click(object sender, RoutedEventArgs e)
        {
            if (DataModel.Instance.SelectedForm == null)
                return;
            // The inner else pairs with the DeleteForm check. A failed delete shows an error, and
            // a successful one clears the selection.
            if (MessageBox.Show(String.Format((string)FindResource("Msg_DeleteForm"), DataModel.Instance.SelectedForm.Name), (string)FindResource("Title_Form"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                if (!DataModel.Instance.Client.DeleteForm(DataModel.Instance.SelectedForm))
                    MessageBox.Show((string)FindResource("Msg_FailDeleteForm"), (string)FindResource("Title_Form"), MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    DataModel.Instance.SelectedForm = null;
        }

        private void BtSaveForm_Click(object sender, RoutedEventArgs e)
        {
            if (!formControl.EditMode)
            {
                return;
            }

            formControl.formViewer.StoreViewPosition();

            Form f = formControl.CurrentForm;
            // SaveConfigs runs on the form before it is sent, whether the form is being updated or
            // created.
            f.SaveConfigs();

            Form nform = null;
            // A FormID above zero means the form already has an id from the server, so it is
            // updated. Otherwise, for example with a FormID of 0, CreateForm is used.
            if (f.FormID > 0)
            {
                nform = Model.Instance.Client.UpdateForm(f);
            }
            else
            {
                nform = Model.Instance.Client.CreateForm(f);
            }

            // When the server call returns null, edit mode stays on and the edited form stays in
            // formControl, so the user can try again or cancel.
            if (nform != null)
            {
                setEdit(false);
                Model.Instance.EditForm = null;

                // The selection, the displayed form and the view position are queued on the
                // dispatcher, so they run after this handler has returned rather than inline.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Model.Instance.SelectedForm = nform;
                    formControl.CurrentForm = nform;
                    formControl.formViewer.RestoreViewPosition();
                }));
            }
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            if (!formControl.EditMode)
            {
                return;
            }

            formControl.formViewer.StoreViewPosition();

            // Cancelling discards the edited copy and shows the still-selected form again. The
            // listed form was never modified, because editing worked on a separately loaded copy.
            Model.Instance.EditForm = null;
            formControl.CurrentForm = Model.Instance.SelectedForm;
            setEdit(false);

            formControl.formViewer.RestoreViewPosition();
        }

        private void BtEditForm_Click(object sender, RoutedEventArgs e)
        {
            if (!formControl.EditMode && Model.Instance.SelectedForm != null)
            {
                formControl.formViewer.StoreViewPosition();

                // The form is fetched again instead of reusing the selected instance, so changes
                // made during editing do not touch the listed object until they are saved.
                Form editForm = Model.Instance.Client.GetForm(Model.Instance.SelectedForm.FormID, true);
                if (editForm != null)
                {
                    editForm.UpdateParentsTree();
                    Model.Instance.EditForm = editForm;
                    formControl.CurrentForm = editForm;
                    setEdit(true);

                    formControl.formViewer.RestoreViewPosition();
                }

            }
        }
        private void DgForms_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click editing requires write rights for forms. Unlike the edit button, it
            // does not store or restore the viewer's position.
            if (!Model.Instance.CurrentUserRights.CanWriteForm)
                return;

            if (!formControl.EditMode && Model.Instance.SelectedForm != null)
            {
                Form editForm = Model.Instance.Client.GetForm(Model.Instance.SelectedForm.FormID, true);
                if (editForm != null)
                {
                    editForm.UpdateParentsTree();
                    Model.Instance.EditForm = editForm;
                    formControl.CurrentForm = editForm;
                    setEdit(true);
                }

            }
        }

        private void MiClone_Click(object sender, RoutedEventArgs e)
        {
            if (DataModel.Instance.SelectedForm != null)
            {
                // The copy is loaded with the second argument set to false, whereas editing passes
                // true. It is then renamed and created as a new form, and whatever CreateForm
                // returns becomes the selection.
                Form dupForm = DataModel.Instance.Client.GetForm(DataModel.Instance.SelectedForm.FormID, false);
                if (dupForm == null)
                    return;
                dupForm.Name += " (Kopie)";
                Form newForm = DataModel.Instance.Client.CreateForm(dupForm);
                DataModel.Instance.SelectedForm = newForm;
            }
        }

        private void DgForms_SelectedItemsChanged(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e)
        {
            // In edit mode the editor keeps the form being edited, so a change of grid selection
            // does not replace it.
            if (!formControl.EditMode)
                formControl.CurrentForm = Model.Instance.SelectedForm;
        }

        private void btPrintPreview_Click(object sender, RoutedEventArgs e)
        {
            formControl.OpenPreview();
        }

        private void MI_CopyAll_Click(object sender, RoutedEventArgs e)
        {
            dgForms.CopyAll();
        }

        private void MI_CopySelected_Click(object sender, RoutedEventArgs e)
        {
            dgForms.CopySelected();
        }
    }
}
