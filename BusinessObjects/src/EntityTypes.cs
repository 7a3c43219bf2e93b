/*
 * Numbers each kind of entity. etInvalid is 0, so a default-initialised value names no real
 * entity. The values run from 0 to 35 with 10 unused, so code must not assume that every number in
 * that range is a defined member.
 */
namespace ElneRel.SmartDispo.BusinessObjects
{
	/// <summary>
	/// Entity types
	/// </summary>
	public enum EntityTypes
	{
		etInvalid = 0,
		etAsset = 1,
		etAssetType = 2,
		etCategory = 3,
		etLocation = 4,
		etTracker = 5,
		etTrackerType = 6,
		etUser = 7,
		etTrackerTimestamp = 8,
		etAssetTimestamp = 9,
		etOrder = 11,
		etOrderItem = 12,
		etDelivery = 13,
		etDeliveryItem = 14,
		etAttributeGroup = 15,
		etAttributeType = 16,
		etConfiguration = 17,
        etFileReference = 18,
		etUserGroup = 19,
        etServiceType = 20,
        etServiceTask = 21,
        etForm = 22,
        etAssetAvailability = 23,
        etOrganizationalUnit = 24,
        etEmployee = 25,
        etEmployeeTimestamp = 26,
        etEmployeeAbsenceTimespan = 27,
        etEmployeeLocationTimespan = 28,
        etEnumerations = 29,
        etWorkTimeShift = 30,
        etCrew = 31,
        etCrewLocationTimespan = 32,
        etServiceReport = 33,
        etInventory = 34,
        etInventoryItem = 35
	}
}
