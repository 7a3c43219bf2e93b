/*
 * Holds one access-rights row for a user group, made of a resource number and a bitmask of access
 * flags, plus the static table name, column list and primary key used to store such rows. Each
 * boolean property reads one flag from Access. Setting a flag also adds the flags it implies, and
 * clearing one removes the flags that depend on it, so higher rights never stand without the lower
 * ones. Every such change goes through the Access setter, which raises change notifications for
 * Access and all derived flag properties. Tracker timestamp resources follow their own rules, in
 * which create and delete do not imply write.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
  [DataContract]
  public class ResourceRights : NotifyBase
  {
    public static string TableName = "resourcerights";

    /// <summary>
    /// The four names match the four DataMember properties exactly, with the primary key first.
    /// </summary>
    public static List<string> Columns = new List<string>() { "ResourceRightsID", "Resource", "Access", "UserGroupID" };

    public static string PrimaryKey = "ResourceRightsID";
    

    /// <summary>
    /// Constructors write these fields directly, so building or copying an instance raises no
    /// change notifications.
    /// </summary>
    private long _resourceRightsID;
    private int _resource;
    private uint _access;
    private long _userGroupID;

    /// <summary>
    /// Leaves every field zero, so the new instance has no access and compares only by reference
    /// until it gets an ID.
    /// </summary>
    public ResourceRights() { }

    /// <summary>
    /// Only resource and access are set; the ID and user group stay zero until assigned, so such an
    /// instance compares by reference.
    /// </summary>
    public ResourceRights(int resource, uint access)
    {
      _resource = resource;
      _access = access;
    }

    /// <summary>
    /// Copies all four fields. The copy equals the source only when the ID is above zero; with ID
    /// zero or below it is a distinct object for Equals.
    /// </summary>
    public ResourceRights(ResourceRights rr)
    {
      _resourceRightsID = rr._resourceRightsID;
      _resource = rr._resource;
      _access = rr._access;
      _userGroupID = rr._userGroupID;
    }

    /// <summary>
    /// All rows with the same unsaved ID share one hash, and the hash follows a settable ID, so an
    /// instance's ID should not change while it is a key in a hashed collection.
    /// </summary>
    public override int GetHashCode()
    {
      return _resourceRightsID.GetHashCode();
    }

    /// <summary>
    /// Null and any object that is not a ResourceRights give false before the typed overload runs.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (!(obj is ResourceRights))
        return false;

      return Equals((ResourceRights)obj);
    }

    /// <summary>
    /// With an ID above zero, other is dereferenced directly and must not be null; with ID zero or
    /// below, null simply gives false.
    /// </summary>
    public bool Equals(ResourceRights other)
    {
      // A row with ID zero or below equals only itself; saved rows compare by ID, which
      // GetHashCode also uses.
      if (_resourceRightsID <= 0) return object.ReferenceEquals(this, other);
      return _resourceRightsID == other._resourceRightsID;
    }

    [DataMember]
    public long ResourceRightsID
    {
      get { return _resourceRightsID; }
      set
      {
        _resourceRightsID = value;
        OnPropertyChanged("ResourceRightsID");
      }
    }
    [DataMember]
    public int Resource
    {
      get { return _resource; }
      set
      {
        _resource = value;
        OnPropertyChanged("Resource");
        // ResourceType and ResourceTypeString are computed from Resource, so bound views of them
        // refresh here too.
        OnPropertyChanged("ResourceType");
        OnPropertyChanged("ResourceTypeString");
      }
    }
    [DataMember]
    public uint Access
    {
      get { return _access; }
      set
      {
        _access = value;
        OnPropertyChanged("Access");
        // Every flag property below is computed from Access, so one change to the mask notifies
        // all of them.
        OnPropertyChanged("ReadAccess");
        OnPropertyChanged("WriteAccess");
        OnPropertyChanged("CreateAccess");
        OnPropertyChanged("DeleteAccess");
        OnPropertyChanged("CanAccessConfidentialAttributes");
        OnPropertyChanged("CanAccessConfidentialDocuments");
        OnPropertyChanged("CanMoveAsset");
        OnPropertyChanged("CanMoveCategory");
        OnPropertyChanged("CanStartStopServiceTask");
        OnPropertyChanged("CanLockAsset");
        OnPropertyChanged("CanManualAssignTrackerTimestamp");
      }
    }
    [DataMember]
    public long UserGroupID
    {
      get { return _userGroupID; }
      set
      {
        _userGroupID = value;
        OnPropertyChanged("UserGroupID");
      }
    }
    [XmlIgnore, IgnoreDataMember]
    public ResourceTypes ResourceType
    {
      // A plain cast with no range check: a number with no named ResourceTypes member passes
      // through unchanged.
      get { return (ResourceTypes)Resource; }
      set { Resource = (int)value; }
    }

    [XmlIgnore, IgnoreDataMember]
    public string ResourceTypeString
    {
      get
      {
        // Out-of-range resource numbers yield an empty string instead of an index error.
        if (Resource >= 0 && Resource < Common.ResourceTypeStrings.Count)
          return (Common.ResourceTypeStrings[Resource]);
        else
          return ("");
      }
    }


    [XmlIgnore, IgnoreDataMember]
    public bool ReadAccess
    {
      // Each getter tests a single bit, so other flags in the mask never affect the result.
      get { return ((Access & (uint)Constants.ResourceAccessRight.ReadAccess) != 0); }
      set
      {
        // Clearing read replaces the whole mask with NoAccess rather than removing one bit,
        // because every other right implies read and cannot stay without it.
        if (value)
          Access |= (uint)Constants.ResourceAccessRight.ReadAccess;
        else
          Access = (uint)Constants.ResourceAccessRight.NoAccess;
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public bool WriteAccess
    {
      get { return ((Access & (uint)Constants.ResourceAccessRight.WriteAccess) != 0); }
      set
      {
        // Granting write also grants read.
        if (value)
          Access |= (uint)Constants.ResourceAccessRight.WriteAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
        else
        {
          // Tracker timestamps keep create and delete independent of write, so only the write bit
          // is removed there.
          if (ResourceType == ResourceTypes.rtTrackerTimestamp)
          {
            // Example: a mask of Create, Delete, Write and Read becomes Create, Delete and Read.
            Access &= ~(uint)Constants.ResourceAccessRight.WriteAccess;
          }
          else
            Access = (uint)Constants.ResourceAccessRight.ReadAccess; // remove write, create, and delete flags if present !!!
        }
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public bool CreateAccess
    {
      get { return ((Access & (uint)Constants.ResourceAccessRight.CreateAccess) != 0); }
      set
      {
        if (value)
        {
          // For tracker timestamps create implies read only, not write.
          if (ResourceType == ResourceTypes.rtTrackerTimestamp)
          {
            // Unlike other resources, write is not added here.
            Access |= (uint)Constants.ResourceAccessRight.CreateAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
          }
          else
            Access |= (uint)Constants.ResourceAccessRight.CreateAccess | (uint)Constants.ResourceAccessRight.WriteAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
        }
        else
        {
          // Non-tracker example: a service task with Create, Delete, CanStartStop, Write, Read and
          // CanLockAsset becomes Write, Read and CanLockAsset. Flags that do not depend on create
          // are preserved, and write and read are forced on.
          if (ResourceType == ResourceTypes.rtTrackerTimestamp)
          {
            // Keeps read and any existing write but drops every other flag; WriteAccess is read
            // before Access is reassigned, so the current write bit survives.
            Access = (uint)Constants.ResourceAccessRight.ReadAccess | (WriteAccess ? (uint)Constants.ResourceAccessRight.WriteAccess : 0u);
          }
          else
            // Starting or stopping a service task implies create, so it goes with create.
            Access = (Access & ~((uint)Constants.ResourceAccessRight.CreateAccess | (uint)Constants.ResourceAccessRight.DeleteAccess | (ResourceType == ResourceTypes.rtServiceTask ? (uint)Constants.ResourceAccessRight.CanStartStopServiceTaskAccess : 0u))) | (uint)Constants.ResourceAccessRight.ReadAccess | (uint)Constants.ResourceAccessRight.WriteAccess; // remove create, and delete flags if present !!!
        }
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public bool DeleteAccess
    {
      get { return ((Access & (uint)Constants.ResourceAccessRight.DeleteAccess) != 0); }
      // Clearing removes only the delete bit, leaving create, write and read in place.
      set
      {
        if (value)
        {
          if (ResourceType == ResourceTypes.rtTrackerTimestamp)
          {
            // For tracker timestamps delete implies create and read but not write; elsewhere it
            // also implies write.
            Access |= (uint)Constants.ResourceAccessRight.DeleteAccess | (uint)Constants.ResourceAccessRight.CreateAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
          }
          else
            Access |= (uint)Constants.ResourceAccessRight.DeleteAccess | (uint)Constants.ResourceAccessRight.CreateAccess | (uint)Constants.ResourceAccessRight.WriteAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
        }
        else
          Access &= ~(uint)Constants.ResourceAccessRight.DeleteAccess;
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public bool CanAccessConfidentialAttributes
    {
      // Unlike confidential documents, granting this flag does not add read, and clearing it
      // touches no other bit.
      get { return ((Access & (uint)Constants.ResourceAccessRight.CanAccessConfidentialAttributesAccess) != 0); }
      set
      {
        if (value)
          Access |= (uint)Constants.ResourceAccessRight.CanAccessConfidentialAttributesAccess;
        else
          Access &= ~(uint)Constants.ResourceAccessRight.CanAccessConfidentialAttributesAccess;
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public bool CanAccessConfidentialDocuments
    {
      get { return ((Access & (uint)Constants.ResourceAccessRight.CanAccessConfidentialDocumentsAccess) != 0); }
      set
      {
        // Granting access to confidential documents also grants read; clearing removes only this
        // flag.
        if (value)
          Access |= (uint)Constants.ResourceAccessRight.CanAccessConfidentialDocumentsAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
        else
          Access &= ~(uint)Constants.ResourceAccessRight.CanAccessConfidentialDocumentsAccess;
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public bool CanMoveAsset
    {
      get { return ((Access & (uint)Constants.ResourceAccessRight.CanMoveAssetAccess) != 0); }
      set
      {
        // Moving an asset implies write and read; clearing removes only the move bit.
        if (value)
          Access |= (uint)Constants.ResourceAccessRight.CanMoveAssetAccess | (uint)Constants.ResourceAccessRight.WriteAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
        else
          Access &= ~(uint)Constants.ResourceAccessRight.CanMoveAssetAccess;
      }
    }
    
    [XmlIgnore, IgnoreDataMember]
    public bool CanMoveCategory
    {
      get { return ((Access & (uint)Constants.ResourceAccessRight.CanMoveCategoryAccess) != 0); }
      set
      {
        // Same pattern as CanMoveAsset: moving a category implies write and read, and clearing
        // drops only the move bit.
        if (value)
          Access |= (uint)Constants.ResourceAccessRight.CanMoveCategoryAccess | (uint)Constants.ResourceAccessRight.WriteAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
        else
          Access &= ~(uint)Constants.ResourceAccessRight.CanMoveCategoryAccess;
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public bool CanStartStopServiceTask
    {
      get { return ((Access & (uint)Constants.ResourceAccessRight.CanStartStopServiceTaskAccess) != 0); }
      set
      {
        // Starting or stopping a service task implies create, write and read.
        if (value)
          Access |= (uint)Constants.ResourceAccessRight.CanStartStopServiceTaskAccess | (uint)Constants.ResourceAccessRight.CreateAccess | (uint)Constants.ResourceAccessRight.WriteAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
        else
          Access &= ~(uint)Constants.ResourceAccessRight.CanStartStopServiceTaskAccess;
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public bool CanLockAsset
    {
      get { return ((Access & (uint)Constants.ResourceAccessRight.CanLockAssetAccess) != 0); }
      set
      {
        // Locking an asset implies write and read; clearing leaves those flags set.
        if (value)
          Access |= (uint)Constants.ResourceAccessRight.CanLockAssetAccess | (uint)Constants.ResourceAccessRight.WriteAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
        else
          Access &= ~(uint)Constants.ResourceAccessRight.CanLockAssetAccess;
      }
    }

    [XmlIgnore, IgnoreDataMember]
    public bool CanManualAssignTrackerTimestamp
    {
      // This flag is named RA_CanManualAssignTrackerTimestamp in the constants, unlike the other
      // flags, which end in Access.
      get { return ((Access & (uint)Constants.ResourceAccessRight.RA_CanManualAssignTrackerTimestamp) != 0); }
      set
      {
        // Manual timestamp assignment implies create and read but not write, matching the tracker
        // timestamp rules above.
        if (value)
          Access |= (uint)Constants.ResourceAccessRight.RA_CanManualAssignTrackerTimestamp | (uint)Constants.ResourceAccessRight.CreateAccess | (uint)Constants.ResourceAccessRight.ReadAccess;
        else
          Access &= ~(uint)Constants.ResourceAccessRight.RA_CanManualAssignTrackerTimestamp;
      }
    }
  }
}
