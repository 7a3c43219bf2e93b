/*
 * Forwards each personnel, crew, shift, enumeration, service report, inventory, lock and
 * configuration request to the server by naming an operation and handing its arguments, in order,
 * to Invoke or InvokeAsync. Invoke posts those arguments to call/<op> and casts the reply's result
 * to the requested type, so the order and types of each wrapper's arguments must match what that
 * server operation expects. A failed call does not throw: it yields null, false or the default,
 * and leaves its code and text in LastError_Status and LastError_Message, which every call on one
 * proxy overwrites. The Async forms run the same Invoke on a pool thread through Task.Run, so
 * their task completes normally even when the call fails.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// The calls of personnel planning, service reports, inventories, locks and configuration.
    /// </summary>
    public partial class SmartDispoClientProxy
    {
        #region Employee

        /// <summary>
        /// The sync and async forms send the same GetEmployee operation with the same arguments;
        /// they differ only in whether the calling thread blocks for the HTTP round trip. full is
        /// passed through unchanged.
        /// </summary>
        public Employee GetEmployee(long id, bool full) => Invoke<Employee>("GetEmployee", id, full);
        public Task<Employee> GetEmployeeAsync(long id, bool full) => InvokeAsync<Employee>("GetEmployee", id, full);
        /// <summary>
        /// The task yields the object the server answers with, or null when the call failed, with
        /// the reason in LastError_Status and LastError_Message.
        /// </summary>
        public Task<Employee> CreateEmployeeAsync(Employee employee) => InvokeAsync<Employee>("CreateEmployee", employee);
        public Employee UpdateEmployee(Employee employee) => Invoke<Employee>("UpdateEmployee", employee);
        public Task<Employee> UpdateEmployeeAsync(Employee employee) => InvokeAsync<Employee>("UpdateEmployee", employee);
        /// <summary>
        /// False covers a server refusal, a reply without a result and a lost connection alike;
        /// only LastError_Status, for example ErrorCodes.NoConnection, tells them apart.
        /// </summary>
        public Task<bool> DeleteEmployeeAsync(Employee employee) => InvokeAsync<bool>("DeleteEmployee", employee);

        #endregion

        #region EmployeeTimestamp

        /// <summary>
        /// from and to are nullable and sent exactly as given, so how a null bound is read is up to
        /// the server. On failure the task yields null rather than an empty list.
        /// </summary>
        public Task<List<EmployeeTimestamp>> GetEmployeeTimestampsAsync(long employeeID, DateTime? from, DateTime? to, SelectLimit limit)
            => InvokeAsync<List<EmployeeTimestamp>>("GetEmployeeTimestamps", employeeID, from, to, limit);
        public Task<EmployeeTimestamp> AddEmployeeTimestampAsync(EmployeeTimestamp timestamp) => InvokeAsync<EmployeeTimestamp>("AddEmployeeTimestamp", timestamp);
        public Task<EmployeeTimestamp> UpdateEmployeeTimestampAsync(EmployeeTimestamp timestamp) => InvokeAsync<EmployeeTimestamp>("UpdateEmployeeTimestamp", timestamp);
        public Task<bool> DeleteEmployeeTimestampAsync(EmployeeTimestamp timestamp) => InvokeAsync<bool>("DeleteEmployeeTimestamp", timestamp);

        #endregion

        #region EmployeeAbsenceTimespan

        public Task<EmployeeAbsenceTimespan> GetEmployeeAbsenceTimespanAsync(long id) => InvokeAsync<EmployeeAbsenceTimespan>("GetEmployeeAbsenceTimespan", id);
        /// <summary>
        /// The whole id list goes out in one call, so a failure gives null for the batch, never a
        /// partial list.
        /// </summary>
        public List<EmployeeAbsenceTimespan> GetEmployeeAbsenceTimespans(List<long> ids) => Invoke<List<EmployeeAbsenceTimespan>>("GetEmployeeAbsenceTimespans", ids);

        /// <summary>
        /// The absences of one employee that reach into from..to.
        /// </summary>
        public Task<List<EmployeeAbsenceTimespan>> GetEmployeeAbsenceTimespansAsync(long employeeID, DateTime? from, DateTime? to, SelectLimit limit)
            => InvokeAsync<List<EmployeeAbsenceTimespan>>("GetEmployeeAbsenceTimespansOfEmployee", employeeID, from, to, limit);

        /// <summary>
        /// The index rows of the absences not ended before since.
        /// </summary>
        public Task<List<EmployeeAbsenceTimespanIndex>> GetEmployeeAbsenceTimespanIndexAsync(DateTime since)
            => InvokeAsync<List<EmployeeAbsenceTimespanIndex>>("GetEmployeeAbsenceTimespanIndex", since);
        public Task<EmployeeAbsenceTimespan> CreateEmployeeAbsenceTimespanAsync(EmployeeAbsenceTimespan timespan) => InvokeAsync<EmployeeAbsenceTimespan>("CreateEmployeeAbsenceTimespan", timespan);
        public Task<EmployeeAbsenceTimespan> UpdateEmployeeAbsenceTimespanAsync(EmployeeAbsenceTimespan timespan) => InvokeAsync<EmployeeAbsenceTimespan>("UpdateEmployeeAbsenceTimespan", timespan);
        /// <summary>
        /// Like the other deletes, a false result must be checked against LastError_Status to learn
        /// why.
        /// </summary>
        public Task<bool> DeleteEmployeeAbsenceTimespanAsync(EmployeeAbsenceTimespan timespan) => InvokeAsync<bool>("DeleteEmployeeAbsenceTimespan", timespan);

        #endregion

        #region EmployeeLocationTimespan

        /// <summary>
        /// full is forwarded to the server unchanged; the async form below sends the identical
        /// operation.
        /// </summary>
        public EmployeeLocationTimespan GetEmployeeLocationTimespan(long id, bool full) => Invoke<EmployeeLocationTimespan>("GetEmployeeLocationTimespan", id, full);
        public Task<EmployeeLocationTimespan> GetEmployeeLocationTimespanAsync(long id, bool full) => InvokeAsync<EmployeeLocationTimespan>("GetEmployeeLocationTimespan", id, full);
        public List<EmployeeLocationTimespan> GetEmployeeLocationTimespans(List<long> ids) => Invoke<List<EmployeeLocationTimespan>>("GetEmployeeLocationTimespans", ids);

        /// <summary>
        /// The index rows of the assignments not ended before since.
        /// </summary>
        public Task<List<EmployeeLocationTimespanIndex>> GetEmployeeLocationTimespanIndexAsync(DateTime since)
            => InvokeAsync<List<EmployeeLocationTimespanIndex>>("GetEmployeeLocationTimespanIndex", since);

        /// <summary>
        /// Fails with ErrorCodes.OverlappingTimespans when the employee is already booked then.
        /// </summary>
        public Task<EmployeeLocationTimespan> CreateEmployeeLocationTimespanAsync(EmployeeLocationTimespan timespan) => InvokeAsync<EmployeeLocationTimespan>("CreateEmployeeLocationTimespan", timespan);
        /// <summary>
        /// A rejected update shows only as a null result with its code in LastError_Status, because
        /// Invoke catches every exception.
        /// </summary>
        public Task<EmployeeLocationTimespan> UpdateEmployeeLocationTimespanAsync(EmployeeLocationTimespan timespan) => InvokeAsync<EmployeeLocationTimespan>("UpdateEmployeeLocationTimespan", timespan);

        #endregion

        #region Crew, CrewLocationTimespan

        public Crew GetCrew(long id, bool full) => Invoke<Crew>("GetCrew", id, full);
        public Task<Crew> GetCrewAsync(long id, bool full) => InvokeAsync<Crew>("GetCrew", id, full);
        public Task<Crew> CreateCrewAsync(Crew crew) => InvokeAsync<Crew>("CreateCrew", crew);
        public Task<Crew> UpdateCrewAsync(Crew crew) => InvokeAsync<Crew>("UpdateCrew", crew);
        /// <summary>
        /// Returns false rather than throwing when the server refuses or cannot be reached.
        /// </summary>
        public Task<bool> DeleteCrewAsync(Crew crew) => InvokeAsync<bool>("DeleteCrew", crew);

        /// <summary>
        /// Fails with ErrorCodes.OverlappingTimespans (-514) when the crew is already booked then.
        /// </summary>
        public Task<CrewLocationTimespan> CreateCrewLocationTimespanAsync(CrewLocationTimespan timespan) => InvokeAsync<CrewLocationTimespan>("CreateCrewLocationTimespan", timespan);
        /// <summary>
        /// Yields null on any failure; the caller reads LastError_Status for the reason.
        /// </summary>
        public Task<CrewLocationTimespan> UpdateCrewLocationTimespanAsync(CrewLocationTimespan timespan) => InvokeAsync<CrewLocationTimespan>("UpdateCrewLocationTimespan", timespan);

        #endregion

        #region WorkTimeShift, Enumerations

        /// <summary>
        /// The WorkTimeShift calls have no async forms, so each blocks its caller for the full HTTP
        /// round trip.
        /// </summary>
        public WorkTimeShift GetWorkTimeShift(long id) => Invoke<WorkTimeShift>("GetWorkTimeShift", id);
        public WorkTimeShift CreateWorkTimeShift(WorkTimeShift shift) => Invoke<WorkTimeShift>("CreateWorkTimeShift", shift);
        public WorkTimeShift UpdateWorkTimeShift(WorkTimeShift shift) => Invoke<WorkTimeShift>("UpdateWorkTimeShift", shift);
        /// <summary>
        /// The method names are singular, but the operations sent are GetEnumerations,
        /// CreateEnumerations and UpdateEnumerations; the op string, not the method name, must
        /// match the server.
        /// </summary>
        public Task<Enumerations> GetEnumerationAsync(long enumerationID, bool full) => InvokeAsync<Enumerations>("GetEnumerations", enumerationID, full);
        public Task<Enumerations> CreateEnumerationAsync(Enumerations enumeration) => InvokeAsync<Enumerations>("CreateEnumerations", enumeration);
        public Task<Enumerations> UpdateEnumerationAsync(Enumerations enumeration) => InvokeAsync<Enumerations>("UpdateEnumerations", enumeration);

        #endregion

        #region ServiceReport

        public ServiceReport GetServiceReport(long id) => Invoke<ServiceReport>("GetServiceReport", id);
        /// <summary>
        /// Takes no arguments, so an empty argument array is posted to GetServiceReports.
        /// </summary>
        public Task<List<ServiceReport>> GetServiceReportsAsync2() => InvokeAsync<List<ServiceReport>>("GetServiceReports");
        public Task<ServiceReportCounts> GetServiceReportCountsAsync() => InvokeAsync<ServiceReportCounts>("GetServiceReportCounts");
        public ServiceReport UpdateServiceReport(ServiceReport report) => Invoke<ServiceReport>("UpdateServiceReport", report);
        /// <summary>
        /// False covers every failure; LastError_Status holds the cause.
        /// </summary>
        public bool DeleteServiceReport(ServiceReport report) => Invoke<bool>("DeleteServiceReport", report);

        #endregion

        #region Inventory

        /// <summary>
        /// withItems brings the items; withTimestamps fills each item's Timestamps with the scans
        /// of its asset within the inventory's period, which the inventory page's item filters read.
        /// </summary>
        public Inventory GetInventory(long id, bool withItems, bool withTimestamps = true) => Invoke<Inventory>("GetInventory", id, withItems, withTimestamps);
        /// <summary>
        /// withTimestamps defaults to true for a single inventory but to false in
        /// GetInventoriesAsync, so a single fetch brings the scans unless told otherwise, while the
        /// list does not.
        /// </summary>
        public Task<Inventory> GetInventoryAsync(long id, bool withItems, bool withTimestamps = true) => InvokeAsync<Inventory>("GetInventory", id, withItems, withTimestamps);
        /// <summary>
        /// With both flags left false, the list carries the inventories without their items.
        /// </summary>
        public Task<List<Inventory>> GetInventoriesAsync(bool withItems = false, bool withTimestamps = false) => InvokeAsync<List<Inventory>>("GetInventories", withItems, withTimestamps);

        /// <summary>
        /// Fails with ErrorCodes.InventoryPeriodOverlap (-510) when the period ends before it
        /// starts or overlaps another inventory.
        /// </summary>
        public Inventory CreateInventory(Inventory inventory) => Invoke<Inventory>("CreateInventory", inventory);
        public Inventory UpdateInventory(Inventory inventory) => Invoke<Inventory>("UpdateInventory", inventory);
        /// <summary>
        /// Returns false on any failure, with the code left in LastError_Status.
        /// </summary>
        public bool DeleteInventory(Inventory inventory) => Invoke<bool>("DeleteInventory", inventory);

        #endregion

        #region Locks and configuration

        /// <summary>
        /// The lock on the entity, null when there is none.
        /// </summary>
        public EntityLock GetLockEntity(EntityReference entity) => Invoke<EntityLock>("GetLockEntity", entity);
        /// <summary>
        /// Every current lock comes back in one call; null means the call failed, which the caller
        /// must tell apart from an empty list.
        /// </summary>
        public Task<List<EntityLock>> GetLockedEntitiesAsync() => InvokeAsync<List<EntityLock>>("GetLockedEntities");

        /// <summary>
        /// A configuration with UserID is the signed-in user's own; without, it is global.
        /// </summary>
        public Configuration CreateConfiguration(Configuration configuration) => Invoke<Configuration>("CreateConfiguration", configuration);
        /// <summary>
        /// Returns the configuration the server answered with, or null when the call failed.
        /// </summary>
        public Configuration UpdateConfiguration(Configuration configuration) => Invoke<Configuration>("UpdateConfiguration", configuration);

        #endregion
    }
}
