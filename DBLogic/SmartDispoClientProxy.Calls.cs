/*
 * Maps each client call to a server operation of the same name by handing the operation name and
 * the arguments, in parameter order, to Invoke for a direct result or to InvokeAsync for a task.
 * The sync and task forms of one operation pass the same name and argument list, so they must
 * change together. The file calls build on each other. UploadFile reads the whole local file into
 * memory, creates a reference with PreCreateFileReference, and renames it or sets its level
 * through UpdateFileReference when asked. It then sends the bytes with UploadStream and reads the
 * reference back. Any failing step makes it return null.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// One line per server call the client makes. The Async, Async2 and 2Async forms are the same
    /// op run on a task. A Get with a bool asks for the full entity (an inventory with its items);
    /// the list calls take their filters in the order given, null meaning "no filter", and
    /// withArchived false leaves out archived rows.
    /// </summary>
    public partial class SmartDispoClientProxy
    {
        #region Misc

        /// <summary>
        /// Arguments reach the server by position only, so reordering these parameters changes what
        /// the operation receives even though the C# callers still compile.
        /// </summary>
        public bool SendMail(string toMail, string toName, string subject, string plainText, string htmlText, EntityReference attachedEntity, string renderFormat, string attachmentName)
            => Invoke<bool>("SendMail", toMail, toName, subject, plainText, htmlText, attachedEntity, renderFormat, attachmentName);

        /// <summary>
        /// FileManager.GetRenderEntityTempFile takes a null result as "cannot be rendered" and
        /// writes any other result to a temp file as it is.
        /// </summary>
        public byte[] GetRenderEntityContent(EntityTypes type, long entityID) => Invoke<byte[]>("GetRenderEntityContent", type, entityID);

        #endregion

        #region Asset

        /// <summary>
        /// Create and Update give back the entity as the server returns it; callers should carry on
        /// with that result rather than the argument.
        /// </summary>
        public Asset CreateAsset(Asset asset) => Invoke<Asset>("CreateAsset", asset);
        public Asset UpdateAsset(Asset asset) => Invoke<Asset>("UpdateAsset", asset);
        public bool DeleteAsset(Asset asset) => Invoke<bool>("DeleteAsset", asset);

        /// <summary>
        /// IDs of the assets with tracker timestamps in the time span that carry no location.
        /// </summary>
        public Task<List<long>> SearchAssetsWithNullLocations(long? trackerTypeID, DateTime? start, DateTime? end)
            => InvokeAsync<List<long>>("SearchAssetsWithNullLocations", trackerTypeID, start, end);

        #endregion

        #region AssetType

        public AssetType GetAssetType(long assetTypeID) => Invoke<AssetType>("GetAssetType", assetTypeID);
        public AssetType CreateAssetType(AssetType assetType) => Invoke<AssetType>("CreateAssetType", assetType);
        public AssetType UpdateAssetType(AssetType assetType) => Invoke<AssetType>("UpdateAssetType", assetType);
        /// <summary>
        /// Calls the same "UpdateAssetType" operation as UpdateAssetType; only the wrapping in a
        /// task differs.
        /// </summary>
        public Task<AssetType> UpdateAssetTypeAsync2(AssetType assetType) => InvokeAsync<AssetType>("UpdateAssetType", assetType);
        public bool DeleteAssetType(AssetType assetType) => Invoke<bool>("DeleteAssetType", assetType);

        #endregion

        #region AssetAvailability

        /// <summary>
        /// The ten arguments are sent in this exact order; the date pairs bound the start and end
        /// separately, and a null bound leaves that side open.
        /// </summary>
        public Task<List<AssetAvailability>> GetAssetAvailabilitiesAsync2(long? assetID, long? locationID, long? groupID, DateTime? startFrom, DateTime? startTo, DateTime? endFrom, DateTime? endTo, bool withArchived, List<OrderByItem> orderBy, SelectLimit limit)
            => InvokeAsync<List<AssetAvailability>>("GetAssetAvailabilities", assetID, locationID, groupID, startFrom, startTo, endFrom, endTo, withArchived, orderBy, limit);
        public AssetAvailability CreateAssetAvailability(AssetAvailability availability) => Invoke<AssetAvailability>("CreateAssetAvailability", availability);
        public AssetAvailability UpdateAssetAvailability(AssetAvailability availability) => Invoke<AssetAvailability>("UpdateAssetAvailability", availability);
        public Task<AssetAvailability> UpdateAssetAvailabilityAsync2(AssetAvailability availability) => InvokeAsync<AssetAvailability>("UpdateAssetAvailability", availability);
        public bool DeleteAssetAvailability(AssetAvailability availability) => Invoke<bool>("DeleteAssetAvailability", availability);

        #endregion

        #region AssetTimestamp

        /// <summary>
        /// The dispatch timestamps grouped per asset.
        /// </summary>
        public List<AssetTimestamps> GetAssetTimestamps(long? assetID = null, long? orderItemID = null, bool withArchived = false)
            => Invoke<List<AssetTimestamps>>("GetAssetTimestamps", assetID, orderItemID, withArchived);
        /// <summary>
        /// The single-timestamp calls send one AssetTimestamp, while GetAssetTimestamps above
        /// returns them grouped per asset.
        /// </summary>
        public AssetTimestamp CreateAssetTimestamp(AssetTimestamp timestamp) => Invoke<AssetTimestamp>("CreateAssetTimestamp", timestamp);
        public AssetTimestamp UpdateAssetTimestamp(AssetTimestamp timestamp) => Invoke<AssetTimestamp>("UpdateAssetTimestamp", timestamp);
        public bool DeleteAssetTimestamp(AssetTimestamp timestamp) => Invoke<bool>("DeleteAssetTimestamp", timestamp);

        #endregion

        #region AttributeGroup, AttributeType, Category

        /// <summary>
        /// Groups are fetched by ID alone, with no full flag, unlike GetLocation or GetForm.
        /// </summary>
        public AttributeGroup GetAttributeGroup(long id) => Invoke<AttributeGroup>("GetAttributeGroup", id);
        public AttributeGroup CreateAttributeGroup(AttributeGroup group) => Invoke<AttributeGroup>("CreateAttributeGroup", group);
        public AttributeGroup UpdateAttributeGroup(AttributeGroup group) => Invoke<AttributeGroup>("UpdateAttributeGroup", group);
        public bool DeleteAttributeGroup(AttributeGroup group) => Invoke<bool>("DeleteAttributeGroup", group);
        public AttributeType CreateAttributeType(AttributeType type) => Invoke<AttributeType>("CreateAttributeType", type);
        public AttributeType UpdateAttributeType(AttributeType type) => Invoke<AttributeType>("UpdateAttributeType", type);

        /// <summary>
        /// A parentID gives the children of that category and name filters by part of the name;
        /// with neither and withArchived true it is the whole tree.
        /// </summary>
        public List<Category> GetCategories(long? parentID, string name, bool withArchived)
            => Invoke<List<Category>>("GetCategories", parentID, name, withArchived);
        public Category CreateCategory(Category category) => Invoke<Category>("CreateCategory", category);
        public Category UpdateCategory(Category category) => Invoke<Category>("UpdateCategory", category);

        #endregion

        #region Location

        /// <summary>
        /// full true asks the server for the location with its dependent data, as the class summary
        /// describes for Get with a bool.
        /// </summary>
        public Location GetLocation(long locationID, bool full) => Invoke<Location>("GetLocation", locationID, full);
        public Location CreateLocation(Location location) => Invoke<Location>("CreateLocation", location);
        public Location UpdateLocation(Location location) => Invoke<Location>("UpdateLocation", location);
        public bool DeleteLocation(Location location) => Invoke<bool>("DeleteLocation", location);

        #endregion

        #region Tracker

        public Tracker CreateTracker(Tracker tracker) => Invoke<Tracker>("CreateTracker", tracker);
        /// <summary>
        /// CreateTrackerAsync2 and the other tracker Async2 forms share operation names with the
        /// sync forms next to them.
        /// </summary>
        public Task<Tracker> CreateTrackerAsync2(Tracker tracker) => InvokeAsync<Tracker>("CreateTracker", tracker);
        public Tracker UpdateTracker(Tracker tracker) => Invoke<Tracker>("UpdateTracker", tracker);
        public Task<Tracker> UpdateTrackerAsync2(Tracker tracker) => InvokeAsync<Tracker>("UpdateTracker", tracker);
        public Task<bool> DeleteTrackerAsync2(Tracker tracker) => InvokeAsync<bool>("DeleteTracker", tracker);
        public TrackerType CreateTrackerType(TrackerType trackerType) => Invoke<TrackerType>("CreateTrackerType", trackerType);
        public TrackerType UpdateTrackerType(TrackerType trackerType) => Invoke<TrackerType>("UpdateTrackerType", trackerType);

        #endregion

        #region TrackerTimestamp

        public TrackerTimestamp AddTrackerTimestamp(TrackerTimestamp timestamp) => Invoke<TrackerTimestamp>("AddTrackerTimestamp", timestamp);
        /// <summary>
        /// limit defaults to null, so without it the server's own row limit applies, if it has one;
        /// orderBy has no default and must be passed, possibly as null.
        /// </summary>
        public List<TrackerTimestamp> GetTrackerTimestamps(long? trackerID, long? assetID, DateTime? from, DateTime? to, List<OrderByItem> orderBy, SelectLimit limit = null)
            => Invoke<List<TrackerTimestamp>>("GetTrackerTimestamps", trackerID, assetID, from, to, orderBy, limit);
        public Task<List<TrackerTimestamp>> GetTrackerTimestampsAsync2(long? trackerID, long? assetID, DateTime? from, DateTime? to, List<OrderByItem> orderBy, SelectLimit limit = null)
            => InvokeAsync<List<TrackerTimestamp>>("GetTrackerTimestamps", trackerID, assetID, from, to, orderBy, limit);

        /// <summary>
        /// The tracker timestamps of the assets in the time span, grouped per asset.
        /// </summary>
        public Task<List<TrackerTimestamps>> GetTrackerTimestampsReducedAsync(List<long> assetIDs, DateTime? from, DateTime? to)
            => InvokeAsync<List<TrackerTimestamps>>("GetTrackerTimestampsReduced", assetIDs, from, to);
        public TrackerTimestamp UpdateTrackerTimestamp(TrackerTimestamp timestamp) => Invoke<TrackerTimestamp>("UpdateTrackerTimestamp", timestamp);
        public Task<TrackerTimestamp> UpdateTrackerTimestampAsync2(TrackerTimestamp timestamp) => InvokeAsync<TrackerTimestamp>("UpdateTrackerTimestamp", timestamp);
        public bool DeleteTrackerTimestamp(TrackerTimestamp timestamp) => Invoke<bool>("DeleteTrackerTimestamp", timestamp);

        #endregion

        #region User, UserGroup

        /// <summary>
        /// A user is read by ID; UpdateUser below sends any Password the object carries.
        /// </summary>
        public User GetUser(long userID) => Invoke<User>("GetUser", userID);

        /// <summary>
        /// A Password set on the user becomes the user's new password; it is never sent back.
        /// </summary>
        public User UpdateUser(User user) => Invoke<User>("UpdateUser", user);
        public User CreateUser(User user) => Invoke<User>("CreateUser", user);
        public bool DeleteUser(User user) => Invoke<bool>("DeleteUser", user);
        public UserGroup GetUserGroup(long id) => Invoke<UserGroup>("GetUserGroup", id);
        public UserGroup CreateUserGroup(UserGroup group) => Invoke<UserGroup>("CreateUserGroup", group);
        public UserGroup UpdateUserGroup(UserGroup group) => Invoke<UserGroup>("UpdateUserGroup", group);
        public bool DeleteUserGroup(UserGroup group) => Invoke<bool>("DeleteUserGroup", group);

        #endregion

        #region Form

        /// <summary>
        /// full chooses between the plain form and the form with its dependent data.
        /// </summary>
        public Form GetForm(long formID, bool full) => Invoke<Form>("GetForm", formID, full);
        public Form CreateForm(Form form) => Invoke<Form>("CreateForm", form);
        public Form UpdateForm(Form form) => Invoke<Form>("UpdateForm", form);
        public bool DeleteForm(Form form) => Invoke<bool>("DeleteForm", form);

        #endregion

        #region ServiceType, ServiceTask

        /// <summary>
        /// full defaults to false here, unlike GetLocation and GetForm, where it must be given.
        /// </summary>
        public ServiceType GetServiceType(long id, bool full = false) => Invoke<ServiceType>("GetServiceType", id, full);
        public ServiceType CreateServiceType(ServiceType type) => Invoke<ServiceType>("CreateServiceType", type);
        public ServiceType UpdateServiceType(ServiceType type) => Invoke<ServiceType>("UpdateServiceType", type);
        public bool DeleteServiceType(ServiceType type) => Invoke<bool>("DeleteServiceType", type);
        public ServiceTask GetServiceTask(long id) => Invoke<ServiceTask>("GetServiceTask", id);
        public Task<ServiceTask> GetServiceTaskAsync2(long id) => InvokeAsync<ServiceTask>("GetServiceTask", id);

        /// <summary>
        /// active filters on ServiceTask.IsActive; from and to on the ServiceDate.
        /// </summary>
        public List<ServiceTask> GetServiceTasks(long? assetID = null, bool? active = null, long? serviceTypeID = null, ServiceStates? state = null, DateTime? from = null, DateTime? to = null)
            => Invoke<List<ServiceTask>>("GetServiceTasks", assetID, active, serviceTypeID, state, from, to);
        public ServiceTask CreateServiceTask(ServiceTask task) => Invoke<ServiceTask>("CreateServiceTask", task);
        /// <summary>
        /// Unlike the other updates, this one returns the UpdateServiceTaskResult wrapper; the
        /// stored task is in its ServiceTask property.
        /// </summary>
        public ServiceClient.UpdateServiceTaskResult UpdateServiceTask(ServiceTask task) => Invoke<ServiceClient.UpdateServiceTaskResult>("UpdateServiceTask", task);
        public bool DeleteServiceTask(ServiceTask task) => Invoke<bool>("DeleteServiceTask", task);
        /// <summary>
        /// Same "DeleteServiceTask" operation as DeleteServiceTask, on a task.
        /// </summary>
        public Task<bool> DeleteServiceTaskAsync2(ServiceTask task) => InvokeAsync<bool>("DeleteServiceTask", task);

        #endregion

        #region Order, OrderItem

        public Order GetOrder(long orderID) => Invoke<Order>("GetOrder", orderID);
        public Order CreateOrder(Order order) => Invoke<Order>("CreateOrder", order);
        public Order UpdateOrder(Order order) => Invoke<Order>("UpdateOrder", order);
        /// <summary>
        /// UpdateOrderAsync2 sends the same operation as UpdateOrder, so both return the order in
        /// the same form.
        /// </summary>
        public Task<Order> UpdateOrderAsync2(Order order) => InvokeAsync<Order>("UpdateOrder", order);
        public bool DeleteOrder(Order order) => Invoke<bool>("DeleteOrder", order);
        public OrderItem UpdateOrderItem(OrderItem item) => Invoke<OrderItem>("UpdateOrderItem", item);
        public Task<OrderItem> UpdateOrderItemAsync2(OrderItem item) => InvokeAsync<OrderItem>("UpdateOrderItem", item);

        #endregion

        #region Delivery, DeliveryItem

        public Delivery GetDelivery(long deliveryID) => Invoke<Delivery>("GetDelivery", deliveryID);
        public Delivery CreateDelivery(Delivery delivery) => Invoke<Delivery>("CreateDelivery", delivery);
        /// <summary>
        /// Same "CreateDelivery" operation as CreateDelivery, wrapped in a task.
        /// </summary>
        public Task<Delivery> CreateDeliveryAsync2(Delivery delivery) => InvokeAsync<Delivery>("CreateDelivery", delivery);
        public Delivery UpdateDelivery(Delivery delivery) => Invoke<Delivery>("UpdateDelivery", delivery);
        public Task<Delivery> UpdateDeliveryAsync2(Delivery delivery) => InvokeAsync<Delivery>("UpdateDelivery", delivery);
        public bool DeleteDelivery(Delivery delivery) => Invoke<bool>("DeleteDelivery", delivery);
        public DeliveryItem CreateDeliveryItem(DeliveryItem item) => Invoke<DeliveryItem>("CreateDeliveryItem", item);

        #endregion

        #region Files

        /// <summary>
        /// UploadFile ends by calling this, so it returns the reference as the server holds it once
        /// the content has arrived.
        /// </summary>
        public FileReference GetFileReference(long id) => Invoke<FileReference>("GetFileReference", id);

        /// <summary>
        /// The proxy keeps no file cache, so useCache changes nothing here: every call fetches.
        /// </summary>
        public byte[] GetFileContent(long fileReferenceID, bool useCache = true) => Invoke<byte[]>("GetFileContent", fileReferenceID);
        /// <summary>
        /// Has no useCache parameter; like GetFileContent, it fetches on every call.
        /// </summary>
        public Task<byte[]> GetFileContentAsync2(long fileReferenceID) => InvokeAsync<byte[]>("GetFileContent", fileReferenceID);

        /// <summary>
        /// Creates the reference a following UploadStream fills.
        /// </summary>
        public FileReference PreCreateFileReference(string fileName, DateTime createdAt, DateTime lastWriteTime)
            => Invoke<FileReference>("PreCreateFileReference", fileName, createdAt, lastWriteTime);

        /// <summary>
        /// The upload sends everything from the stream's current position to its end. The caller
        /// sets the position: UploadFile rewinds its buffer first, and FileManager's watcher passes
        /// a freshly opened file.
        /// </summary>
        public bool UploadStream(Stream content, long fileReferenceID)
        {
            // The whole content is held in memory and sent as one byte array, so memory use grows
            // with the file's size.
            var buffer = new MemoryStream();
            content.CopyTo(buffer);
            return Invoke<bool>("UploadStream", buffer.ToArray(), fileReferenceID);
        }

        /// <summary>
        /// Uploads a local file and returns its new reference; name defaults to the file's name.
        /// </summary>
        public FileReference UploadFile(string path, string name, int? confidentialityLevel)
            => UploadFile(path, name, confidentialityLevel, null);
        /// <summary>
        /// progress is called on the caller's thread (its synchronization context), as the upload
        /// runs on a task.
        /// </summary>
        public Task<FileReference> UploadFile2Async(string path, string name, int? confidentialityLevel, Action<long, long> progress)
        {
            // Progress<T> captures the synchronization context of the thread that constructs it,
            // so it must be built here, before Task.Run. Built inside the task, it would call
            // progress on a pool thread.
            IProgress<Tuple<long, long>> reporter = new Progress<Tuple<long, long>>(p => progress?.Invoke(p.Item1, p.Item2));
            // Report posts each step to the captured context instead of running it inline, so the
            // upload thread does not wait for the screen.
            return Task.Run(() => UploadFile(path, name, confidentialityLevel, (pos, length) => reporter.Report(Tuple.Create(pos, length))));
        }
        /// <summary>
        /// Passes no name, level or progress, so the reference keeps what PreCreateFileReference
        /// gave it.
        /// </summary>
        public Task<FileReference> UploadFileAsync2(string path) => Task.Run(() => UploadFile(path, null, null, null));

        /// <summary>
        /// progress gets (bytes read, file length) while the file is read, and the full length once
        /// the server has it.
        /// </summary>
        FileReference UploadFile(string path, string name, int? confidentialityLevel, Action<long, long> progress)
        {
            // The file's length is read through info for every progress call, and OpenRead below
            // fails with an IOException when the file is gone.
            var info = new FileInfo(path);
            // The file is read in full before any server call, so a read failure leaves nothing
            // created on the server.
            var content = new MemoryStream();
            try
            {
                using (FileStream fs = info.OpenRead())
                {
                    var chunk = new byte[65536];
                    int read;
                    while ((read = fs.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        content.Write(chunk, 0, read);
                        progress?.Invoke(content.Length, info.Length);
                    }
                }
            }
            catch (IOException ex)
            {
                // No server call has run yet, so the error is recorded here before returning null.
                LastError_Status = ErrorCodes.Failed;
                LastError_Message = ex.Message;
                return null;
            }
            // The reference takes the local file's name and its creation and last-write times in
            // UTC.
            FileReference fr = PreCreateFileReference(info.Name, info.CreationTimeUtc, info.LastWriteTimeUtc);
            if (fr == null)
                return null;
            // The extra UpdateFileReference call runs only when a name or level is given. For
            // example, with name null and level 2, Name keeps the server's value and
            // ConfidentialityLevel becomes 2.
            if (name != null || confidentialityLevel.HasValue)
            {
                fr.Name = name ?? fr.Name;
                fr.ConfidentialityLevel = confidentialityLevel ?? fr.ConfidentialityLevel;
                // fr is replaced by the server's answer, so the ID used for the upload comes from
                // the updated reference.
                if ((fr = Invoke<FileReference>("UpdateFileReference", fr)) == null)
                    return null;
            }
            // Writing the chunks left the position at the end of the buffer. Without rewinding,
            // UploadStream would copy and send zero bytes.
            content.Position = 0;
            if (!UploadStream(content, fr.FileReferenceID))
                return null;
            // This last call reports the full length only after the server has taken the content,
            // not after the read alone.
            progress?.Invoke(info.Length, info.Length);
            // The upload is read back as a fresh reference instead of returning fr, so callers see
            // the server's state after the content was stored.
            return GetFileReference(fr.FileReferenceID);
        }

        #endregion

        #region History

        /// <summary>
        /// History rows from minTime on (up to maxTime), newest first unless orderBy says otherwise.
        /// </summary>
        public Task<List<History>> GetHistoryAsync2(ResourceTypes? resourceType, long? resourceID, HistoryMessageTypes? messageType, string operation, DateTime minTime, DateTime? maxTime, long? userID, List<OrderByItem> orderBy, SelectLimit limit)
            => InvokeAsync<List<History>>("GetHistory", resourceType, resourceID, messageType, operation, minTime, maxTime, userID, orderBy, limit);
        /// <summary>
        /// Returns the operation names found in history from minTime on, which can serve as choices
        /// for the operation filter of GetHistoryAsync2.
        /// </summary>
        public Task<List<string>> GetHistoryOperationNamesAsync2(DateTime minTime) => InvokeAsync<List<string>>("GetHistoryOperationNames", minTime);

        #endregion
    }
}
