/*
 * A dialog for choosing one ServiceType from Model.Instance.ServiceTypeList, shown through an
 * AsyncFilterCollection sorted by Name. Changing SearchText copies it into _SearchText and
 * refreshes the collection. The refresh filters each item through ServiceFilter and
 * ServiceCurrentlyShown, which match the search against the item's joined grid row values with
 * Common.SearchCompare. After every refresh, the list selection is cleared and the previous
 * SelectedServiceType is written back. Save or a double-click on a selected row returns true.
 * Cancel first nulls the selection, so the caller decides from SelectedServiceType.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.DBLogic;
using ElneRel.SmartDispo.BusinessObjects;
using System.Windows.Input;
using System.Windows.Threading;
using WPF_Smart.Controls;
using System.Windows.Media.Animation;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for NewServiceTaskWindow.xaml
    /// </summary>
    public partial class NewServiceTaskWindow : Window
    {
        public NewServiceTaskWindow()
        {
            InitializeComponent();

            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            // The comparer calls Name.CompareTo, so every ServiceType needs a non-null Name.
            ServiceTypeList  = new AsyncFilterCollection<ServiceType>(Model.Instance.ServiceTypeList, ServiceFilter, (a, b) => a.Name.CompareTo(b.Name));
            // The handler is subscribed before the first Refresh, so the initial load also goes
            // through the selection restore.
            ServiceTypeList.AfterRefresh += ServiceTypeList_AfterRefresh;

            ServiceTypeList.Refresh();
        }

        private void ServiceTypeList_AfterRefresh(AsyncFilterCollection<ServiceType> sender)
        {
            // The selection is captured before ClearSelection so the choice made before the
            // refresh is applied again afterwards.
            var selected = SelectedServiceType;
            ServiceTypeSelectionList.ClearSelection();
            SelectedServiceType = selected;
        }

        public AsyncFilterCollection<ServiceType> ServiceTypeList
        {
            get { return (AsyncFilterCollection<ServiceType>)GetValue(ServiceTypeListProperty); }
            set { SetValue(ServiceTypeListProperty, value); }
        }

        public static readonly DependencyProperty ServiceTypeListProperty =
                DependencyProperty.Register("ServiceTypeList", typeof(AsyncFilterCollection<ServiceType>), typeof(NewServiceTaskWindow), new PropertyMetadata(null));


        public ServiceType SelectedServiceType
        {
            get { return (ServiceType)GetValue(SelectedServiceTypeProperty); }
            set
            {
                SetValue(SelectedServiceTypeProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedServiceTypeProperty =
                DependencyProperty.Register("SelectedServiceType", typeof(ServiceType), typeof(NewServiceTaskWindow), new PropertyMetadata(null));




        #region SearchBox
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public static readonly DependencyProperty SearchTextProperty =
                DependencyProperty.Register("SearchText", typeof(string), typeof(NewServiceTaskWindow), new PropertyMetadata(null, SearchTextChangedStatic));

        /// <summary>
        /// Dependency property callbacks must be static, so this one casts the owner and forwards
        /// to the instance method.
        /// </summary>
        static void SearchTextChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NewServiceTaskWindow sender = (NewServiceTaskWindow)d;
            sender.SearchTextChanged();
        }

        string _SearchText;
        private async void SearchTextChanged()
        {
            // The filter reads this plain-field snapshot instead of the dependency property.
            _SearchText = SearchText;
            // The null check covers SearchText being set before the constructor assigns
            // ServiceTypeList, for example during InitializeComponent.
            if (ServiceTypeList != null) await ServiceTypeList.Refresh();
        }

        bool ServiceFilter(object item)
        {
            ServiceType type = item as ServiceType;

            return type != null && ServiceCurrentlyShown(type);
        }

        public bool ServiceCurrentlyShown(ServiceType type)
        {
            if (type == null) return false;

            // A local copy keeps a single search value for the whole evaluation of this item.
            var _searchText = this._SearchText;

            // A null, empty or whitespace-only search shows every service type.
            if (string.IsNullOrWhiteSpace(_searchText)) return true;

            // The row's values are joined with spaces, so values "Repair" and "2h" become "Repair
            // 2h", and that string is compared with the search text.
            string allValues = string.Join(" ", ServiceTypeSelectionList.GetRowValues(type));

            return Common.SearchCompare(_searchText, allValues);
        }

        #endregion

        #region Events

        private void BSaveNewTask_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            DialogResult = true;
        }

        private void BCancelNewTask_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection first ensures a caller that reads SelectedServiceType after a
            // cancel gets null.
            SelectedServiceType = null;
            DialogResult = false;
        }

        private void ServiceTypeSelectionList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with nothing selected is ignored and the dialog stays open.
            if (SelectedServiceType != null) DialogResult = true;
        }

        private void MI_CopyAll_Click(object sender, RoutedEventArgs e)
        {
            ServiceTypeSelectionList.CopyAll();
        }

        private void MI_CopySelected_Click(object sender, RoutedEventArgs e)
        {
            ServiceTypeSelectionList.CopySelected();
        }

        #endregion
    }
}
