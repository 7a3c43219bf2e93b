/*
 * Defines the core value and rights types of this namespace: a long-backed identifier with value
 * equality, a generator for random-looking long ids, an observable log whose entries can merge,
 * and user rights whose allowed access levels depend on the right's category. Display names for
 * right categories and access levels come from application resource lists indexed by enum value,
 * so Application.Current must hold those resources before UserRight or UserRightType is first
 * used. UserRightDialog builds its access combo from the valid levels of the selected category and
 * moves the selection to the nearest allowed level whenever the category changes. Log entries and
 * rights raise PropertyChanged only when a setter receives a value that compares unequal to the
 * current one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.Common;


namespace WPF_Smart
{
	/// <summary>
	/// Produces long ids by mixing a pseudo-random number with the current clock ticks and a
	/// caller-supplied seed.
	/// </summary>
	class SimpleGUID
	{
		/// <summary>
		/// Shared by all calls; its value after incrementing seeds the Random for that call, so
		/// each call draws from a differently seeded generator.
		/// </summary>
		static private int counter;

		static public long getGUID(long seed = 0)
		{
			counter++;
			Random rand = new Random(counter);
			long tick = DateTime.Now.Ticks;
			// NextDouble is in [0, 1), so rvalue runs from 0 up to just under Int64.MaxValue.
			long rvalue = (long)(rand.NextDouble() * Int64.MaxValue);
			long result = rvalue * 2003;
			// Folding the seed into the ticks lets callers vary the result for the same tick; with
			// the default seed of 0 the ticks pass through unchanged.
			long input = seed ^ tick;
			// Example: for seed 5 and tick 12, input is 5 ^ 12 = 9, which is then XORed into the
			// scaled random value.
			result = result ^ (input);
			return result;
		}
	}

	// SmartGUID represents a GUID or, in essence, a long.
	// We do it in a class so we can distinguish it from int or long.

	public class SmartGUID
	{
		/// <summary>
		/// The only state: equality, hashing and the long conversion all read it, and the
		/// parameterless constructor leaves it at 0.
		/// </summary>
		private long sid;

		public SmartGUID()
		{

		}

		/// <summary>
		/// Reads guid.sid directly, so guid must not be null.
		/// </summary>
		public SmartGUID(SmartGUID guid)
		{
			sid = guid.sid;
		}

		public SmartGUID(long value)
		{
			sid = value;
		}

		/// <summary>
		/// Compares by value, so two distinct instances with the same sid are equal; property
		/// setters that use != therefore skip notification when such an instance replaces another.
		/// </summary>
		public static bool operator ==(SmartGUID guid1, SmartGUID guid2)
		{
			// If both are null, or both are same instance, return true.  
			if (System.Object.ReferenceEquals(guid1, guid2))
			{
				return true;
			}

			// If one is null, but not both, return false.  
			if (((object)guid1 == null) || ((object)guid2 == null))
			{
				return false;
			}

			return guid1.sid == guid2.sid;
		}

		public static bool operator !=(SmartGUID guid1, SmartGUID guid2)
		{
			return !(guid1 == guid2);
		}

		public override bool Equals(object obj)
		{
			// If parameter is null return false.  
			if (obj == null)
			{
				return false;
			}

			// If parameter cannot be cast to SmartGUID return false.
			SmartGUID ident = obj as SmartGUID;

			if ((object)ident == null)
			{
				return false;
			}

			// Return true if the fields match.
			return (sid == ident.sid);
		}

		/// <summary>
		/// Typed overload chosen when the argument is statically a SmartGUID; the cast to object
		/// makes the null test a plain reference check instead of a call into operator ==.
		/// </summary>
		public bool Equals(SmartGUID guid)
		{
			// If parameter is null return false.  
			if ((object)guid == null)
			{
				return false;
			}

			// Return true if the fields match.
			return (sid == guid.sid);
		}

		/// <summary>
		/// Hashes sid alone, matching Equals, so instances with equal sid land on the same
		/// dictionary key.
		/// </summary>
		public override int GetHashCode()
		{
			return sid.GetHashCode();
		}

		/// <summary>
		/// Lets a SmartGUID stand where a long is expected; guid must not be null because sid is
		/// read directly.
		/// </summary>
		public static implicit operator long(SmartGUID guid)
		{
			return guid.sid;
		}

		/// <summary>
		/// Same value as the implicit long conversion, exposed as a read-only property.
		/// </summary>
		public long asInt
		{

			get {
				return sid;
			}
		}
	};

	/// <summary>
	/// One log entry with change notification; the static members hold the application-wide list
	/// that every add call appends to.
	/// </summary>
	public class SmartLog : INotifyPropertyChanged
	{
		/// <summary>
		/// Merge tags: consecutive add calls carrying the same tag other than AT_NONE keep only the
		/// newest entry.
		/// </summary>
		public enum AccumType
		{
			AT_NONE,
			AT_EditUserdata,
			AT_EditLocationData,
			AT_EditAssetAttributes,
			AT_EditMaintenance,
			AT_EditAssetName,
		};

		public enum TargetIDType
		{
			TID_UNDEF,
			TID_Asset,
			TID_AssetType,
			TID_Category,
			TID_Location,
			TID_Cost,
			TID_Dispo,
			TID_DNote,
			TID_User,
			TID_UserRight,
		};

		/// <summary>
		/// Shared by every caller; being an ObservableCollection, it lets bound views see each
		/// append and each removal made by a merge.
		/// </summary>
		static public ObservableCollection<SmartLog> loglist { get; set; } = new ObservableCollection<SmartLog>();

		/// <summary>
		/// Tag of the most recent add, compared with the next call's tag to decide between
		/// replacing and appending.
		/// </summary>
		static AccumType lastaccumid = AccumType.AT_NONE;

		/// <summary>
		/// Example: add(a, AT_EditAssetName) then add(b, AT_EditAssetName) removes a and appends b,
		/// leaving one entry; a following add(c) with AT_NONE appends c and clears the remembered
		/// tag, so a later AT_EditAssetName call appends instead of replacing.
		/// </summary>
		static public void add(SmartLog log, AccumType accumid = AccumType.AT_NONE)
		{
			if (accumid != AccumType.AT_NONE)
			{
				if (accumid == lastaccumid)
				{
					// Replace the last entry...
					loglist.RemoveAt(loglist.Count - 1);
				}
			}

			// Stored even when it is AT_NONE, so any untagged add ends a merge run.
			lastaccumid = accumid;
			loglist.Add(log);

		}

		/// <summary>
		/// Same merge rule as the SmartLog overload, but builds the entry itself with only the
		/// description set and every other field at its default.
		/// </summary>
		static public void add(string _description, AccumType accumid = AccumType.AT_NONE)
		{
			if (accumid != AccumType.AT_NONE)
			{
				if (accumid == lastaccumid)
				{
					// Replace the last entry...
					loglist.RemoveAt(loglist.Count - 1);
				}
			}

			lastaccumid = accumid;
			SmartLog newentry = new SmartLog()
			{
				description = _description,
			};

			loglist.Add(newentry);

		}

		/// <summary>
		/// Call between edits that share a tag but must stay separate entries; the next tagged add
		/// then appends rather than replacing.
		/// </summary>
		static public void resetAccum()
		{
			lastaccumid = AccumType.AT_NONE;
		}

		/// <summary>
		/// Defaults: guid and targetid both hold sid 0, and timestamp is the time this object was
		/// created, not the time it was added to loglist.
		/// </summary>
		private SmartGUID _guid = new SmartGUID();
		private long _userid;
		private DateTime _timestamp = DateTime.Now;
		private string _description;
		private TargetIDType _targetidtype;
		private SmartGUID _targetid = new SmartGUID(0);

		public SmartGUID guid {
			get { return _guid; }
			set { if (_guid != value) { _guid = value; NotifyPropertyChanged("guid"); } }
		}

		public long userid {
			get { return _userid; }
			set { if (_userid != value) { _userid = value; NotifyPropertyChanged("userid"); } }
		}

		public DateTime timestamp {
			get { return _timestamp; }
			set { if (_timestamp != value) { _timestamp = value; NotifyPropertyChanged("timestamp"); } }
		}

		public string description {
			get { return _description; }
			set { if (_description != value) { _description = value; NotifyPropertyChanged("description"); } }
		}

		public TargetIDType targetidtype {
			get { return _targetidtype; }
			set { if (_targetidtype != value) { _targetidtype = value; NotifyPropertyChanged("targetidtype"); } }
		}

		public SmartGUID targetid {
			get { return _targetid; }
			set { if (_targetid != value) { _targetid = value; NotifyPropertyChanged("targetid"); } }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}
	}

	/// <summary>
	/// One granted right: a category from UserRightType, an access level and a location id, with
	/// display strings for the category and the level.
	/// </summary>
	public class UserRight : INotifyPropertyChanged
	{

		/// <summary>
		/// The numeric values double as indexes into UserRightAccessTypeNames and as the distances
		/// UserRightDialog uses to find the nearest allowed level.
		/// </summary>
		public enum UserRightAccessTypes
		{
			R_None = 0,
			R_SeeOwn = 1,
			R_DeleteOwn = 2,
			R_SeeAll = 3,
			R_EditOwn = 4,
			R_Create = 5,
			R_EditAll = 6,
			R_DeleteAll = 7,
		}
		;

#pragma warning disable CA2211 // Non-constant fields should not be visible
		/// <summary>
		/// Read once when the type is first used; the resource must be a List&lt;string&gt; in enum
		/// order with at least eight entries, since valuestring and the dialog index it by access
		/// value.
		/// </summary>
		static public List<string> UserRightAccessTypeNames = (List<string>)Application.Current.FindResource("UserRightAccessTypes");
#pragma warning restore CA2211 // Non-constant fields should not be visible

		private SmartGUID _guid;
		private UserRightType _urtype;
		private UserRightAccessTypes _access;
		/// <summary>
		/// Not set by the constructor, so it stays null until assigned.
		/// </summary>
		private SmartGUID _locationid;

		/// <summary>
		/// Starts as the UR_None category, with access at its default R_None and a guid of sid 0.
		/// </summary>
		public UserRight()
		{
			_urtype = UserRightType.UR_None();
			_guid = new SmartGUID();
		}

		public SmartGUID guid {
			get { return _guid; }
			set { if (_guid != value) { _guid = value; NotifyPropertyChanged("guid"); } }
		}

		public UserRightType urtype {
			get { return _urtype; }
			set { if (_urtype != value) { _urtype = value; NotifyPropertyChanged("urtype"); } }
		}

		public UserRightAccessTypes access {
			get { return _access; }
			set { if (_access != value) { _access = value; NotifyPropertyChanged("access"); } }
		}

		public SmartGUID locationid {
			get { return _locationid; }
			set { if (_locationid != value) { _locationid = value; NotifyPropertyChanged("locationid"); } }
		}

		/// <summary>
		/// The category's display name, filled in by UserRightType.init when urtype was built.
		/// </summary>
		public string keystring {
			get { return urtype.name; }
		}

		public string valuestring {
			get {
				// The access value is the index, e.g. R_SeeAll reads entry 3.
				return UserRightAccessTypeNames[(int)access];
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

	}

	/// <summary>
	/// Pairs an access level with its display name as one item of the dialog's access combo; its
	/// setters raise no change notification.
	/// </summary>
	public class UserRightAccessTypeEntries : INotifyPropertyChanged
	{
		public string name { get; set; }
		public UserRight.UserRightAccessTypes access { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}
	}
	public partial class UserRightDialog : Window
	{

		/// <summary>
		/// The window is its own DataContext so its XAML bindings can reach availableAccess and the
		/// other public properties; UpdateAAList then fills the access list for whatever category
		/// the type combo starts on.
		/// </summary>
		public UserRightDialog()
		{
			this.DataContext = this;
			InitializeComponent();
			WindowStartupLocation = WindowStartupLocation.CenterScreen;

			UpdateAAList();

		}

		/// <summary>
		/// Items for the access combo; rebuilt by UpdateAAList on every category change.
		/// </summary>
		private VeryObservableCollection<UserRightAccessTypeEntries> _availableAccess = new VeryObservableCollection<UserRightAccessTypeEntries>();

		/// <summary>
		/// The access level last selected in the access combo, kept across category changes so the
		/// nearest allowed level can be picked.
		/// </summary>
		private UserRight.UserRightAccessTypes selectedAccess;

		/// <summary>
		/// Category and combo index are the same number: the getter builds a UserRightType from
		/// SelectedIndex and the setter writes the enum value back, so the type combo items must
		/// follow UserRightTypes order.
		/// </summary>
		public UserRightType userRight {
			get {
				return new UserRightType((UserRightType.UserRightTypes)NewTypeCombo.SelectedIndex);
			}
			set { NewTypeCombo.SelectedIndex = (int)value.type; }
		}

		/// <summary>
		/// Returns R_None when the combo is not yet assigned or has no selection.
		/// </summary>
		public UserRight.UserRightAccessTypes userAccess {
			get {
				if (NewRightCombo != null && NewRightCombo.SelectedItem != null)
				{
					return ((UserRightAccessTypeEntries)NewRightCombo.SelectedItem).access;
				}
				return UserRight.UserRightAccessTypes.R_None;
			}
			// Selects the first entry with the given level; if the level is not in
			// availableAccess, the current selection stays as it is.
			set {
				foreach (UserRightAccessTypeEntries item in availableAccess)
				{

					if (item.access == value)
					{
						NewRightCombo.SelectedItem = item;
						return;
					}
				}

			}

		}

		/// <summary>
		/// Setting DialogResult closes a window opened with ShowDialog and becomes the value that
		/// call returns; false here, true for the save button.
		/// </summary>
		private void UserRightCancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void UserRightSaveButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		/// <summary>
		/// Rebuilds availableAccess from the selected category's valid levels and picks the level
		/// numerically closest to selectedAccess; on a tie the earlier entry in validAccessLevels
		/// wins, since only a strictly smaller distance replaces the choice.
		/// </summary>
		private void UpdateAAList()
		{
			// Copied first because any selection change on NewRightCombo runs its handler, which
			// overwrites selectedAccess.
			UserRight.UserRightAccessTypes wanted = selectedAccess;
			availableAccess.Clear();
			// find closest match to selected...

			int minimalError = 100;
			UserRight.UserRightAccessTypes astype = wanted;

			foreach (UserRight.UserRightAccessTypes t in userRight.validAccessLevels)

			{
				UserRightAccessTypeEntries item = new UserRightAccessTypeEntries() {
					access = t,
					name = UserRight.UserRightAccessTypeNames[(int)t]
				};
				availableAccess.Add(item);

				// The distance is measured from the original selectedAccess, so the closest
				// valid level is chosen.
				int error = Math.Abs(t - wanted);
				// Example: wanted R_EditOwn (4) with category UR_Types gives distances 1 to
				// R_SeeAll, 2 to R_EditAll and 3 to R_DeleteAll, so R_SeeAll is chosen.
				if (error < minimalError)
				{
					minimalError = error;
					astype = t;
				}

			}


			// Skipped while the access combo field is not yet assigned; availableAccess is still
			// rebuilt in that case.
			if (NewRightCombo != null)
			{
				userAccess = astype;
			}

		}

		/// <summary>
		/// A new category can rule out the current access level, so the list and the selection are
		/// recomputed.
		/// </summary>
		private void NewTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateAAList();
		}

		private void NewRightCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Remembers the pick for later category changes; it also runs when UpdateAAList sets
			// userAccess, so selectedAccess then follows the substituted level as well.
			selectedAccess = userAccess;
		}

		public VeryObservableCollection<UserRightAccessTypeEntries> availableAccess {
			get { return _availableAccess; }
		}

	}

	/// <summary>
	/// A rights category with its display name and the access levels allowed for it; every
	/// constructor goes through init, whether given the enum, an int index, or one of the static
	/// factory methods.
	/// </summary>
	public class UserRightType
	{
		/// <summary>
		/// Placeholder until init replaces it with the resource name.
		/// </summary>
		public string name = "-";

		public enum UserRightTypes
		{
			UR_None = 0,
			UR_Assets = 1,
			UR_Costs = 2,
			UR_Types = 3,
			UR_User = 4,
			UR_UserRights = 5,
			UR_Location = 6,
			UR_LocationAssets = 7,
			UR_LocationRights = 8,
			UR_Tracks = 9,
			UR_Order = 10,
			UR_Dispo = 11,
			UR_DNote = 12,
			UR_Eval = 13,
			UR_Settings = 14,
		}
		;

		public UserRightTypes type;
#pragma warning disable CA2211 // Non-constant fields should not be visible
		/// <summary>
		/// Resource list indexed by UserRightTypes value, so it needs an entry for each of the
		/// fifteen values, in enum order.
		/// </summary>
		static public List<string> UserRightTypeNames = (List<string>)Application.Current.FindResource("UserRightTypes");
#pragma warning restore CA2211 // Non-constant fields should not be visible



		/// <summary>
		/// Filled by init; its order matters because UpdateAAList lists the levels in this order
		/// and breaks distance ties by it.
		/// </summary>
		public List<UserRight.UserRightAccessTypes> validAccessLevels;

		public UserRightType(UserRightTypes righttype)
		{
			init(righttype);
		}

		/// <summary>
		/// Casts without a range check, so the index must name a UserRightTypes value for the name
		/// lookup in init to find an entry.
		/// </summary>
		public UserRightType(int typeindex)
		{
			init((UserRightTypes)typeindex);
		}

		/// <summary>
		/// Looks up a display name by index without building a UserRightType.
		/// </summary>
		public static string UserRightTypeName(int index)
		{
			return UserRightTypeNames[index];
		}

		/// <summary>
		/// Sets type, name and a fresh validAccessLevels list; the switch fixes which levels the
		/// dialog offers for each category, e.g. UR_Costs allows only R_SeeAll, R_EditOwn and
		/// R_DeleteAll.
		/// </summary>
		protected void init(UserRightType.UserRightTypes righttype)
		{
			type = righttype;

			name = UserRightTypeNames[(int)type];

			validAccessLevels = new List<UserRight.UserRightAccessTypes>();

			switch (type)
			{
				case UserRightTypes.UR_None:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_None);
					break;
				case UserRightTypes.UR_Assets:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_None);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightTypes.UR_Costs:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightTypes.UR_Types:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightTypes.UR_User:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightTypes.UR_UserRights:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightTypes.UR_Location:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightTypes.UR_LocationAssets:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightTypes.UR_LocationRights:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				// UR_Tracks, UR_Order, UR_Dispo, UR_DNote and UR_Eval each allow all eight levels.
				case UserRightType.UserRightTypes.UR_Tracks:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_None);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightType.UserRightTypes.UR_Order:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_None);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightType.UserRightTypes.UR_Dispo:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_None);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightType.UserRightTypes.UR_DNote:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_None);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightType.UserRightTypes.UR_Eval:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_None);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_SeeAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditAll);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_Create);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;
				case UserRightType.UserRightTypes.UR_Settings:
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_None);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_EditOwn);
					validAccessLevels.Add(UserRight.UserRightAccessTypes.R_DeleteAll);
					break;

			}

		}

		/// <summary>
		/// Factory shortcuts, one per category, each returning a new instance with its own
		/// validAccessLevels list.
		/// </summary>
		public static UserRightType UR_None()
		{
			return new UserRightType(UserRightTypes.UR_None);
		}

		public static UserRightType UR_Asset()
		{
			return new UserRightType(UserRightTypes.UR_Assets);
		}

		public static UserRightType UR_Costs()
		{
			return new UserRightType(UserRightTypes.UR_Costs);
		}

		public static UserRightType UR_Types()
		{
			return new UserRightType(UserRightTypes.UR_Types);
		}

		public static UserRightType UR_User()
		{
			return new UserRightType(UserRightTypes.UR_User);
		}

		public static UserRightType UR_UserRights()
		{
			return new UserRightType(UserRightTypes.UR_UserRights);
		}

		public static UserRightType UR_Location()
		{
			return new UserRightType(UserRightTypes.UR_Location);
		}

		public static UserRightType UR_LocationAssets()
		{
			return new UserRightType(UserRightTypes.UR_LocationAssets);
		}

		public static UserRightType UR_LocationRights()
		{
			return new UserRightType(UserRightTypes.UR_LocationRights);
		}

		public static UserRightType UR_Tracks()
		{
			return new UserRightType(UserRightTypes.UR_Tracks);
		}

		public static UserRightType UR_Order()
		{
			return new UserRightType(UserRightTypes.UR_Order);
		}

		public static UserRightType UR_Dispo()
		{
			return new UserRightType(UserRightTypes.UR_Dispo);
		}

		public static UserRightType UR_DNote()
		{
			return new UserRightType(UserRightTypes.UR_DNote);
		}

		public static UserRightType UR_Eval()
		{
			return new UserRightType(UserRightTypes.UR_Eval);
		}

		public static UserRightType UR_Settings()
		{
			return new UserRightType(UserRightTypes.UR_Settings);
		}



	}

	/// <summary>
	/// An observable list of coordinates with no members beyond those of ObservableCollection.
	/// </summary>
	public class GeoFence : ObservableCollection<ElneRel.SmartDispo.BusinessObjects.Coordinate>
	{

	}
}
