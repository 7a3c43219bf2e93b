/*
 * View model behind a dialog that creates or edits a crew's stay at a location over a time span.
 * The window sets Crew, SnapTo and LocationTimespan, then the user picks from Locations and edits
 * the times. Saving rounds start and end to the SnapTo grid. It then sends the timespan to the
 * server, as an update when it has an ID or as a create otherwise, and replaces the local object
 * with the server's answer. Finally it asks the view to close with true, while abort closes with
 * false. Edits on the timespan trigger a command requery, so the save button follows the input.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.ComponentModel;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;
using WPF_Smart;

namespace OBMENO.SMART.Dispo
{
  public class CrewLocationModel : ViewModelBase
  {
    private Crew _crew;
    private TimeSpan _snapTo=TimeSpan.Zero;
    private CrewLocationTimespan _locationTimespan;

    private AsyncFilterCollection<Location> _locations;

    public CrewLocationModel()
    {
			// Locations mirror the shared data model's location list, sorted by name;
			// LocationFilter lets every location through.
			_locations=new AsyncFilterCollection<Location>(DataModel.Instance.LocationList, LocationFilter, (a, b) => a.Name.CompareTo(b.Name));
      _locations.Refresh();
    }

    public Crew Crew
    {
      get
      {
        return _crew;
      }
      set
      {
        _crew = value;
        OnPropertyChanged("Crew");
      }
    }

    public TimeSpan SnapTo
    {
      get
      {
        return _snapTo;
      }
      set
      {
        _snapTo = value;
        OnPropertyChanged("SnapTo");
      }
    }

    public CrewLocationTimespan LocationTimespan
    {
      get
      {
        return _locationTimespan;
      }
      set
      {
        // Unhooking the previous object first keeps a replaced timespan from still firing command
        // requeries.
        if (_locationTimespan!=null)
        {
          _locationTimespan.PropertyChanged -= _locationTimespan_PropertyChanged;
        }
        _locationTimespan = value;
        if (_locationTimespan != null)
        {
          _locationTimespan.PropertyChanged += _locationTimespan_PropertyChanged;
        }
        OnPropertyChanged("LocationTimespan");
      }
    }

    void _locationTimespan_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Makes WPF ask every command's CanExecute again, so the save command's enabled state tracks
      // edits to Location, Start and End.
      CommandManager.InvalidateRequerySuggested();
    }

    public AsyncFilterCollection<Location> Locations
    {
      get
      {
        return _locations;
      }
    }

    private bool LocationFilter(Location location)
    {

			return true;
    }

    public ICommand SaveTimespanCommand
    {
      get
      {
        // A new command is built on each read; its CanExecute evaluates CanSaveTimespan.
        return new RelayCommand(param => SaveTimespan(),param=>CanSaveTimespan);
      }
    }

    public ICommand AbortCommand
    {
      get
      {
        return new RelayCommand(param => Abort());
      }
    }

    private bool CanSaveTimespan
    {
      get
      {
        // An end equal to the start fails too: 08:00 to 08:00 cannot be saved, 08:00 to 08:15 can.
        return _locationTimespan != null 
          && _locationTimespan.Location != null
          && _locationTimespan.End.HasValue && _locationTimespan.End.Value>_locationTimespan.Start;
      }
    }

    public async void SaveTimespan()
    {
      // The method is public, so the same condition is checked again here rather than relying on
      // the command.
      if (!CanSaveTimespan)
        return;

      _locationTimespan.Start = WPF_Smart.SnapTo.Rounded(_locationTimespan.Start, _snapTo);
      if (_locationTimespan.End.HasValue)
      {
        _locationTimespan.End = WPF_Smart.SnapTo.Rounded(_locationTimespan.End.Value, _snapTo);
      }
      // A positive ID means the record already exists on the server and is updated; zero or less
      // creates a new one.
      if (_locationTimespan.CrewLocationTimespanID > 0)
      {
        var ch = await Client.UpdateCrewLocationTimespanAsync(_locationTimespan);
        if (ch == null)
        {
          // An overlap is reported as such; other failures show the server message. Either way the
          // dialog stays open.
          if (Client.LastError_Status == TDXLibrary.ErrorValue.OverlappingTimespans)
          {
            MessageBox.Show("Die gewählte Zeitspanne ist bereits belegt", "Planung");
          }
          else
          {
            MessageBox.Show("Serverfehler: "+ Client.LastError_Message);
          }
          return;
        }
        // The server's object replaces the edited one; this is what the window's helpers return
        // once the dialog closes.
        _locationTimespan = ch;
      }
      else
			{
				var ch = await Client.CreateCrewLocationTimespanAsync(_locationTimespan);
				if (ch == null)
				{
					if (Client.LastError_Status == TDXLibrary.ErrorValue.OverlappingTimespans)
					{
						MessageBox.Show("Die gewählte Zeitspanne ist bereits belegt", "Planung");
					}
          else
          {
            MessageBox.Show("Serverfehler: " + Client.LastError_Message);
          }
          return;
				}
				_locationTimespan = ch;
			}

      RaiseCloseDialog(true);
    }

    public void Abort()
    {
      RaiseCloseDialog(false);
    }
  }
}
