namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Diese Klasse analysiert die Berechtigungen und den Benutzer.
    /// </summary>
    public class UserRights
    {
        /// <summary>
        /// The user is stored as given and may be null. Every check then reports no right, because
        /// IsAdmin is false and Can returns false.
        /// </summary>
        public UserRights(User cuser)
        {
            _currentUser = cuser;
        }

        private User _currentUser;
        /// <summary>
        /// Gibt den aktuell zu verwendenden Benutzer zurück
        /// </summary>
        /// <value>
        /// The user of the application-context
        /// </value>
        public User CurrentUser
        {
            get
            {
                return _currentUser;
            }
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer Administrator ist
        /// </summary>
        public bool IsAdmin
        {
            get
            {
                // With no user set, this counts as not admin. The rights checks then fall through
                // to the per-resource lists instead of failing.
                if (CurrentUser == null)
                    return false;
                else
                    return CurrentUser.IsAdmin;
            }
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer eine Berechtigung für
        /// Ressourcentyp im entsprechenden Recht besitzt. Wenn der Benutzer
        /// Admin ist, hat er auf jeden Fall alle Rechte
        /// </summary>
        /// <param name="rt">The RT.</param>
        /// <param name="r">The r.</param>
        /// <returns></returns>
        public bool Can(ResourceTypes rt, UserRightTypes r)
        {
            //wenn er Administrator ist, hat er immer alle Rechte
            if (IsAdmin)
                return true;
            //sonst prüfen, ob auch für den Ressourcentyp eine Berechtigung vorliegt
            if (CurrentUser != null)
                if (CurrentUser.ResourceRights != null)
                    foreach (var x in CurrentUser.ResourceRights)
                        if (x.Resource == (long)rt)
                            if ((x.Access & (uint)r) != 0)
                                return true;
                            else
                                break;
            // Only the first entry for a resource kind is looked at. If that entry lacks the asked
            // bit, the loop stops, so later entries for the same kind are never checked. A user
            // with no entry for the kind gets false.
            return false; //wenn wir hier sind, war in den Ressourcerechten nichts zu finden
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer vertrauliche Merkmale lesen und bearbeiten darf.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can access confidential attributes; otherwise, <c>false</c>.
        /// </value>
        public bool CanAccessConfidentialAttributes
        {
            // This is a separate right bit on attribute types, checked like any other right. Read
            // or write on attribute types does not grant it.
            get { return Can(ResourceTypes.rtAttributeType, UserRightTypes.urtConfidentialAttributes); }
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer vertrauliche Dokumente lesen und bearbeiten darf.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can access confidential documents; otherwise, <c>false</c>.
        /// </value>
        public bool CanAccessConfidentialDocuments
        {
            // This is a separate right bit on file references. Read or write on file references
            // does not grant it.
            get { return Can(ResourceTypes.rtFileReference, UserRightTypes.urtConfidentialDocuments); }
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer generell lesende Berechtigungen für den Ressourcentyp hat.
        /// </summary>
        /// <param name="res">The resource.</param>
        /// <returns></returns>
        public bool CanRead(ResourceTypes res)
        {
            return Can(res, UserRightTypes.urtRead);
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer generell schreibende Berechtigungen für den Ressourcentyp hat.
        /// </summary>
        /// <param name="res">The resource.</param>
        /// <returns></returns>
        public bool CanWrite(ResourceTypes res)
        {
            // Create right counts as write right, so a user with only create on a kind also passes
            // every write check for it.
            return Can(res, UserRightTypes.urtWrite) || CanCreate(res);
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer generell erstellende Berechtigungen für den Ressourcentyp hat.
        /// </summary>
        /// <param name="res">The resource.</param>
        /// <returns></returns>
        public bool CanCreate(ResourceTypes res)
        {
            return Can(res, UserRightTypes.urtCreate);
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer generell löschende Berechtigungen für den Ressourcentyp hat.
        /// </summary>
        /// <param name="res">The resource.</param>
        /// <returns></returns>
        public bool CanDelete(ResourceTypes res)
        {
            // Delete is checked on its own. It is not implied by write or create.
            return Can(res, UserRightTypes.urtDelete);
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer lesende Berechtigungen für einen Ort hat.
        /// </summary>
        /// <param name="locationID">The location ID.</param>
        /// <returns></returns>
        public bool CanReadLocation(long locationID)
        {
            //wenn er Administrator ist, hat er immer alle Rechte
            if (IsAdmin)
                return true;
            //sonst prüfen, ob auch für den Ressourcentyp Zugriff auf Orte eine Berechtigung vorliegt
            if (CanRead(ResourceTypes.rtLocation))
            {
                //wenn ja, für den Ort eine konkrete Location-Berechtigung suchen
                foreach (var a in CurrentUser.LocationRights)
                    if (a.LocationID == locationID)
                        //Lesezugriff vorhanden?
                        if ((a.Access & 0x0001) != 0)
                            return true;
                        else
                            return false;

                return true;
            }
            // Bit 0x0001 of the location access mask means read. Only the first entry for the
            // location is checked. If there is no entry for the location, reading is allowed
            // once general read on locations holds. LocationRights is read without a
            // null check.
            return false; //wenn wir hier sind, war in den Ressourcerechten nichts zu finden
        }

        /// <summary>
        /// Gibt an, ob der aktuelle Benutzer erstellende Berechtigungen für einen Ort hat.
        /// </summary>
        /// <param name="locationID">The location ID.</param>
        /// <returns></returns>
        public bool CanWriteLocation(long locationID)
        {
            //wenn er Administrator ist, hat er immer alle Rechte
            if (IsAdmin)
                return true;
            //sonst prüfen, ob auch für den Ressourcentyp Zugriff auf Orte eine Berechtigung vorliegt
            if (CanWrite(ResourceTypes.rtLocation))
            {
                //und dann spezifisch für den Ort, wenn eine Einschränkung gegeben ist
                foreach (var a in CurrentUser.LocationRights)
                    if (a.LocationID == locationID)
                        //Schreibzugriff vorhanden?
                        if ((a.Access & 0x0002) != 0)
                            return true;
                        else
                            return false;

                // If no entry exists for this location, writing is allowed once general write on
                // locations holds. This matches the read check, which also allows without an
                // entry. Bit 0x0002 means write. The first matching entry decides.
                return true;
            }

            // This is reached only when the user has neither write nor create on locations.
            return false; //wenn wir hier sind, war in den Ressourcerechten nichts zu finden
        }

        #region Asset

        /// <summary>
        /// Can read assets
        /// </summary>
        public bool CanReadAsset
        {
            get { return CanRead(ResourceTypes.rtAsset); }
        }

        /// <summary>
        /// Can modify assets. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteAsset
        {
            // This is true also with create alone, because CanWrite accepts the create right.
            get { return CanWrite(ResourceTypes.rtAsset); }
        }

        /// <summary>
        /// Can create new assets
        /// </summary>
        public bool CanCreateAsset
        {
            get { return CanCreate(ResourceTypes.rtAsset); }
        }

        /// <summary>
        /// Can delete assets
        /// </summary>
        public bool CanDeleteAsset
        {
            get { return CanDelete(ResourceTypes.rtAsset); }
        }

        /// <summary>
        /// Moving an asset is checked with the start/stop-service right bit on assets, not a bit of
        /// its own.
        /// </summary>
        public bool CanMoveAsset
        {
            get { return Can(ResourceTypes.rtAsset, UserRightTypes.urtStartStopService); }
        }

        /// <summary>
        /// Locking is its own right bit on assets. Write right does not grant it.
        /// </summary>
        public bool CanLockAsset
        {
            get { return Can(ResourceTypes.rtAsset, UserRightTypes.urtLockAsset); }
        }
        #endregion

        #region AssetType

        /// <summary>
        /// Can read assettypes
        /// </summary>
        public bool CanReadAssetType
        {
            get { return CanRead(ResourceTypes.rtAssetType); }
        }

        /// <summary>
        /// Can modify assettypes. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteAssetType
        {
            get { return CanWrite(ResourceTypes.rtAssetType); }
        }

        /// <summary>
        /// Can create new assettypess
        /// </summary>
        public bool CanCreateAssetType
        {
            get { return CanCreate(ResourceTypes.rtAssetType); }
        }

        /// <summary>
        /// Can delete assettypes
        /// </summary>
        public bool CanDeleteAssetType
        {
            get { return CanDelete(ResourceTypes.rtAssetType); }
        }
        #endregion

        #region AssetAvailability

        /// <summary>
        /// Can read assetavailabilities
        /// </summary>
        public bool CanReadAssetAvailability
        {
            get { return CanRead(ResourceTypes.rtAssetAvailability); }
        }

        /// <summary>
        /// Can modify assetavailabilities. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteAssetAvailability
        {
            get { return CanWrite(ResourceTypes.rtAssetAvailability); }
        }

        /// <summary>
        /// Can create new assetavailabilitiess
        /// </summary>
        public bool CanCreateAssetAvailability
        {
            get { return CanCreate(ResourceTypes.rtAssetAvailability); }
        }

        /// <summary>
        /// Can delete assetavailabilities
        /// </summary>
        public bool CanDeleteAssetAvailability
        {
            get { return CanDelete(ResourceTypes.rtAssetAvailability); }
        }
        #endregion

        #region AttributeType

        /// <summary>
        /// Can read attributetypes
        /// </summary>
        public bool CanReadAttributeType
        {
            get { return CanRead(ResourceTypes.rtAttributeType); }
        }

        /// <summary>
        /// Can modify attributetypes. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteAttributeType
        {
            get { return CanWrite(ResourceTypes.rtAttributeType); }
        }

        /// <summary>
        /// Can create new attributetypess
        /// </summary>
        public bool CanCreateAttributeType
        {
            get { return CanCreate(ResourceTypes.rtAttributeType); }
        }

        /// <summary>
        /// Can delete attributetypes
        /// </summary>
        public bool CanDeleteAttributeType
        {
            get { return CanDelete(ResourceTypes.rtAttributeType); }
        }
        #endregion

        #region Category

        /// <summary>
        /// Can read categories
        /// </summary>
        public bool CanReadCategory
        {
            get { return CanRead(ResourceTypes.rtCategory); }
        }

        /// <summary>
        /// Can modify categories. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteCategory
        {
            get { return CanWrite(ResourceTypes.rtCategory); }
        }

        /// <summary>
        /// Can create new categorys
        /// </summary>
        public bool CanCreateCategory
        {
            get { return CanCreate(ResourceTypes.rtCategory); }
        }

        /// <summary>
        /// Can delete categories
        /// </summary>
        public bool CanDeleteCategory
        {
            get { return CanDelete(ResourceTypes.rtCategory); }
        }

        /// <summary>
        /// Moving a category reuses the start/stop-service right bit on categories.
        /// </summary>
        public bool CanMoveCategory
        {
            get { return Can(ResourceTypes.rtCategory, UserRightTypes.urtStartStopService); }
        }

        #endregion


        #region Configuration

        /// <summary>
        /// Can read configurations
        /// </summary>
        public bool CanReadConfiguration
        {
            get { return CanRead(ResourceTypes.rtConfiguration); }
        }

        /// <summary>
        /// Can modify configurations. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteConfiguration
        {
            get { return CanWrite(ResourceTypes.rtConfiguration); }
        }

        /// <summary>
        /// Can create new configurations
        /// </summary>
        public bool CanCreateConfiguration
        {
            get { return CanCreate(ResourceTypes.rtConfiguration); }
        }

        /// <summary>
        /// Can delete configurations
        /// </summary>
        public bool CanDeleteConfiguration
        {
            get { return CanDelete(ResourceTypes.rtConfiguration); }
        }
        #endregion

        #region Location

        /// <summary>
        /// Can read locations
        /// </summary>
        public bool CanReadLocations
        {
            // This is the general right on the location kind only. Per-location limits are checked
            // in CanReadLocation and CanWriteLocation.
            get { return CanRead(ResourceTypes.rtLocation); }
        }

        /// <summary>
        /// Can modify locations. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteLocations
        {
            get { return CanWrite(ResourceTypes.rtLocation); }
        }

        /// <summary>
        /// Can create new locations
        /// </summary>
        public bool CanCreateLocations
        {
            get { return CanCreate(ResourceTypes.rtLocation); }
        }

        /// <summary>
        /// Can delete locations
        /// </summary>
        public bool CanDeleteLocations
        {
            get { return CanDelete(ResourceTypes.rtLocation); }
        }

        #endregion
       
        #region Trackers

        /// <summary>
        /// Can read trackers
        /// </summary>
        public bool CanReadTracker
        {
            get { return CanRead(ResourceTypes.rtTracker); }
        }

        /// <summary>
        /// Can modify trackers. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteTracker
        {
            get { return CanWrite(ResourceTypes.rtTracker); }
        }

        /// <summary>
        /// Can create new trackers
        /// </summary>
        public bool CanCreateTracker
        {
            get { return CanCreate(ResourceTypes.rtTracker); }
        }

        /// <summary>
        /// Can delete trackers
        /// </summary>
        public bool CanDeleteTracker
        {
            get { return CanDelete(ResourceTypes.rtTracker); }
        }
        #endregion

        #region TrackersTimestamp

        /// <summary>
        /// Can read trackertimestamp
        /// </summary>
        public bool CanReadTrackerTimestamp
        {
            get { return CanRead(ResourceTypes.rtTrackerTimestamp); }
        }

        /// <summary>
        /// Can modify trackertimestamps. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteTrackerTimestamp
        {
            get { return CanWrite(ResourceTypes.rtTrackerTimestamp); }
        }

        /// <summary>
        /// Can create new trackertimestamps
        /// </summary>
        public bool CanCreateTrackerTimestamp
        {
            get { return CanCreate(ResourceTypes.rtTrackerTimestamp); }
        }

        /// <summary>
        /// Can delete trackertimestamp
        /// </summary>
        public bool CanDeleteTrackerTimestamp
        {
            get { return CanDelete(ResourceTypes.rtTrackerTimestamp); }
        }

        /// <summary>
        /// Can manual assign/aussign trackertimestamp
        /// </summary>
        public bool CanManualAssignTrackerTimestamp
        {
            // Manual assign and unassign reuse the start/stop-service right bit on tracker
            // timestamps.
            get { return Can(ResourceTypes.rtTrackerTimestamp, UserRightTypes.urtStartStopService); }
        }
        #endregion

        #region TrackerType

        /// <summary>
        /// Can read trackertypes
        /// </summary>
        public bool CanReadTrackerType
        {
            get { return CanRead(ResourceTypes.rtTrackerType); }
        }

        /// <summary>
        /// Can modify trackertypes. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteTrackerType
        {
            get { return CanWrite(ResourceTypes.rtTrackerType); }
        }

        /// <summary>
        /// Can create new trackertypes
        /// </summary>
        public bool CanCreateTrackerType
        {
            get { return CanCreate(ResourceTypes.rtTrackerType); }
        }

        /// <summary>
        /// Can delete trackertypes
        /// </summary>
        public bool CanDeleteTrackerType
        {
            get { return CanDelete(ResourceTypes.rtTrackerType); }
        }
        #endregion

        #region User

        /// <summary>
        /// Can read users
        /// </summary>
        public bool CanReadUser
        {
            get { return CanRead(ResourceTypes.rtUser); }
        }

        /// <summary>
        /// Can modify users. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteUser
        {
            get { return CanWrite(ResourceTypes.rtUser); }
        }

        /// <summary>
        /// Can create new users
        /// </summary>
        public bool CanCreateUser
        {
            get { return CanCreate(ResourceTypes.rtUser); }
        }

        /// <summary>
        /// Can delete users
        /// </summary>
        public bool CanDeleteUser
        {
            get { return CanDelete(ResourceTypes.rtUser); }
        }
        #endregion

        #region UserGroup

        /// <summary>
        /// Can read usergroups
        /// </summary>
        public bool CanReadUserGroup
        {
            get { return CanRead(ResourceTypes.rtUserGroup); }
        }

        /// <summary>
        /// Can modify usergroups. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteUserGroup
        {
            get { return CanWrite(ResourceTypes.rtUserGroup); }
        }

        /// <summary>
        /// Can create new usergroups
        /// </summary>
        public bool CanCreateUserGroup
        {
            get { return CanCreate(ResourceTypes.rtUserGroup); }
        }

        /// <summary>
        /// Can delete usergroups
        /// </summary>
        public bool CanDeleteUserGroup
        {
            get { return CanDelete(ResourceTypes.rtUserGroup); }
        }
        #endregion

        #region AttributeGroup

        /// <summary>
        /// Can read attributegroups
        /// </summary>
        public bool CanReadAttributeGroup
        {
            get { return CanRead(ResourceTypes.rtAttributeGroup); }
        }

        /// <summary>
        /// Can modify attributegroups. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteAttributeGroup
        {
            get { return CanWrite(ResourceTypes.rtAttributeGroup); }
        }

        /// <summary>
        /// Can create new attributegroups
        /// </summary>
        public bool CanCreateAttributeGroup
        {
            get { return CanCreate(ResourceTypes.rtAttributeGroup); }
        }

        /// <summary>
        /// Can delete attributegroups
        /// </summary>
        public bool CanDeleteAttributeGroup
        {
            get { return CanDelete(ResourceTypes.rtAttributeGroup); }
        }
        #endregion

        #region Order

        /// <summary>
        /// Can read orders
        /// </summary>
        public bool CanReadOrder
        {
            get { return CanRead(ResourceTypes.rtOrder); }
        }

        /// <summary>
        /// Can modify orders. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteOrder
        {
            get { return CanWrite(ResourceTypes.rtOrder); }
        }

        /// <summary>
        /// Can create new orders
        /// </summary>
        public bool CanCreateOrder
        {
            get { return CanCreate(ResourceTypes.rtOrder); }
        }

        /// <summary>
        /// Can delete orders
        /// </summary>
        public bool CanDeleteOrder
        {
            get { return CanDelete(ResourceTypes.rtOrder); }
        }
        #endregion

        #region AssetTimestamp

        /// <summary>
        /// Can read assettimestamps
        /// </summary>
        public bool CanReadAssetTimestamp
        {
            get { return CanRead(ResourceTypes.rtAssetTimestamp); }
        }

        /// <summary>
        /// Can modify assettimestamps. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteAssetTimestamp
        {
            get { return CanWrite(ResourceTypes.rtAssetTimestamp); }
        }

        /// <summary>
        /// Can create new assettimestamps
        /// </summary>
        public bool CanCreateAssetTimestamp
        {
            get { return CanCreate(ResourceTypes.rtAssetTimestamp); }
        }

        /// <summary>
        /// Can delete assettimestamping
        /// </summary>
        public bool CanDeleteAssetTimestamp
        {
            get { return CanDelete(ResourceTypes.rtAssetTimestamp); }
        }
        #endregion

        #region Delivery

        /// <summary>
        /// Can read deliveries
        /// </summary>
        public bool CanReadDelivery
        {
            get { return CanRead(ResourceTypes.rtDelivery); }
        }

        /// <summary>
        /// Can modify deliveries. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteDelivery
        {
            get { return CanWrite(ResourceTypes.rtDelivery); }
        }

        /// <summary>
        /// Can create new deliveries
        /// </summary>
        public bool CanCreateDelivery
        {
            get { return CanCreate(ResourceTypes.rtDelivery); }
        }

        /// <summary>
        /// Can delete deliveries
        /// </summary>
        public bool CanDeleteDelivery
        {
            get { return CanDelete(ResourceTypes.rtDelivery); }
        }
        #endregion

        #region Form

        /// <summary>
        /// Can read forms
        /// </summary>
        public bool CanReadForm
        {
            get { return CanRead(ResourceTypes.rtForm); }
        }

        /// <summary>
        /// Can modify forms. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteForm
        {
            get { return CanWrite(ResourceTypes.rtForm); }
        }

        /// <summary>
        /// Can create new forms
        /// </summary>
        public bool CanCreateForm
        {
            get { return CanCreate(ResourceTypes.rtForm); }
        }

        /// <summary>
        /// Can delete forms
        /// </summary>
        public bool CanDeleteForm
        {
            get { return CanDelete(ResourceTypes.rtForm); }
        }
        #endregion

        #region ServiceType

        /// <summary>
        /// Can read servicetypes
        /// </summary>
        public bool CanReadServiceType
        {
            get { return CanRead(ResourceTypes.rtServiceType); }
        }

        /// <summary>
        /// Can modify servicetypes. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteServiceType
        {
            get { return CanWrite(ResourceTypes.rtServiceType); }
        }

        /// <summary>
        /// Can create new servicetypes
        /// </summary>
        public bool CanCreateServiceType
        {
            get { return CanCreate(ResourceTypes.rtServiceType); }
        }

        /// <summary>
        /// Can delete servicetypes
        /// </summary>
        public bool CanDeleteServiceType
        {
            get { return CanDelete(ResourceTypes.rtServiceType); }
        }
        #endregion

        #region ServiceTask

        /// <summary>
        /// Can read servicetasks
        /// </summary>
        public bool CanReadServiceTask
        {
            get { return CanRead(ResourceTypes.rtServiceTask); }
        }

        /// <summary>
        /// Can modify servicetasks. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteServiceTask
        {
            get { return CanWrite(ResourceTypes.rtServiceTask); }
        }

        /// <summary>
        /// Can create new servicetaskss
        /// </summary>
        public bool CanCreateServiceTask
        {
            get { return CanCreate(ResourceTypes.rtServiceTask); }
        }

        /// <summary>
        /// Can delete servicetasks
        /// </summary>
        public bool CanDeleteServiceTask
        {
            get { return CanDelete(ResourceTypes.rtServiceTask); }
        }

        /// <summary>
        /// Can start/stop servicetasks
        /// </summary>
        public bool CanStartStopServiceTask
        {
            // This reuses the same start/stop-service bit as moving assets and categories, but on
            // service tasks.
            get { return Can(ResourceTypes.rtServiceTask, UserRightTypes.urtStartStopService); }
        }

        /// <summary>
        /// Can close servicetasks
        /// </summary>
        public bool CanCloseServiceTask
        {
            // Closing is a start/stop of the task, so it checks the same bit as
            // CanStartStopServiceTask.
            get { return Can(ResourceTypes.rtServiceTask, UserRightTypes.urtStartStopService); }
        }
        #endregion

        #region History

        /// <summary>
        /// Can read histories
        /// </summary>
        public bool CanReadHistory
        {
            // Only read is offered for history entries.
            get { return CanRead(ResourceTypes.rtHistory); }
        }
        #endregion

        #region Evaluation

        /// <summary>
        /// Can read evaluations
        /// </summary>
        public bool CanReadEvaluation
        {
            get { return CanRead(ResourceTypes.rtEvaluation); }
        }

        /// <summary>
        /// Can modify evaluations. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteEvaluation
        {
            get { return CanWrite(ResourceTypes.rtEvaluation); }
        }

        /// <summary>
        /// Can create new evaluations
        /// </summary>
        public bool CanCreateEvaluation
        {
            // No delete check is offered for evaluations.
            get { return CanCreate(ResourceTypes.rtEvaluation); }
        }
        #endregion

        #region Employee

        /// <summary>
        /// Can modify employees. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteEmployee
        {
            get { return CanWrite(ResourceTypes.rtEmployee); }
        }

        /// <summary>
        /// Can create new employees
        /// </summary>
        public bool CanCreateEmployee
        {
            get { return CanCreate(ResourceTypes.rtEmployee); }
        }

        /// <summary>
        /// Can delete employees
        /// </summary>
        public bool CanDeleteEmployee
        {
            get { return CanDelete(ResourceTypes.rtEmployee); }
        }
        #endregion

        #region EmployeeTimestamp

        /// <summary>
        /// Can modify employeetimestamps. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteEmployeeTimestamp
        {
            get { return CanWrite(ResourceTypes.rtEmployeeTimestamp); }
        }

        /// <summary>
        /// Can create new employeetimestamps
        /// </summary>
        public bool CanCreateEmployeeTimestamp
        {
            get { return CanCreate(ResourceTypes.rtEmployeeTimestamp); }
        }

        /// <summary>
        /// Can delete employeetimestamps
        /// </summary>
        public bool CanDeleteEmployeeTimestamp
        {
            get { return CanDelete(ResourceTypes.rtEmployeeTimestamp); }
        }
        #endregion

        #region EmployeeAbsenceTimespan

        /// <summary>
        /// Can modify employeeabsencetimespans. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteEmployeeAbsenceTimespan
        {
            get { return CanWrite(ResourceTypes.rtEmployeeAbsenceTimespan); }
        }

        /// <summary>
        /// Can create new employeeabsencetimespans
        /// </summary>
        public bool CanCreateEmployeeAbsenceTimespan
        {
            get { return CanCreate(ResourceTypes.rtEmployeeAbsenceTimespan); }
        }

        /// <summary>
        /// Can delete employeeabsencetimespans
        /// </summary>
        public bool CanDeleteEmployeeAbsenceTimespan
        {
            get { return CanDelete(ResourceTypes.rtEmployeeAbsenceTimespan); }
        }
        #endregion

        #region Enumerations

        /// <summary>
        /// Can modify enumerations. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteEnumerations
        {
            get { return CanWrite(ResourceTypes.rtEnumerations); }
        }

        /// <summary>
        /// Can delete enumerations
        /// </summary>
        public bool CanDeleteEnumerations
        {
            get { return CanDelete(ResourceTypes.rtEnumerations); }
        }
        #endregion

        #region Crew

        /// <summary>
        /// Can modify crews. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteCrew
        {
            get { return CanWrite(ResourceTypes.rtCrew); }
        }

        /// <summary>
        /// Can create new crews
        /// </summary>
        public bool CanCreateCrew
        {
            get { return CanCreate(ResourceTypes.rtCrew); }
        }

        /// <summary>
        /// Can delete crews
        /// </summary>
        public bool CanDeleteCrew
        {
            get { return CanDelete(ResourceTypes.rtCrew); }
        }
        #endregion

        #region ServiceReport

        /// <summary>
        /// Can modify servicereports. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteServiceReport
        {
            get { return CanWrite(ResourceTypes.rtServiceReport); }
        }

        /// <summary>
        /// Can delete servicereports
        /// </summary>
        public bool CanDeleteServiceReport
        {
            get { return CanDelete(ResourceTypes.rtServiceReport); }
        }
        #endregion

        #region Inventory

        /// <summary>
        /// Can modify inventories. Read rights will be included in this result.
        /// </summary>
        public bool CanWriteInventory
        {
            get { return CanWrite(ResourceTypes.rtInventory); }
        }

        /// <summary>
        /// Can create new inventories
        /// </summary>
        public bool CanCreateInventory
        {
            get { return CanCreate(ResourceTypes.rtInventory); }
        }

        /// <summary>
        /// Can delete inventories
        /// </summary>
        public bool CanDeleteInventory
        {
            get { return CanDelete(ResourceTypes.rtInventory); }
        }
        #endregion
    }
}
