/*
 * A WPF dialog for creating or editing an asset availability. Assigning Availability copies its
 * location, asset and dates into separate dependency properties that the form edits. The create
 * handler validates those values, then writes them back into Availability, creating a new one when
 * none was given, and closes the dialog with a true result. The date-picker handlers keep the end
 * from falling before the start, and EditAvailability switches the title between two resource
 * strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
	public partial class NewAvailabilityWindow:Window
	{
		/// <summary>
		/// Set only while CreateButton_Click writes into Availability, so that AvailabilityChanged
		/// does not copy the half-updated object back over the form fields.
		/// </summary>
		private bool Intern;

		public static readonly DependencyProperty EditAvailabilityProperty = DependencyProperty.Register("EditAvailability", typeof(bool), typeof(NewAvailabilityWindow), new PropertyMetadata(false, EditChanged));

		public NewAvailabilityWindow()
		{
			InitializeComponent();
		}

		public bool EditAvailability { get { return (bool)GetValue(EditAvailabilityProperty); } set { SetValue(EditAvailabilityProperty, value); } }
		static void EditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NewAvailabilityWindow win = (NewAvailabilityWindow)d;
			if(win.EditAvailability)
			{
				win.Title = (string)win.FindResource("Edit");
			}
			else
			{
				win.Title = (string)win.FindResource("New");
			}
		}

		public static readonly DependencyProperty AvailabilityProperty = DependencyProperty.Register("Availability", typeof(AssetAvailability), typeof(NewAvailabilityWindow), new PropertyMetadata((AssetAvailability)null, AvailabilityChanged));

		public AssetAvailability Availability { get { return (AssetAvailability)GetValue(AvailabilityProperty); } set { SetValue(AvailabilityProperty, value); } }
		static void AvailabilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NewAvailabilityWindow win = (NewAvailabilityWindow)d;
			// Without this guard, assigning the new AssetAvailability below would reset
			// StartDateLocal and EndDateLocal to that new object's values before they are copied
			// into it.
			if(win.Intern)
			{
				return;
			}
			AssetAvailability availability = win.Availability;
			// A null Availability leaves the form fields unchanged, which is the case for a new
			// entry.
			if(availability != null)
			{
				win.Location = availability.Location;
				win.Asset = availability.Asset;
				win.StartDateLocal = availability.StartDateLocal;
				win.EndDateLocal = availability.EndDateLocal;
			}
		}

		public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(Location), typeof(NewAvailabilityWindow), new PropertyMetadata((PropertyChangedCallback)null));

		public Location Location { get { return (Location)GetValue(LocationProperty); } set { SetValue(LocationProperty, value); } }

		public static readonly DependencyProperty AssetProperty = DependencyProperty.Register("Asset", typeof(Asset), typeof(NewAvailabilityWindow), new PropertyMetadata((PropertyChangedCallback)null));

		public Asset Asset { get { return (Asset)GetValue(AssetProperty); } set { SetValue(AssetProperty, value); } }

		public static readonly DependencyProperty StartDateLocalProperty = DependencyProperty.Register("StartDateLocal", typeof(DateTime), typeof(NewAvailabilityWindow), new PropertyMetadata((PropertyChangedCallback)null));

		public DateTime StartDateLocal { get { return (DateTime)GetValue(StartDateLocalProperty); } set { SetValue(StartDateLocalProperty, value); } }

		public static readonly DependencyProperty EndDateLocalProperty = DependencyProperty.Register("EndDateLocal", typeof(DateTime), typeof(NewAvailabilityWindow), new PropertyMetadata((PropertyChangedCallback)null));

		public DateTime EndDateLocal { get { return (DateTime)GetValue(EndDateLocalProperty); } set { SetValue(EndDateLocalProperty, value); } }

		private void CreateButton_Click(object sender, RoutedEventArgs e)
		{
			// The comparison is against today's midnight, so a start earlier today still passes;
			// only dates before today are blocked, and admins skip the check.
			if(this.StartDateLocal < DateTime.Now.Date && !Model.Instance.CurrentUser.IsAdmin )
			{
				MessageBox.Show((string)this.FindResource("Past"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			// Yes keeps the group, No detaches this entry by clearing GroupID, and Cancel aborts.
			// GroupID is cleared at once, so it stays null even if the storage prompt below is
			// declined.
			if(this.Availability != null && Availability.GroupID != null)
			{
				MessageBoxResult result = MessageBox.Show((string)this.FindResource("Group"), (string)this.FindResource("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if(result == MessageBoxResult.Cancel)
				{
					return;
				}
				else if(result == MessageBoxResult.No)
				{
					Availability.GroupID = null;
				}
			}

			// Location is dereferenced here, so it must be set before the button is clicked; only
			// a Yes answer continues.
			if(this.Location.LocationTypeEnum == LocationTypes.ltLager)
			{
				if (MessageBoxResult.Yes != MessageBox.Show((string)this.FindResource("Lager"), (string)this.FindResource("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
				{
					return;
				}
			}

			Intern = true;
			// An existing availability gets only its dates updated; Asset and Location are copied
			// only when a new one is created.
			if(this.Availability == null)
			{
				this.Availability = new AssetAvailability {Asset = this.Asset, Location = this.Location};
			}
			this.Availability.StartDateLocal = this.StartDateLocal;
			// The end date is passed through Workdays.global.EndOfDay before it is stored, while
			// the start is stored as entered.
			this.Availability.EndDateLocal = Workdays.global.EndOfDay(this.EndDateLocal);
			Intern = false;
			// Setting DialogResult closes a window that was opened with ShowDialog.
			this.DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void FromPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// Moving the start past the end drags the end forward to the same value.
			if(this.EndDateLocal < this.StartDateLocal)
			{
				this.EndDateLocal = this.StartDateLocal;
			}
		}

		private void UntilPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			if(this.EndDateLocal < this.StartDateLocal)
			{
				// Only the date part is kept, so an end of 3 May 14:00 sets the start to 3 May
				// 00:00.
				this.StartDateLocal = this.EndDateLocal.Date;
			}
		}
	}
}
