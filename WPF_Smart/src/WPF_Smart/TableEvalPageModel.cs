/*
 * Holds the state of the table evaluation page: a list of named filter sets kept per user, the
 * selected filter set, the selected asset and a search text. SaveList serializes the whole list to
 * XML, compresses it and stores it in the user configuration; LoadList reverses this and refills
 * the same collection. Adding or deleting a set saves the list at once, and each delete increments
 * FilterReset, which raises a change notification.
 */
using System.Collections.Generic;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.Collections.ObjectModel;
using WWS.Common;
using System.IO;
using System.Xml.Serialization;
using WPF_Smart.Controls;

namespace WPF_Smart
{
  public class TableEvalPageModel : PropertyNotifyBase
  {
    ObservableCollection<FilterSet> _FilterList = new ObservableCollection<FilterSet>();

    Asset _SelectedAsset;

    FilterSet _SelectedSet;
    /// <summary>
    /// Filter set chosen most recently, kept after FiltersetChanged clears the selection.
    /// </summary>
    public FilterSet LastSet;
    /// <summary>
    /// In this class only DelFilter changes this counter, by one each time, which raises a
    /// FilterReset notification.
    /// </summary>
    int _FilterReset;

    public TableEvalPageModel()
    {
    }

    /// <summary>
    /// The model of the table evaluation shown last; the QR label editor reads its table.
    /// </summary>
    public static TableEvalPageModel Current { get; set; }

    /// <summary>
    /// The page's grid, handed over by the page.
    /// </summary>
    public SmartDataGrid Table { get; set; }

    public ObservableCollection<FilterSet> FilterList
    {
      get { return _FilterList; }
    }

    public Asset SelectedAsset
    {
      get
      {
        return _SelectedAsset;
      }
      set
      {
        if (_SelectedAsset != value)
        {
          _SelectedAsset = value;
          OnPropertyChanged("SelectedAsset");
        }
      }
    }

    public void SaveList()
    {
      // The collection is written as XML, compressed to a string and stored under the user key
      // TableEvalFilterSetList.
      XmlSerializer t = new XmlSerializer(typeof(ObservableCollection<FilterSet>));

      using (var s = new StringWriter())
      {
        t.Serialize(s, FilterList);

        string xml = StringCompression.Compress(s.ToString()); ;
        Model.Instance.SetUserConfiguration("TableEvalFilterSetList", xml);
      }
    }


    public void LoadList()
    {
      string sList = Model.Instance.GetUserConfiguration("TableEvalFilterSetList");

      // Without a stored value the current list stays untouched.
      if (string.IsNullOrEmpty(sList))
        return;

      var str = StringCompression.Decompress(sList);

      if (!string.IsNullOrEmpty(str))
      {
        XmlSerializer t = new XmlSerializer(typeof(ObservableCollection<FilterSet>));
        StringReader rdr = new StringReader(str);

        // The existing collection is cleared and refilled rather than replaced, so bindings to
        // FilterList keep the same instance.
        FilterList.Clear();
        var set = t.Deserialize(rdr);
        if (set != null)
        {
          ObservableCollection<FilterSet> _set = (ObservableCollection<FilterSet>)set;
          if (_set != null)
          {
            foreach (FilterSet s in _set)
            {
              FilterList.Add(s);
            }
          }
        }
      }
    }

    public FilterSet SelectedSet
    {
      get
      {
        return _SelectedSet;
      }
      set
      {
        if (_SelectedSet != value)
        {
          _SelectedSet = value;
          OnPropertyChanged("SelectedSet");
        }
      }
    }
    /// <summary>
    /// Moves the selection into LastSet and clears SelectedSet, so picking the same set again
    /// changes the value from null and raises a notification.
    /// </summary>
    public void FiltersetChanged()
    {
      if (SelectedSet != null)
      {
        LastSet = SelectedSet;
        SelectedSet = null;
      }
    }
    public int FilterReset
    {
      get
      {
        return _FilterReset;
      }
      set
      {
        if (_FilterReset != value)
        {
          _FilterReset = value;
          OnPropertyChanged("FilterReset");
        }
      }
    }

    System.Windows.Input.ICommand _DelFilterCommand;

    public System.Windows.Input.ICommand DelFilterCommand
    {
      get
      {
        if (_DelFilterCommand == null)
          _DelFilterCommand = new RelayCommand(param => this.DelFilter(),
                                                     param => this.CanDelFilter());
        return _DelFilterCommand;
      }
    }

    private bool CanDelFilter()
    {
      return SelectedSet != null;
    }
    private void DelFilter()
    {
      if (SelectedSet != null)
      {
        _FilterList.Remove(SelectedSet);
        SaveList();
        // The increment raises FilterReset after the removal has been saved.
        FilterReset++;
      }
    }


    public void AddNewSet(FilterSet set)
    {
      FilterList.Add(set);
      SelectedSet = set;
      SaveList();
    }

    string _FilterSetName;
    public string FilterSetName
    {
      get
      {
        return _FilterSetName;
      }
      set
      {
        if (_FilterSetName != value)
        {
          _FilterSetName = value;
          FilterSetNameChanged();
          OnPropertyChanged("FilterSetName");
        }
      }
    }

    private void FilterSetNameChanged()
    {
      // CanSave becomes true for any non-empty name; null or empty disables saving, while a name
      // of only spaces counts as valid.
      if (FilterSetName == null)
      {
        CanSave = false;
        return;
      }
      if (FilterSetName.Length < 1)
      {
        CanSave = false;
        return;
      }
      CanSave = true;
      return;
    }

    bool _CanSave;
    public bool CanSave
    {
      get
      {
        return _CanSave;
      }
      set
      {
        if (_CanSave != value)
        {
          _CanSave = value;
          OnPropertyChanged("CanSave");
        }
      }
    }

    public void MouseDoubleClick()
    {
      if (SelectedAsset != null)
        Model.Instance.Controller.GoToAsset(SelectedAsset);
    }
    string _SearchText;
    public string SearchText
    {
      get
      {
        return _SearchText;
      }
      set
      {
        if (_SearchText != value)
        {
          _SearchText = value;

          OnPropertyChanged("SearchText");
        }
      }
    }
  }


  /// <summary>
  /// Plain pair for XmlSerializer, which needs the public parameterless constructor and the public
  /// read/write properties used here.
  /// </summary>
  public class FilterSet
  {
    public FilterSet()
    {
    }

    public string Name { get; set; }
    public string Data { get; set; }
  }

}
