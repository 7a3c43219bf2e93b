/*
 * A dialog for choosing which table columns are shown. It lists every column in the view model's
 * AllColumns through a filtered collection view, with a search box to narrow it. On load, and
 * again on reset, it marks each column Enabled by matching titles against a reference set and
 * copies it into Columns. The Enabled flags are set on the view model's own column objects. The
 * buttons only set DialogResult and leave reading the choice to the caller.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für TableControlColumns.xaml
    /// </summary>
    public partial class TableControlColumns : Window
    {
        private TableControlViewModel viewmodel;
        /// <summary>
        /// Filtered wrapper over viewmodel.AllColumns; the list binds to this, not to Columns.
        /// </summary>
        private CollectionView view;

        private ObservableCollection<TableControlElement> _columns = 
            new ObservableCollection<TableControlElement>();

        public TableControlColumns( TableControlViewModel viewModel )
        {
            this.viewmodel = viewModel;
            DataContext = viewmodel;
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            lvColumns.Focus();
            view = (CollectionView)new CollectionViewSource { Source = viewmodel.AllColumns }.View;
            lvColumns.ItemsSource = view;
            // The filter is attached after binding and is re-evaluated only when Refresh is
            // called.
            view.Filter = Filter;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A column counts as enabled when any currently shown column has the same Title, e.g.
            // shown {Name} makes Name true and every other title false. Columns is not cleared
            // here, so each run appends.
            foreach( var x in viewmodel.AllColumns )
            {
                bool bFound = false;
                foreach( var y in viewmodel.Columns )
                {
                    if ( y.Title == x.Title )
                        bFound = true;
                }
                x.Enabled = bFound;
                Columns.Add(x);
            }
        }

        /// <summary>
        /// Keeps a column whose Title contains the search text, ignoring case: "NA" becomes "na"
        /// and matches "Name". Empty text keeps every column; null or other objects are dropped.
        /// </summary>
        private bool Filter(object obj)
        {
            if (obj != null)
            {
                if (obj is TableControlElement)
                {
                    TableControlElement item = obj as TableControlElement;
                    var search = FilterBox.Text.ToLower();

                    if (string.IsNullOrEmpty(search))
                        return true;
                    else
                    {
                        if (item.Title.ToLower().IndexOf(search) >= 0)
                            return true;
                    }
                }
            }
            return false;
        }

        private void ButtonClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Setting the text raises TextChanged, which refreshes the view and shows all columns
            // again.
            if (FilterBox != null)
                FilterBox.Text = "";
        }

        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            view.Refresh();
        }

        public ObservableCollection<TableControlElement> Columns
        {
            get { return _columns; }
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            // With ShowDialog, setting DialogResult closes the window and returns this value to
            // the caller.
            this.DialogResult = true;
        }

        private void btAbort_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btReset_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds Columns like Window_Loaded, but matches titles against the five built-in
            // default columns instead of the view model's current ones.
            Columns.Clear();

            Collection<TableControlElement> standardColumns = new Collection<TableControlElement>();
            standardColumns.Add(new TableControlElement(TableControlElement.TableControlElementType.TCET_ERP, -1));
            standardColumns.Add(new TableControlElement(TableControlElement.TableControlElementType.TCET_Name, -1));
            standardColumns.Add(new TableControlElement(TableControlElement.TableControlElementType.TCET_Manufacturer, -1));
            standardColumns.Add(new TableControlElement(TableControlElement.TableControlElementType.TCET_Type, -1));
            standardColumns.Add(new TableControlElement(TableControlElement.TableControlElementType.TCET_Attribute, 1));
            foreach ( var x in viewmodel.AllColumns )
            {
                bool bFound = false;
                foreach ( var y in standardColumns )
                {
                    if ( y.Title == x.Title )
                        bFound = true;
                }
                x.Enabled = bFound;
                Columns.Add(x);
            }
        }
    }
}
