using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Service: service types, the service tasks of all assets and the task the service pages
    /// show.
    /// </summary>
    public partial class Model
    {
        #region service types
        public EntityCollection<ServiceType> ServiceTypeList { get { return DataModel.Instance.ServiceTypeList; } }

        public ServiceType SelectedServiceType
        {
            get { return DataModel.Instance.SelectedServiceType; }
            set
            {
                DataModel.Instance.SelectedServiceType = value;
                OnPropertyChanged(nameof(SelectedServiceType));
            }
        }

        public List<ServiceKinds> ServiceKindList
        {
            get { return Enum.GetValues(typeof(ServiceKinds)).Cast<ServiceKinds>().ToList(); }
        }

        /// <summary>
        /// The forms a service type can ask for: the forms made for service tasks, by name.
        /// </summary>
        public List<Form> ServiceFormList
        {
            get { return DataModel.Instance.FormList.Where(f => f.FormEntityType == EntityTypes.etServiceTask).OrderBy(f => f.Name).ToList(); }
        }
        #endregion

        #region service tasks
        private EntityCollection<ServiceTask> _allServiceTasks;
        private EntityCollection<ServiceTask> _closedServiceTasks;
        private ServiceTask _selectedServiceTask;

        /// <summary>
        /// The service tasks of all assets, kept current by the data cache; each change is
        /// announced as a change of AllServiceTasks.
        /// </summary>
        public EntityCollection<ServiceTask> AllServiceTasks
        {
            get
            {
                if (_allServiceTasks == null)
                {
                    _allServiceTasks = new EntityCollection<ServiceTask>(DataModel.Instance.DataCache);
                    _allServiceTasks.CollectionChanged += AllServiceTasks_CollectionChanged;
                }
                return _allServiceTasks;
            }
        }

        private void AllServiceTasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AllServiceTasks));
        }

        /// <summary>
        /// The closed service tasks (those with a result).
        /// </summary>
        public EntityCollection<ServiceTask> ClosedServiceTasks
        {
            get
            {
                if (_closedServiceTasks == null)
                    _closedServiceTasks = new EntityCollection<ServiceTask>(DataModel.Instance.DataCache, t => t.Result.HasValue);
                return _closedServiceTasks;
            }
        }

        /// <summary>
        /// The task the service pages have selected and the service panel shows.
        /// </summary>
        public ServiceTask SelectedServiceTask
        {
            get { return _selectedServiceTask; }
            set
            {
                _selectedServiceTask = value;
                OnPropertyChanged(nameof(SelectedServiceTask));
            }
        }

        /// <summary>
        /// Sets the service state of the task's asset to the highest state of its open tasks,
        /// ssNoServices when it has none, and stores the asset.
        /// </summary>
        public void UpdateAssetOfTask(ServiceTask task)
        {
            Asset asset = task == null ? null : task.Asset;
            if (asset == null)
                return;
            List<ServiceTask> tasks = Client.GetServiceTasks(task.AssetID, true) ?? new List<ServiceTask>();
            ServiceStates state = tasks.Count == 0 ? ServiceStates.ssNoServices : tasks.Max(t => t.State);
            if (asset.ServiceState != state)
            {
                asset.ServiceState = state;
                Client.UpdateAsset(asset);
            }
        }

        /// <summary>
        /// Shows the task in the service overview.
        /// </summary>
        public void GoToService(ServiceTask task)
        {
            if (task == null)
                return;
            SelectedServiceTask = task;
            if (MainWindow.OpenTab("ServiceOverviewTabTab"))
                MainWindow.ServiceOverviewTab.ShowTask(task);
        }
        #endregion
    }
}
