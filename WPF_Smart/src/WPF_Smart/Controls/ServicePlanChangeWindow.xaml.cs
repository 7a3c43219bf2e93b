/*
 * Lets the user move a set of asset types from an old to a new list of service types, previews the
 * effect on every asset of those types, and applies it. Setting CurrentTypes runs CreateDivLists,
 * which splits OldList and NewList into types to delete and types to add. It then looks up each
 * matching asset's service tasks and fills ActionList with one add, overwrite or delete row per
 * asset and type. OldList and NewList must therefore be set before CurrentTypes, because only
 * CurrentTypes has a change callback. The update button applies the checked rows, rewrites each
 * asset type's service plan, reports the counts and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    public partial class ServicePlanChangeWindow : Window
    {
        #region Constructors
        public ServicePlanChangeWindow()
        {
            InitializeComponent();
            // While ApplyChanged runs the window is disabled, so this handler refuses to close it
            // until processing finishes and IsEnabled is restored.
            Closing += (s, e) =>
            {
                e.Cancel = !this.IsEnabled;
            };
        }
        #endregion

        #region Properties

        public List<AssetType> CurrentTypes
        {
            get { return (List<AssetType>)GetValue(CurrentTypesProperty); }
            set { SetValue(CurrentTypesProperty, value); }
        }

        /// <summary>
        /// Assigning this property rebuilds the diff lists and ActionList from scratch, so any row
        /// choices made before are discarded.
        /// </summary>
        public static readonly DependencyProperty CurrentTypesProperty = DependencyProperty.Register("CurrentTypes", typeof(List<AssetType>), typeof(ServicePlanChangeWindow), new PropertyMetadata(null, TypeChanged));
        /// <summary>
        /// Service types in NewList whose ID is not in OldList, fetched again from the server by
        /// ID.
        /// </summary>
        private List<ServiceType> ToAddList;
        /// <summary>
        /// Service types in OldList whose ID is not in NewList; these are the OldList objects
        /// themselves.
        /// </summary>
        private List<ServiceType> ToDelList;
        /// <summary>
        /// IDs of CurrentTypes, used for constant-time asset filtering.
        /// </summary>
        private HashSet<Int64> TypeHash;

        private static void TypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServicePlanChangeWindow)d).TypeChangedInternal();
        }
        /// <summary>
        /// Builds the per-asset preview: one server call per matching asset, then one row per type
        /// to add, and one row per type to delete that the asset actually has.
        /// </summary>
        private void TypeChangedInternal()
        {
            TypeHash = new HashSet<Int64>();
            foreach (AssetType at in CurrentTypes)
            {
                TypeHash.Add(at.AssetTypeID);
            }
            CreateDivLists();
            // Archived assets and assets without an asset type never get rows.
            foreach (Asset a in Model.Instance.AssetList)
            {
                if (a.IsArchived == false && a.AssetType != null)
                {
                    if (TypeHash.Contains(a.AssetType.AssetTypeID))
                    {
                        // A null reply is treated like an asset with no tasks, so every type to
                        // add becomes a plain addition.
                        List<ServiceTask> sts = Model.Instance.Client.GetServiceTasks(a.AssetID);
                        if (sts == null)
                        {
                            sts = new List<ServiceTask>();
                        }
                        // Example: an asset has tasks of types 5 and 7 and ToAddList holds 5 and
                        // 9. Type 5 gives an Overwrite row carrying that task's ID, and type 9
                        // gives an Addition row.
                        foreach (ServiceType st in ToAddList)
                        {
                            bool foundit = false;
                            Int64? tid = null;
                            foreach (ServiceTask sti in sts)
                            {
                                if (sti.ServiceTypeID == st.ServiceTypeID)
                                {
                                    foundit = true;
                                    tid = sti.ServiceTaskID;
                                    break;
                                }
                            }
                            // Entries of ToAddList can be null when the server lookup returned
                            // nothing; those produce no row.
                            if (a != null && st != null)
                            {
                                InternalChangeAction ica = new InternalChangeAction { Asset = a, ServiceType = st };
                                if (foundit == false)
                                {
                                    ica.Addition = true;
                                    ica.ActionDescription = (string)FindResource("Add");
                                }
                                else
                                {
                                    ica.Overwrite = true;
                                    ica.OldTaskID = tid;
                                    ica.ActionDescription = (string)FindResource("Overwrite");
                                }
                                ActionList.Add(ica);
                            }
                        }
                        // An asset with no tasks cannot lose any, so the delete pass is skipped
                        // for it.
                        if (sts.Count > 0)
                        {
                            foreach (ServiceType st in ToDelList)
                            {
                                bool foundit = false;
                                Int64? tid = null;
                                // Only the first task of a matching type is recorded. If an asset
                                // holds two tasks of the same type, one delete row removes only
                                // one of them.
                                foreach (ServiceTask sti in sts)
                                {
                                    if (sti.ServiceTypeID == st.ServiceTypeID)
                                    {
                                        foundit = true;
                                        tid = sti.ServiceTaskID;
                                        break;
                                    }
                                }
                                // Assets lacking a task of the removed type get no delete row.
                                if (foundit)
                                {
                                    InternalChangeAction ica = new InternalChangeAction 
                                    { 
                                        Asset = a, 
                                        ServiceType = st, 
                                        OldTaskID = tid , 
                                        Deleteit = true,
                                        ActionDescription = (string)FindResource("Delete")
                                    };

                                    ActionList.Add(ica);
                                }
                            }

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Null lists are replaced with empty ones, written back through the dependency properties.
        /// Types are matched by ServiceTypeID in nested loops. Example: Old {1,2} and New {2,3}
        /// give ToDelList {1} and ToAddList {3}, and type 2 produces no rows.
        /// </summary>
        private void CreateDivLists()
        {
            if (OldList == null)
            {
                OldList = new List<ServiceType>();
            }
            if (NewList == null)
            {
                NewList = new List<ServiceType>();
            }
            // A fresh collection is created on every rebuild, so rows never carry over from
            // earlier CurrentTypes.
            ActionList = new ObservableCollection<InternalChangeAction>();

            ToDelList = new List<ServiceType>();

            foreach (ServiceType st in OldList)
            {
                bool foundit = false;
                foreach (ServiceType std in NewList)
                {
                    if (std.ServiceTypeID == st.ServiceTypeID)
                    {
                        foundit = true;
                        break;
                    }
                }
                if (foundit == false)
                {
                    ToDelList.Add(st);
                }
            }

            ToAddList = new List<ServiceType>();
            foreach (ServiceType st in NewList)
            {
                bool foundit = false;
                foreach (ServiceType std in OldList)
                {
                    if (std.ServiceTypeID == st.ServiceTypeID)
                    {
                        foundit = true;
                        break;
                    }
                }
                if (foundit == false)
                {
                    // Each added type costs one server call here.
                    ToAddList.Add(Model.Instance.Client.GetServiceType(st.ServiceTypeID));
                }
            }
        }

        public List<ServiceType> OldList
        {
            get { return (List<ServiceType>)GetValue(OldListProperty); }
            set { SetValue(OldListProperty, value); }
        }
        public List<ServiceType> NewList
        {
            get { return (List<ServiceType>)GetValue(NewListProperty); }
            set { SetValue(NewListProperty, value); }
        }
        /// <summary>
        /// The preview rows. Their DoIt flag decides per row whether ApplyChanged acts on it.
        /// </summary>
        public ObservableCollection<InternalChangeAction> ActionList
        {
            get { return (ObservableCollection<InternalChangeAction>)GetValue(ActionListProperty); }
            set { SetValue(ActionListProperty, value); }
        }

        public static readonly DependencyProperty OldListProperty = DependencyProperty.Register("OldList", typeof(List<ServiceType>), typeof(ServicePlanChangeWindow), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty NewListProperty = DependencyProperty.Register("NewList", typeof(List<ServiceType>), typeof(ServicePlanChangeWindow), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty ActionListProperty = DependencyProperty.Register("ActionList", typeof(ObservableCollection<InternalChangeAction>), typeof(ServicePlanChangeWindow), new PropertyMetadata((PropertyChangedCallback)null));

        #endregion
        #region Data

        /// <summary>
        /// Counters for the result message. They start at zero with the window and are only ever
        /// incremented.
        /// </summary>
        int deleted, added, overwritten, error;
        #endregion

        /// <summary>
        /// Checks NewList before use. Null entries are ignored. The first entry with ID 0 shows the
        /// NoType warning and returns false, and the first repeated ID shows DoubleType. Example:
        /// IDs 4, 6, 4 pass the first two entries and fail on the third.
        /// </summary>
        public bool ListOK()
        {
            HashSet<Int64> stcheck = new HashSet<Int64>();
            foreach (ServiceType st in NewList)
            {
                if (st != null)
                {
                    if (st.ServiceTypeID == 0)
                    {
                        MessageBox.Show((string)FindResource("NoType"), (string)FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    if (stcheck.Contains(st.ServiceTypeID))
                    {
                        MessageBox.Show((string)FindResource("DoubleType"), (string)FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    stcheck.Add(st.ServiceTypeID);
                }
            }
            return true;
        }

        private async void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            await ApplyChanged();
        }
        /// <summary>
        /// Order matters: the window is disabled, the waiting indicator shown and the data cache
        /// blocked before any server work. The finally block unblocks the cache even if a call
        /// throws.
        /// </summary>
        private async System.Threading.Tasks.Task ApplyChanged()
        {
            this.IsEnabled = false;
            Model.Instance.setWaiting((string)FindResource("Wait"));
            Model.Instance.DataCache.Block();

            try
            {
                foreach (InternalChangeAction ica in ActionList)
                {
                    // Each row, including unchecked ones, waits 80 ms first, so 50 rows take at
                    // least 4 seconds.
                    await Task.Delay(80);
                    // Unchecked rows are neither applied nor counted.
                    if (ica.DoIt)
                    {
                        bool ok = true;
                        if (ica.Deleteit)
                        {
                            // A delete counts as an error when there is no old task ID, the task
                            // no longer exists on the server or the server refuses the delete.
                            ok = false;
                            if (ica.OldTaskID != null)
                            {
                                ServiceTask st = await Model.Instance.Client.GetServiceTaskAsync2(ica.OldTaskID.Value);
                                if (st != null)
                                {
                                    ok = await Model.Instance.Client.DeleteServiceTaskAsync2(st);
                                }
                            }
                            if (ok)
                            {
                                this.deleted++;
                            }
                            else
                            {
                                this.error++;
                            }
                        }
                        else
                        {
                            // A row with none of the three flags set is counted as an error.
                            if (ica.Addition || ica.Overwrite)
                            {
                                if (ica.Addition)
                                {
                                    ServiceType st = ica.ServiceType;
                                    if (st != null)
                                    {
                                        // The result of NewServiceTask is not inspected, so the
                                        // addition counts as successful once the call returns.
                                        Model.Instance.Controller.NewServiceTask(st, ica.Asset);
                                        this.added++;
                                    }
                                    else
                                    {
                                        this.error++;
                                    }
                                }
                                else
                                {
                                    // An overwrite recreates the task only after the old one has
                                    // been found and deleted. If the old task is missing or its
                                    // delete fails, nothing is created and the row counts as an
                                    // error.
                                    ok = false;
                                    if (ica.OldTaskID != null)
                                    {
                                        ServiceTask st = await Model.Instance.Client.GetServiceTaskAsync2(ica.OldTaskID.Value);
                                        if (st != null)
                                        {
                                            ok = await Model.Instance.Client.DeleteServiceTaskAsync2(st);
                                        }
                                    }
                                    if (ok)
                                    {
                                        ServiceType st = ica.ServiceType;
                                        if (st != null)
                                        {
                                            // The replacement task is built from the service type
                                            // freshly fetched in CreateDivLists, not from the
                                            // deleted task.
                                            Model.Instance.Controller.NewServiceTask(st, ica.Asset);
                                            this.overwritten++;
                                        }
                                        else
                                        {
                                            this.error++;
                                        }
                                    }
                                    else
                                    {
                                        this.error++;
                                    }
                                }
                            }
                            else
                            {
                                this.error++;
                            }
                        }
                    }
                }

                // The service plans are rewritten after all rows, even when some failed or were
                // unchecked, because this works from ToDelList and ToAddList rather than from the
                // rows.
                await ApplyChangesToType();
            }
            finally
            {
                Model.Instance.DataCache.Unblock();
            }

            Model.Instance.Finished();
            // Format arguments are, in order: total successes, errors, additions, deletions,
            // overwrites. Any error switches the icon to a warning.
            MessageBox.Show(string.Format((string)FindResource("Results"), this.deleted + this.added + this.overwritten, this.error, this.added, this.deleted, this.overwritten), (string)FindResource("Result"), MessageBoxButton.OK, (this.error > 0) ? MessageBoxImage.Warning : MessageBoxImage.Information);
            this.IsEnabled = true;
            // Setting DialogResult closes the window and returns true to the caller of ShowDialog.
            this.DialogResult = true;
        }

        /// <summary>
        /// For each asset type, drops the plan entry of every removed type, adds an entry for every
        /// added type not yet in the plan, and then sends one awaited update per asset type, one
        /// after another.
        /// </summary>
        public async Task ApplyChangesToType()
        {
            foreach (AssetType atd in CurrentTypes)
            {
                foreach (ServiceType st in ToDelList)
                {
                    // Find returns only the first match, so a plan holding the same type twice
                    // keeps one entry.
                    AssetType_Serviceplan std = atd.ServicePlan.Find(x => x.ServiceTypeID == st.ServiceTypeID);
                    if (std != null)
                    {
                        atd.ServicePlan.Remove(std);
                    }
                }
                foreach (ServiceType st in ToAddList)
                {
                    AssetType_Serviceplan std = atd.ServicePlan.Find(x => x.ServiceTypeID == st.ServiceTypeID);
                    // The existence check keeps a second run from adding duplicate plan entries.
                    if (std == null)
                    {
                        AssetType_Serviceplan newplan = new AssetType_Serviceplan { AssetTypeID = atd.AssetTypeID, ServiceTypeID = st.ServiceTypeID };
                        atd.ServicePlan.Add(newplan);
                    }
                }

                await Model.Instance.Client.UpdateAssetTypeAsync2(atd);
            }
        }

        /// <summary>
        /// Closing with DialogResult false leaves the server untouched, since nothing is applied
        /// before the update button.
        /// </summary>
        private void BCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }

    /// <summary>
    /// One preview row. TypeChangedInternal sets exactly one of Addition, Overwrite or Deleteit.
    /// DoIt starts true, so every row is applied unless it is cleared.
    /// </summary>
    public class InternalChangeAction
    {
        public InternalChangeAction()
        {
            this.DoIt = true;
            this.Deleteit = false;
            this.Overwrite = false;
            this.Addition = false;
            this.OldTaskID = null;
        }

        public bool DoIt { get; set; }
        public Asset Asset { get; set; }
        public ServiceType ServiceType{ get; set; }
        public bool Deleteit { get; set; }
        public bool Overwrite { get; set; }
        public bool Addition { get; set; }
        /// <summary>
        /// Set for overwrite and delete rows to the existing task's ID, and left null for
        /// additions.
        /// </summary>
        public Int64? OldTaskID { get; set; }
        public string ActionDescription { get; set; }
    }

    /// <summary>
    /// Plain holder pairing a service type with two integer counts.
    /// </summary>
    public class PlanElements
    {
        public ServiceType plan { get; set; }
        public int numtypes { get; set; }
        public int numassets { get; set; }
    }
}
