using System;
using System.Collections.Concurrent;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Error codes are negative so they cannot collide with valid IDs or counts; the -50x range
    /// refines escInvalidInputData (-500).
    /// </summary>
    public enum ErrorStatusCodes
    {
        escException = -10,
        escSession = -100,
        escUserAlreadyExists = -200,
        escPermission = -300,
        escDatabase = -400,
        escInvalidInputData = -500,
        escAAStartInPast=-501,
        escAAStartAfterEnd=-502,
        escAAAssetIDInvalid=-503,
        escAALocationIDInvalid=-504,
        escAAAssetNotOnLocation=-505,
        escAAEndInPast=-506,
        escATIsConfidential=-507,
        escSTInvalidServiceType=-508,   
        escSTInvalidAsset=-509
    }

    /// <summary>
    /// Values are powers of two so styles combine, e.g. Bold | Underline = 5.
    /// </summary>
    [Flags]
    public enum FormFieldTextStyle
    {
        None = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4
    }
    /// <summary>
    /// Values are fixed numbers, so reordering or renumbering changes how stored configurations are
    /// read.
    /// </summary>
    public enum FormFieldConfigSelectMode
    {
        smEdit = 0,
        smSelect = 1,
        smRadio = 2,
        smMultiSelect = 3,
        emFile = 4,
        emPhoto = 5,
        emSignature = 6,
        smTristate =7,
        emEditPicture = 8
    }

    public enum FormFieldConfigContainerType
    {
        ctField,
        ctFieldSet,
        ctHorizontal,
        ctVertical,
        ctWrap,
        ctStaticText
    }


    public enum HistoryMessageTypes
    {
        hmtInformation,
        hmtWarning,
        hmtError,
        hmtException
    }

    /// <summary>
    /// Explicit values keep stored intervals readable; iuFloatValue (0) means a plain number, not a
    /// time unit.
    /// </summary>
    public enum IntervallUnits
    {
        iuFloatValue = 0,
        iuHours = 1,
        iuDays = 2,
        iuWeeks = 3,
        iuMonths = 4,
        iuYears = 5
    }

    public enum LicenseFeatures
    {
        lfTracking = 1,
        lfDispo = 2,
        lfService = 3
    }



    public enum LocationContactFunctions
    {
        Other = 0,         // Andere Funktion
        MainResponsible=1,  // Hauptverantwortlichen
        Deputy=2
    }

    /// <summary>
    /// Numbers are fixed so stored location types keep their meaning when members are added.
    /// </summary>
    public enum LocationTypes
    {
        ltUndefiniert=0,
        ltBaustelle=1,
        ltLager=2,
        ltWerkstatt=3,
        ltWerk=4,
        /// <summary>
        /// A location whose assets count as available for tracking.
        /// </summary>
        ReadOnlyLocation=5
    }

    public enum RelationType
    {
        rtAbsolute,
        rtRelative,
        /// <summary>
        /// A location inserted into an asset's history by hand.
        /// </summary>
        Insert
    }

    /// <summary>
    /// Numeric values identify resource kinds across the system; append new kinds rather than
    /// renumbering.
    /// </summary>
    public enum ResourceTypes
    {
        rtInvalid = 0,
        /// <summary>
        /// No resource: the same value as rtInvalid, which the rights lists leave out.
        /// </summary>
        rtNone = rtInvalid,
        rtAsset = 1,
        rtAssetType = 2,
        rtAttributeType = 3,
        rtCategory = 4,
        rtConfiguration = 5,
        rtLocation = 6,
        rtTracker = 7,
        rtTrackerTimestamp = 8,
        rtTrackerType = 9,
        rtUser = 10,
        rtHistory = 11,
        rtUserGroup = 12,
        rtFileReference = 13,
        rtAttributeGroup = 14,
        rtAssetTimestamp = 15,
        rtOrder = 16,
        rtDelivery = 17,
        rtSchedulerTask = 18,
        rtOrderItem = 19,
        rtDeliveryItem = 20,
        rtServiceType = 21,
        rtServiceTask = 22,
        rtForm = 23,
        rtAssetAvailability = 24,
        rtEvaluation = 25,
        rtEmployee = 26,
        rtEmployeeTimestamp = 27,
        rtEmployeeAbsenceTimespan = 28,
        rtEnumerations = 29,
        rtCrew = 30,
        rtServiceReport = 31,
        rtInventory = 32
    }

    public enum SchedulerActions
    {
        //nichts
        saNothing = 0,

        //Prüfe auf Updates
        saCheckUpdate = 1,

        //Führt ein Update aus, falls eines vorhanden ist.
        saDoUpdate = 2,

        //Führt den angegebenen Prozess aus
        saRunProcess = 3,

        //Sichert die Datenbank und den Config Ordner
        saBackup = 4,

        saRestartIIS = 5,

        saReboot = 6,

        /// <summary>
        /// Kept so its value 7 stays reserved and is not reused by a new action.
        /// </summary>
        [Obsolete]
        saUpdateServiceStates = 7,
        saFinalDeleteEntitiesAndHistory=8

    }

    //Dieses Enum ist von außen gegeben und darf NICHT geändert werden
    public enum SelectFilterOperator
    {
        /// <summary>
        /// Value 0 and Column 1 mark operand kinds, the rest are operators; Leaser spellings must
        /// stay as they are.
        /// </summary>
        Value = 0,
        Column = 1,
        Equal = 2,
        Unequal = 3,
        Greater = 4,
        Leaser = 5,
        GreaterOrEqual = 6,
        LeaserOrEqual = 7,
        IsNull = 8,
        IsNotNull = 9,
        Like = 10,
        AND = 11,
        OR = 12
    }
    public enum SelectFilterValueType
    {
        NoType = 0,
        String = 1,
        Integer = 2,
        Double = 3,
        DateTime = 4,
        Bool = 5
    }

    public enum ServiceKinds : int
    {
        skNotSet = 0,
        skMaintenance = 1,
        skRepair = 2,
        skInspection = 3,
        skAuthorization = 4,
        skAssembly = 5
    }

    /// <summary>
    /// Values are spaced in steps so new states can be slotted between, and the numeric order runs
    /// from no services through warning and overdue to input needed.
    /// </summary>
    public enum ServiceStates
    {
        ssNoServices = 0,
        ssOK = 10,
        ssServiceInProgress=15,
        ssBeforeDate = 20,
        ssWarning = 30,
        ssServiceOverdone = 35,
        ssAfterDate = 40,
        ssExceeded = 50,
        ssNeedInput = 60
    }

    public enum ServiceTypeConditionModes
    {
        ValueWithIntervall = 0,
        DateWithIntervall = 1,
        Value = 2,
        Date = 3
    }

    /// <summary>
    /// Values start at 1; svDeleted is set apart at 99.
    /// </summary>
    public enum StatusValues
    {
        svNormal = 1,                           //Normal
        svPending = 2,
        svDefect = 3,                           //Defekt
        svArchive = 4,                          //Im Archive
        svReadOnly = 5,                         //Gesperrt
        svLocked = 6,
        svDeleted = 99
    }

    public enum ThresholdTypes
    {
        ttValue=0,
        /// <summary>
        /// An absolute amount, days for date conditions: the same threshold as ttValue.
        /// </summary>
        ttDays=ttValue,
        ttPercent=1
    }

    public enum TrackerStatus
    {
        tsDefault=0,
        tsPosition=1,
        tsLockAsset=2,
        tsUnlockAsset=3,
        /// <summary>
        /// 0x40 is a single bit apart from the low codes 0 to 3, so it can be tested separately
        /// from them.
        /// </summary>
        tsExtendedData=0x40,
        /// <summary>
        /// The client's further codes: extended data that carries a position, data sent again
        /// by the tracker, and the extended type of a daily activity pattern.
        /// </summary>
        ExtendedPos=0x41,
        ResendingData=0x80,
        ListOnly=0x81
    }

    /// <summary>
    /// Bits combine into a rights mask, e.g. Read | Write | Create = 0x7.
    /// </summary>
    public enum UserRightTypes
    {
        urtNothing = 0,
        urtRead = 0x1,
        urtWrite = 0x2,
        urtCreate = 0x4,
        urtDelete = 0x8,
        urtConfidentialDocuments = 0x10,
        urtConfidentialAttributes = 0x20,
        /// <summary>
        /// These four members share 0x40, so granting one grants all of them and they cannot be
        /// told apart in a mask.
        /// </summary>
        urtStartStopService = 0x40,
        urtMoveAsset = 0x40,
        urtMoveCategory = 0x40,
        urtManualAssignment = 0x40,
        urtLockAsset = 0x80        
    }

}
