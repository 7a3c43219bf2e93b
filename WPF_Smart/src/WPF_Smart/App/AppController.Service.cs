using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.Client;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Service: creating service tasks and taking them through their steps (start, stop, finish,
    /// close, reopen). Every step stores the task on the server and answers the stored task, or
    /// null (after a message) when the server refused it.
    /// </summary>
    public partial class AppController
    {
        #region new tasks
        /// <summary>
        /// Creates and stores a task of the service type for the asset: the type's default form
        /// and its triggers, each started from its source (creation time, constant or the asset's
        /// attribute). With show the task is shown in the service overview.
        /// </summary>
        public ServiceTask NewServiceTask(ServiceType type, Asset asset, bool show = false)
        {
            if (type == null || asset == null)
                return null;
            ServiceTask task = CreateTask(Model.Instance.Client, type, asset);
            if (task != null && show)
                Model.Instance.GoToService(task);
            return task;
        }

        /// <summary>
        /// Creates the tasks of the asset type's service plan the asset has none of yet; intern
        /// goes past the data cache (imports). Answers the number of tasks created.
        /// </summary>
        public int FillServicePlan(Asset asset, bool intern)
        {
            if (asset == null || asset.AssetType == null || asset.AssetType.ServicePlan == null)
                return 0;
            SmartDispoClientProxy client = intern ? Model.Instance.DataCache.InternalClient : Model.Instance.Client;
            List<ServiceTask> tasks = client.GetServiceTasks(asset.AssetID) ?? new List<ServiceTask>();
            int count = 0;
            foreach (AssetType_Serviceplan plan in asset.AssetType.ServicePlan)
            {
                if (tasks.Any(t => t.ServiceTypeID == plan.ServiceTypeID))
                    continue;
                ServiceType type = client.GetServiceType(plan.ServiceTypeID, true);
                if (type != null && CreateTask(client, type, asset) != null)
                    count++;
            }
            return count;
        }

        private ServiceTask CreateTask(SmartDispoClientProxy client, ServiceType type, Asset asset)
        {
            ServiceType full = client.GetServiceType(type.ServiceTypeID, true) ?? type;
            ServiceTask task = new ServiceTask()
            {
                ServiceTypeID = full.ServiceTypeID,
                AssetID = asset.AssetID,
                Name = full.Name,
                Description = full.Description
            };
            if (full.Forms != null && full.Forms.Count > 0)
                task.Form = (full.Forms.FirstOrDefault(f => f.IsDefault) ?? full.Forms[0]).FormID;
            if (full.Conditions != null)
            {
                foreach (ServiceType_Condition condition in full.Conditions)
                {
                    ServiceTask_Condition taskCondition = new ServiceTask_Condition()
                    {
                        ServiceTypeConditionID = condition.ServiceTypeConditionID,
                        ConditionType = condition.ConditionType,
                        CurrentAttributeTypeID = condition.CurrentAttributeTypeID
                    };
                    switch (condition.SourceType)
                    {
                        case ConditionSourceType.csCreatedAt:
                            taskCondition.BaseDate = DateTime.UtcNow;
                            break;
                        case ConditionSourceType.csConstant:
                            taskCondition.BaseDate = condition.BaseConstDate;
                            taskCondition.BaseValue = condition.BaseConstValue;
                            break;
                        case ConditionSourceType.csAttribute:
                            ElneRel.SmartDispo.BusinessObjects.Attribute value = condition.BaseAttributeTypeID.HasValue ? asset.GetAttribute(condition.BaseAttributeTypeID.Value) : null;
                            if (value != null)
                            {
                                taskCondition.BaseDate = value.DateTimeAttribute;
                                taskCondition.BaseValue = value.ValueAsDouble;
                            }
                            break;
                    }
                    task.Conditions.Add(taskCondition);
                }
            }
            task.State = StateOf(task);
            ServiceTask created = client.CreateServiceTask(task);
            if (created == null)
                MessageBox.Show(client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            return created;
        }

        /// <summary>
        /// The state of a task that is not being worked on: exceeded when a trigger reached its
        /// target, else the date state of its appointment, raised to warning when a trigger passed
        /// its threshold; OK without either.
        /// </summary>
        private static ServiceStates StateOf(ServiceTask task)
        {
            DateTime now = DateTime.UtcNow;
            ServiceStates state = ServiceStates.ssOK;
            if (task.ServiceDate.HasValue)
                state = task.ServiceDate.Value < now ? ServiceStates.ssAfterDate : ServiceStates.ssBeforeDate;
            task.SetConditionsServiceTask();
            foreach (ServiceTask_Condition condition in task.Conditions)
            {
                if (condition.TargetDate.HasValue && condition.TargetDate.Value <= now)
                    return ServiceStates.ssExceeded;
                if (condition.ThresholdDate.HasValue && condition.ThresholdDate.Value <= now && state < ServiceStates.ssWarning)
                    state = ServiceStates.ssWarning;
            }
            return state;
        }
        #endregion

        #region steps of a task
        public ServiceTask StartServiceTask(ServiceTask task)
        {
            return ChangeServiceTask(task, t =>
            {
                t.ServiceStarted = DateTime.UtcNow;
                t.StartedBy = Model.Instance.CurrentUser.UserID;
                t.State = ServiceStates.ssServiceInProgress;
            });
        }

        /// <summary>
        /// Cancels the work on the task.
        /// </summary>
        public ServiceTask StopServiceTask(ServiceTask task)
        {
            return ChangeServiceTask(task, t =>
            {
                t.ServiceStarted = null;
                t.StartedBy = null;
                t.State = StateOf(t);
            });
        }

        /// <summary>
        /// Marks the work as done by the current user.
        /// </summary>
        public ServiceTask FinishServiceTask(ServiceTask task)
        {
            return ChangeServiceTask(task, t =>
            {
                t.FinalDate = DateTime.UtcNow;
                t.FinalUserID = Model.Instance.CurrentUser.UserID;
            });
        }

        /// <summary>
        /// Closes the task; a repeating task gets its next one, a type with a successor a task of
        /// that type.
        /// </summary>
        public ServiceTask CloseServiceTask(ServiceTask task)
        {
            ServiceTask closed = ChangeServiceTask(task, t =>
            {
                t.Result = 1;
                if (!t.FinalDate.HasValue)
                {
                    t.FinalDate = DateTime.UtcNow;
                    t.FinalUserID = Model.Instance.CurrentUser.UserID;
                }
                t.State = ServiceStates.ssNoServices;
            });
            if (closed != null && closed.Asset != null && closed.ServiceType != null)
            {
                if (closed.IsRepeating)
                    NewServiceTask(closed.ServiceType, closed.Asset);
                if (closed.ServiceType.SuccessorID.HasValue)
                    NewServiceTask(Model.Instance.ServiceTypeList.Get(closed.ServiceType.SuccessorID.Value), closed.Asset);
            }
            return closed;
        }

        public ServiceTask ReopenServiceTask(ServiceTask task)
        {
            return ChangeServiceTask(task, t =>
            {
                t.Result = null;
                t.FinalDate = null;
                t.FinalUserID = null;
                t.State = t.ServiceStarted.HasValue ? ServiceStates.ssServiceInProgress : StateOf(t);
            });
        }

        /// <summary>
        /// Changes the stored task and stores it; the selected task follows.
        /// </summary>
        private ServiceTask ChangeServiceTask(ServiceTask task, Action<ServiceTask> change)
        {
            if (task == null)
                return null;
            ServiceTask stored = Model.Instance.Client.GetServiceTask(task.ServiceTaskID);
            ServiceClient.UpdateServiceTaskResult result = null;
            if (stored != null)
            {
                change(stored);
                result = Model.Instance.Client.UpdateServiceTask(stored);
            }
            if (result == null)
            {
                MessageBox.Show(Model.Instance.Client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            if (Model.Instance.SelectedServiceTask != null && Model.Instance.SelectedServiceTask.ServiceTaskID == result.ServiceTask.ServiceTaskID)
                Model.Instance.SelectedServiceTask = result.ServiceTask;
            return result.ServiceTask;
        }
        #endregion

        /// <summary>
        /// Shows the service tasks of the asset.
        /// </summary>
        public void GoToServices(Asset asset)
        {
            if (Model.Instance.MainWindow.OpenTab("ServicesPerAssetTab"))
                Model.Instance.MainWindow.ServicePerAssetTab.CurrentAsset = asset;
        }
    }
}
