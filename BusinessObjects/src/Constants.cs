namespace ElneRel.SmartDispo.BusinessObjects
{
	public static class Constants
	{
		/// <summary>
		/// The bits of ResourceRights.Access; they are the same bits as UserRightTypes, which
		/// UserRights tests against the same mask.
		/// </summary>
		public enum ResourceAccessRight : uint
		{
			NoAccess = 0,
			ReadAccess = 0x1,
			WriteAccess = 0x2,
			CreateAccess = 0x4,
			DeleteAccess = 0x8,
			CanAccessConfidentialDocumentsAccess = 0x10,
			CanAccessConfidentialAttributesAccess = 0x20,
			CanStartStopServiceTaskAccess = 0x40,
			CanMoveAssetAccess = 0x40,
			CanMoveCategoryAccess = 0x40,
			RA_CanManualAssignTrackerTimestamp = 0x40,
			CanLockAssetAccess = 0x80
		}
	}
}
