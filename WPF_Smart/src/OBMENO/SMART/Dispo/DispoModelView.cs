/*
 * Row and bar objects for a timeline display. AbsenceTimespan shows an employee absence as a data
 * range whose start and end come from an index entry, while the absence record itself is the bar's
 * data. AssetRow holds one asset and turns its location timestamps into AssetTimespan bars. Each
 * bar runs from the timestamp that places the asset at a location to the one that moves or removes
 * it. AssetTimespan reads and writes its start and end through those two timestamp objects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;
using WWS.Maps;
using OBMENO.Controls.TimelineControls;
using WPF_Smart;

namespace OBMENO.SMART.Dispo
{
	#region AbsenceTimespan

  public class AbsenceTimespan : PropertyNotifyBase, IDataRange
  {
    public AbsenceTimespan(EmployeeAbsenceTimespanIndex timespanIndex, EmployeeAbsenceTimespan timespan)
    {
      _timespanIndex = timespanIndex;
      _timespan = timespan;
    }
    public EmployeeAbsenceTimespanIndex TimespanIndex
    {
      get
      {
        return _timespanIndex;
      }
    }

    public EmployeeAbsenceTimespan Timespan
    {
      get
      {
        return _timespan;
      }
      set
      {
        _timespan = value;
        OnPropertyChanged("Timespan");
        // Data returns the timespan, so its listeners are notified as well.
        OnPropertyChanged("Data", true);
      }
    }

    public DateTime Start
    {
      get
      {
        return _timespanIndex.StartLocal;
      }
      // Assignments are ignored; the range moves only when the index entry changes and
      // IndexUpdated is called.
      set
      {
      }
    }

    public DateTime End
    {
      get
      {
        return _timespanIndex.EndLocal;
      }
      set
      {
      }
    }

    public object Data
    {
      get { return _timespan; }
    }

    /// <summary>
    /// Call after the index entry's StartLocal or EndLocal changes so bound views redraw the range.
    /// </summary>
    public void IndexUpdated()
    {
      OnPropertyChanged("Start");
      OnPropertyChanged("End");
    }

    private EmployeeAbsenceTimespanIndex _timespanIndex;
    private EmployeeAbsenceTimespan _timespan;

  }
	#endregion
	#region AssetRow

  public class AssetRow : PropertyNotifyBase
  {
    public AssetRow(Asset asset)
    {
      _asset = asset;
    }

    public Asset Asset
    {
      get
      {
        return _asset;
      }
      set
      {
        _asset = value;
        OnPropertyChanged("Asset");
      }
    }
    public long AssetID
    {
      get
      {
        return _asset.AssetID;
      }
    }

    public ObservableCollectionEx<AssetTimespan> Timespans
    {
      get
      {
        return _Timespans;
      }
    }

    public bool MultiLine;

    /// <summary>
    /// Sorts the caller's list in place, then walks it. A timestamp with a location opens a span,
    /// one with a different location closes it and opens the next, and one without a location
    /// closes it. Example: A at 8, B at 10, none at 12 gives A 8–10 and B 10–12. A span still open
    /// at the end is dropped, and spans are appended to any already present.
    /// </summary>
    public void BuildTimespans(List<AssetTimestamp> timestamps)
    {
      timestamps.Sort((a, b) => DateTime.Compare(a.Timestamp, b.Timestamp));
      AssetTimespan current = null;

      foreach (AssetTimestamp ts in timestamps)
      {
        if (current != null)
        {
          if (ts.LocationID.HasValue)
          {
            // The open span always started on a timestamp with a location, so Value is set; an
            // equal location falls through and keeps the span open.
            if (ts.LocationID.Value != current.StartTS.LocationID.Value)
            {
              current.EndTS = ts;
              Timespans.Add(current);

              current = new AssetTimespan();
              current.StartTS = ts;
              continue;
            }
          }

          if (!ts.LocationID.HasValue)
          {
            current.EndTS = ts;
            Timespans.Add(current);
            current = null;
          }
        }
        else
        {
          if (ts.LocationID.HasValue)
          {
            current = new AssetTimespan();
            current.StartTS = ts;
          }
        }
      }
    }

    private Asset _asset;
    private ObservableCollectionEx<AssetTimespan> _Timespans = new ObservableCollectionEx<AssetTimespan>();
  }
	#endregion
	#region AssetTimespan

  public class AssetTimespan : PropertyNotifyBase
  {
    public AssetTimestamp StartTS
    {
      get
      {
        return _startTS;
      }
      set
      {
        _startTS = value;
        OnPropertyChanged("StartTS");
      }
    }

    public AssetTimestamp EndTS
    {
      get
      {
        return _endTS;
      }
      set
      {
        _endTS = value;
        OnPropertyChanged("EndTS");
      }
    }
    public DateTime Start
    {
      get
      {
        // Both StartTS and EndTS must be set before Start or End is read; setting either changes
        // the shared timestamp object.
        return _startTS.TimestampLocal;
      }
      set
      {
        _startTS.TimestampLocal = value;
      }
    }

    public DateTime End
    {
      get
      {
        return _endTS.TimestampLocal;
      }
      set
      {
        _endTS.TimestampLocal = value;
      }
    }

    private AssetTimestamp _startTS;
    private AssetTimestamp _endTS;
  }
	#endregion
}
