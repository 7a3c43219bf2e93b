/*
 * Holds per-language caption text and the list items that use it. LocalizedString maps language
 * keys to strings and stores Default under the key "Default". FormInputListItem owns a
 * LocalizedString caption, subscribes to its change notifications and raises them again as Caption
 * and Default. It moves that subscription whenever Caption is replaced.
 */
namespace ElneRel.SmartDispo.BusinessObjects
{
	// Composition Filter lists
	public class LocalizedString : NotifyBase
	{
		System.Collections.Generic.Dictionary<string, string> _strings = new System.Collections.Generic.Dictionary<string, string>();

		public LocalizedString() { }

		public string Default
		{
			get
			{
				return this["Default"];
			}
			set
			{
				this["Default"] = value;
			}
		}

		// Returns null if string is not defined or it is empty (undefined)
		public string this[string langKey]
		{
			get
			{
				// A missing key and a key holding null, empty or whitespace text both give null.
				// E.g. after this["de"] = " " the getter returns null while Strings still holds
				// the blank.
				if (_strings.ContainsKey(langKey) == false)
				{
					return null;
				}

				if (string.IsNullOrWhiteSpace(_strings[langKey]) == false)
				{
					return _strings[langKey];
				}

				return null;
			}

			set
			{
				// Any value is stored as given, null included, and the notification uses the
				// language key as the property name.
				_strings[langKey] = value;
				OnPropertyChanged(langKey);
			}
		}

		/// <summary>
		/// Returns the live dictionary; writes made through it raise no notification.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, string> Strings
		{
			get
			{
				return _strings;
			}
		}
	}

	public class FormInputListItem : NotifyBase
	{
		private string _key = null;

		private LocalizedString _caption = new LocalizedString();

		private bool _isSelected = false;
		private string _groupKey = null;

		public FormInputListItem()
		{
			_caption.PropertyChanged += _caption_PropertyChanged;
		}

		private void _caption_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OnPropertyChanged("Caption");
			OnPropertyChanged("Default");
		}

		public string Key
		{
			get
			{
				return _key;
			}

			set
			{
				_key = value;
				OnPropertyChanged(nameof(Key));
			}
		}

		public LocalizedString Caption
		{
			get
			{
				return _caption;
			}

			set
			{
				// The handler is detached from the old caption first, so that caption no longer
				// drives this item's notifications.
				if (_caption != null)
				{
					_caption.PropertyChanged -= _caption_PropertyChanged;
				}
				_caption = value;
				if (_caption != null)
				{
					_caption.PropertyChanged += _caption_PropertyChanged;
				}
				OnPropertyChanged(nameof(Caption));
				OnPropertyChanged("Default");
			}
		}
		public string Default
		{
			get
			{
				return _caption.Default;
			}

			set
			{
				// The caption's own notification already makes the handler raise Caption and
				// Default, so a change made here reports Default twice.
				_caption.Default = value;
				OnPropertyChanged("Default");
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}

			set
			{
				_isSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}

		public string GroupKey
		{
			get
			{
				return _groupKey;
			}

			set
			{
				_groupKey = value;
				OnPropertyChanged(nameof(GroupKey));
			}
		}
	}
}
