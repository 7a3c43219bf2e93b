/*
 * Shows attribute groups in a filterable grid, with a read-only view form and an edit form for the
 * selected group. The filtered list is built each time the data model reports a load, and it is
 * refreshed again whenever the search text changes. New, edit, copy and save all pass through
 * setEdit, which swaps the two forms and locks or unlocks the buttons, the grid and the main
 * window. The Model singleton holds both the selected group and the group being edited, so
 * handlers set those values before switching modes. Deleting a group first warns when asset types
 * still reference it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.Windows.Controls.Primitives;
using WPF_Smart.Controls;
using System.Text.RegularExpressions;

namespace WPF_Smart
{
    public partial class AttributeGroupPage : UserControl
    {

        private ISmartDataGrid _AttributeDataGrid;
        /// <summary>
        /// Holds the selected group across the selection reset in ViewCollection_AfterRefresh.
        /// </summary>
        private AttributeGroup tmpTask;

        public AttributeGroupPage()
        {
            // Set before InitializeComponent, so the XAML bindings find the Model singleton as
            // soon as the elements are created.
            DataContext = Model.Instance;
            InitializeComponent();
            AttributeDataGrid = lbAttributeGroups;
            // The list is not built here; each OnDataLoaded replaces AttributeGroupList with a new
            // collection and refreshes it.
            DataModel.Instance.OnDataLoaded += new DataModel.DataLoadedHandler(Instance_OnDataLoaded);
        }

        public ISmartDataGrid AttributeDataGrid
        {
            get { return _AttributeDataGrid; }
            set { _AttributeDataGrid = value; }
        }

        private async void Instance_OnDataLoaded()
        {
            // AttributeGroupFilter decides which groups of Model.Instance.AttributeGroups appear
            // in the list.
            AttributeGroupList = new AsyncFilterCollection<AttributeGroup>(Model.Instance.AttributeGroups, AttributeGroupFilter);
            AttributeGroupList.BeforeRefresh += new RefreshHandler<AttributeGroup>(ViewCollection_BeforeRefresh);
            AttributeGroupList.AfterRefresh += new RefreshHandler<AttributeGroup>(ViewCollection_AfterRefresh);
            await AttributeGroupList.Refresh();
        }

        private void ViewCollection_BeforeRefresh(AsyncFilterCollection<AttributeGroup> sender)
        {
        }

        private void ViewCollection_AfterRefresh(AsyncFilterCollection<AttributeGroup> sender)
        {
            // Save the model's selection, clear the grid's selected item, then write the saved
            // group back, so the selection is applied again to the refreshed rows.
            tmpTask = Model.Instance.SelectedAttributeGroup;
            lbAttributeGroups.SelectedDataItem = null;
            Model.Instance.SelectedAttributeGroup = tmpTask;
        }

        #region Properties
        public AsyncFilterCollection<AttributeGroup> AttributeGroupList
        {
            get { return (AsyncFilterCollection<AttributeGroup>)this.GetValue(AttributeGroupListProperty); }
            set { this.SetValue(AttributeGroupListProperty, value); }
        }
        public static readonly DependencyProperty AttributeGroupListProperty =
            DependencyProperty.Register("AttributeGroupList", typeof(AsyncFilterCollection<AttributeGroup>), typeof(AttributeGroupPage), new PropertyMetadata(null));

        public string SearchText
        {
            get
            {
                return (string)this.GetValue(SearchTextProperty);
            }
            set
            {
                this.SetValue(SearchTextProperty, value);
            }
        }
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(AttributeGroupPage),
                new PropertyMetadata(null, new PropertyChangedCallback(SearchTextChangedStatic)));
        /// <summary>
        /// Copy of SearchText that the filter reads. SearchTextChanged updates it before each
        /// refresh, so every filter call in one refresh sees the same text.
        /// </summary>
        private string _SearchText;
        private static void SearchTextChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AttributeGroupPage)d).SearchTextChanged();
        }

        /// <summary>
        /// If no data load has happened yet, the text is only stored, and the refresh on the first
        /// load applies it.
        /// </summary>
        private async void SearchTextChanged()
        {
            _SearchText = SearchText;
            if (AttributeGroupList != null)
            {
                await AttributeGroupList.Refresh();
            }
        }

        #endregion

        private bool AttributeGroupFilter(object item)
        {
            AttributeGroup attributeGroup = item as AttributeGroup;
            return attributeGroup != null && AttributeGroupCurrentlyShown(attributeGroup);
        }

        /// <summary>
        /// A null group is never shown, and blank or whitespace search text shows every group.
        /// Otherwise the grid's row values are joined with spaces (values "Colors" and "3" become
        /// "Colors 3") and Common.SearchCompare decides whether the text matches.
        /// </summary>
        public bool AttributeGroupCurrentlyShown(AttributeGroup attributeGroup)
        {
            if (attributeGroup == null)
            {
                return false;
            }
            string searchtext = _SearchText;
            if (string.IsNullOrWhiteSpace(searchtext))
            {
                return true;
            }
            string datatext = string.Join(" ", lbAttributeGroups.GetRowValues(attributeGroup));
            return Common.SearchCompare(searchtext, datatext);
        }
        #region Events
        /// <summary>
        /// With true, shows the edit form, disables the grid, New, Edit and the main UI, and
        /// enables Save and Cancel; false does the reverse. The edit form is re-initialised and
        /// both forms are refreshed on every call, so Model.Instance.EditAttributeGroup must be set
        /// before setEdit(true) is called.
        /// </summary>
        private void setEdit(bool edit)
        {
            attributeGroupViewForm.Visibility = edit ? Visibility.Collapsed : Visibility.Visible;
            attributeGroupEditForm.Visibility = edit ? Visibility.Visible : Visibility.Collapsed;
            attributeGroupEditForm.init();
            Model.Instance.MainWindow.DisableMainUI(edit);
            btNewAttributeGroup.IsEnabled = !edit;

            lbAttributeGroups.IsEnabled = !edit;
            btEditAttributeGroup.IsEnabled = !edit;
            btSaveAttributeGroup.IsEnabled = edit;
            btCancel.IsEnabled = edit;

            attributeGroupViewForm.Refresh();
            attributeGroupEditForm.Refresh();
        }

        private void btNewAttributeGroup_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.EditAttributeGroup = new AttributeGroup();
            setEdit(true);
        }

        private void lbAttributeGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the Edit button handler; the sender and the event args are not used, so null
            // is passed for both.
            btEditAttributeGroup_Click(null, null);
        }

        private void Edit()
        {
            if (Model.Instance.SelectedAttributeGroup != null)
            {
                // Fetches the group from the client by its ID instead of editing the list item; if
                // the client returns null, the page stays in view mode.
                Model.Instance.EditAttributeGroup = Model.Instance.Client.GetAttributeGroup(Model.Instance.SelectedAttributeGroup.AttributeGroupID);
                if (Model.Instance.EditAttributeGroup != null)
                {
                    setEdit(true);
                }
            }
        }

        private void btEditAttributeGroup_Click(object sender, RoutedEventArgs e)
        {
            Edit();
        }

        private void btSaveAttributeGroup_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only name blocks saving without any message, and the page
            // stays in edit mode.
            if (Model.Instance.EditAttributeGroup != null && Model.Instance.EditAttributeGroup.Name.Trim() != "")
            {
                bool Saved = false;
                // A positive ID means an existing group, which is updated. Otherwise the group is
                // created, and the object the client returns replaces the edited one so that the
                // selection below points at it.
                if (Model.Instance.EditAttributeGroup.AttributeGroupID > 0)
                {
                    if (Model.Instance.Client.UpdateAttributeGroup(Model.Instance.EditAttributeGroup) != null)
                    {
                        Saved = true;
                    }
                }
                else
                {
                    AttributeGroup created = Model.Instance.Client.CreateAttributeGroup(Model.Instance.EditAttributeGroup);
                    if (created != null)
                    {
                        Model.Instance.EditAttributeGroup = created;
                        Saved = true;
                    }
                }
                // If saving failed, nothing changes and edit mode stays on.
                if (Saved)
                {
                    // The saved group becomes the selection before the edit object is cleared and
                    // edit mode ends.
                    Model.Instance.SelectedAttributeGroup = Model.Instance.EditAttributeGroup;
                    Model.Instance.EditAttributeGroup = null;
                    setEdit(false);
                }
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.EditAttributeGroup = null;
            setEdit(false);
        }

        /// <summary>
        /// Counts the asset types in Model.Instance.AssetTypes whose AttributeGroupID matches the
        /// selected group's ID. FirstAT is overwritten on each match, so it ends up as the last
        /// matching type. When any type matches, only a Yes answer continues with the delete.
        /// </summary>
        private void DelAttributeGroupIntern()
        {
            if (Model.Instance.SelectedAttributeGroup != null)
            {
                long? id = Model.Instance.SelectedAttributeGroup.AttributeGroupID;
                if (id == null) return;
                int CountAT = 0;
                AssetType FirstAT = null;
                foreach (AssetType at in Model.Instance.AssetTypes)
                {
                    if (at.AttributeGroupID == id)
                    {
                        CountAT += 1;
                        FirstAT = at;
                    }
                }
                if (CountAT > 0)
                {
                    // With one match, EinTyp is formatted with that type's name; with three
                    // matches, MehrereTypen gets 3 and the name. Erklaerung is then appended to
                    // that text.
                    string info = CountAT == 1 ? string.Format(FindResource("EinTyp").ToString(), FirstAT.combinedName) : string.Format(FindResource("MehrereTypen").ToString(), CountAT, FirstAT.combinedName);
                    if (MessageBox.Show(info + FindResource("Erklaerung").ToString(), FindResource("Frage").ToString(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
                bool erfolg = Model.Instance.Client.DeleteAttributeGroup(Model.Instance.SelectedAttributeGroup);
                // The selection is cleared whether or not the delete succeeded.
                Model.Instance.SelectedAttributeGroup = null;
                if (!erfolg)
                {
                    MessageBox.Show(FindResource("NichtGeloescht").ToString(), FindResource("Warnung").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void lbAttributeGroups_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key acts only when the user has the delete right.
            if (e.Key == Key.Delete && DataModel.Instance.CurrentUserRights.CanDeleteAttributeGroup)
            {
                DelAttributeGroupIntern();
            }
        }

        private void MI_DelAttribGroup_Click(object sender, RoutedEventArgs e)
        {
            DelAttributeGroupIntern();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Each menu item needs a selection and its own right: delete needs the delete right
            // and copy needs the create right.
            MI_DelAttribGroup.IsEnabled = Model.Instance.SelectedAttributeGroup != null && DataModel.Instance.CurrentUserRights.CanDeleteAttributeGroup;
            MI_CopyAttribGroup.IsEnabled = Model.Instance.SelectedAttributeGroup != null && DataModel.Instance.CurrentUserRights.CanCreateAttributeGroup;
        }

        private void MI_CopyAttribGroup_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedAttributeGroup == null) return;

            // Copies the selected group. The name, version, ID and creator are reset below, so the
            // client creates it as a new group.
            AttributeGroup nAttributeGroup = new AttributeGroup(Model.Instance.SelectedAttributeGroup);

            string newname = nAttributeGroup.Name;
            int copyno = 2;

            // A trailing "(n)" with n starting at 1–9 is replaced by n+1; any other name gets
            // "(2)" appended. "Sizes" becomes "Sizes(2)", "Sizes(2)" becomes "Sizes(3)", and
            // "Sizes(0)" does not match, so it becomes "Sizes(0)(2)".
            if (Regex.IsMatch(newname, @".*\([1-9][0-9]*\)$"))
            {
                Match m = Regex.Match(newname, @"\([1-9][0-9]*\)$");
                // If the number cannot be parsed (for example, it is too large for an int),
                // TryParse sets copyno to 0 and the name gets "(1)".
                int.TryParse(newname.Substring(m.Index + 1, m.Length - 2), out copyno);
                newname = newname.Substring(0, m.Index) + "(" + (copyno + 1).ToString() + ")";
            }
            else
            {
                newname = newname + "(" + copyno.ToString() + ")";
            }

            // Compares the name case-insensitively with every group's name. On a match, the
            // trailing number is rebuilt from copyno+1 and the scan starts over. Because copyno
            // stays one below the number already in the name, the first collision rebuilds the
            // same name, which matches again and then moves on (for example, "Sizes(3)" leads to
            // "Sizes(4)").
            bool found = true;
            do
            {
                found = true;
                foreach (AttributeGroup ag in Model.Instance.AttributeGroups)
                {
                    if (ag.Name.ToLower().Equals(newname.ToLower()))
                    {
                        found = false;
                        copyno += 1;
                        Match m = Regex.Match(newname, @"\([1-9][0-9]*\)$");
                        newname = newname.Substring(0, m.Index) + "(" + copyno.ToString() + ")";
                        break;
                    }
                }
            } while (found == false);

            nAttributeGroup.Name = newname;
            nAttributeGroup.Version = 0;
            nAttributeGroup.AttributeGroupID = 0;
            nAttributeGroup.CreatedBy = DataModel.Instance.CurrentUser.UserID;
            // The copy is created on the server before it opens in edit mode, so Cancel does not
            // remove it. If creation fails, nothing opens.
            nAttributeGroup = Model.Instance.Client.CreateAttributeGroup(nAttributeGroup);
            if (nAttributeGroup != null)
            {
                Model.Instance.EditAttributeGroup = nAttributeGroup;
                setEdit(true);
            }
        }

        private void AttributeGroupViewForm_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Unlike the list double-click, this path requires the write right.
            if (!DataModel.Instance.CurrentUserRights.CanWriteAttributeGroup) return;
            Edit();
        }

        private void MI_CopyAll_Click(object sender, RoutedEventArgs e)
        {
            lbAttributeGroups.CopyAll();
        }

        private void MI_CopySelected_Click(object sender, RoutedEventArgs e)
        {
            lbAttributeGroups.CopySelected();
        }
        #endregion
    }
}
