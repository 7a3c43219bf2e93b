using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using WPF_Smart.Controls;

namespace WPF_Smart
{
  /// <summary>
  /// Binds one asset property to the column update. getValue reads the current value. setValue
  /// writes a new value or null and returns an error text, where an empty string means success.
  /// </summary>
  public class LocalProperties
  {
    public Func<Asset, object> getValue;
    /// <summary>
    /// The returned string must not be null, because InternUpdate reads its Length to detect
    /// failure.
    /// </summary>
    public Func<Asset, object, string> setValue;
    public string Name { get; set; }
    public string ErrorString { get; set; }
    public LocalProperties(string PropertyName, Func<Asset, object> getValueFunc, Func<Asset, object, string> setValueFunc)
    {
      getValue = getValueFunc;
      setValue = setValueFunc;
      Name = PropertyName;
    }
  }

  /// <summary>
  /// Interaktionslogik für ColumnUpdateMessageBox.xaml
  /// </summary>
  public partial class ColumnUpdateMessageBox : Window
  {
    #region Dependency Properties

    /// <summary>
    /// The default collection is a single instance shared by every dialog that never assigns its
    /// own list. Because Update and Worker_DoWork clear it before filling, the last run's lines are
    /// the ones shown.
    /// </summary>
    public static readonly DependencyProperty ErrorListProperty = DependencyProperty.Register("ErrorList",
       typeof(ObservableCollection<string>), typeof(ColumnUpdateMessageBox), new PropertyMetadata(new ObservableCollection<string>()));
    public static readonly DependencyProperty NumTotalProperty = DependencyProperty.Register("NumTotal",
       typeof(int), typeof(ColumnUpdateMessageBox), new PropertyMetadata(0));
    public static readonly DependencyProperty NumDatasetsProperty = DependencyProperty.Register("NumDatasets",
       typeof(int), typeof(ColumnUpdateMessageBox), new PropertyMetadata(0));
    public static readonly DependencyProperty NumValuesProperty = DependencyProperty.Register("NumValues",
       typeof(int), typeof(ColumnUpdateMessageBox), new PropertyMetadata(0));
    public static readonly DependencyProperty NumEmptyProperty = DependencyProperty.Register("NumEmpty",
       typeof(int), typeof(ColumnUpdateMessageBox), new PropertyMetadata(0));
    public static readonly DependencyProperty NumChangesProperty = DependencyProperty.Register("NumChanges",
       typeof(int), typeof(ColumnUpdateMessageBox), new PropertyMetadata(0));
    public static readonly DependencyProperty NumDeletesProperty = DependencyProperty.Register("NumDeletes",
       typeof(int), typeof(ColumnUpdateMessageBox), new PropertyMetadata(0));
    public static readonly DependencyProperty NumOverwritesProperty = DependencyProperty.Register("NumOverwrites",
       typeof(int), typeof(ColumnUpdateMessageBox), new PropertyMetadata(0));
    public static readonly DependencyProperty NumErrorsProperty = DependencyProperty.Register("NumErrors",
       typeof(int), typeof(ColumnUpdateMessageBox), new PropertyMetadata(0));

    #endregion

    // To Be displayed Progress Control
    static ProgressControl progresscontrol = null;
    
    // Static Update Parameters
    static bool overwriteold = true;
    /// <summary>
    /// The update parameters are static so the background worker can read the values stored by the
    /// preview call in Update. All instances therefore share one pending update.
    /// </summary>
    static bool deleteold = true;
    static LocalProperties localprop = null;
    static int erpidx = -1;
    static int sourceidx = -1;
    
    // Update Results:
    static int numDatasets = 0;    // Number of Contents in the ImportList
    /// <summary>
    /// Like the parameters, these counters are shared across instances and are reset at the start
    /// of every InternUpdate run.
    /// </summary>
    static int numValues   = 0;    // Number of Contents with Values to Save in the ImportList
    static int numChanges  = 0;    // Number of happened Changes
    static int numDeletes  = 0;    // Number of Deletions (Old Properties Entries will be removed because there are no new ones.)
    static int numOverwrites = 0;  // Number of Overwrites (Old Propertie Entries have been Overwritten)
    static int numErrors = 0;      // Number of Errors


    #region Routed Events

    public static readonly RoutedEvent UpdateFinishedEvent =
      EventManager.RegisterRoutedEvent("UpdateFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColumnUpdateMessageBox));

    public event RoutedEventHandler UpdateFinished
    {
      add { AddHandler(UpdateFinishedEvent, value); }
      remove { RemoveHandler(UpdateFinishedEvent, value); }
    }

    void RaiseUpdateFinishedEvent()
    {
      RoutedEventArgs args = new RoutedEventArgs(UpdateFinishedEvent);
      RaiseEvent(args);
    }
    #endregion

    public ColumnUpdateMessageBox()
    {
      InitializeComponent();
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    public ObservableCollection<string> ErrorList
    {
      get => (ObservableCollection<string>)GetValue(ErrorListProperty);
      set { SetValue(ErrorListProperty, value); }
    }
    public int NumTotal
    {
      get => (int)this.GetValue(NumTotalProperty);
      set { SetValue(NumTotalProperty, value); }
    }
    public int NumDatasets
    {
      get => (int)this.GetValue(NumDatasetsProperty);
      set => SetValue(NumDatasetsProperty, value);
    }
    public int NumValues
    {
      get => (int)GetValue(NumValuesProperty);
      set => SetValue(NumValuesProperty, value);
    }
    public int NumEmpty
    {
      get => (int)GetValue(NumEmptyProperty);
      set => SetValue(NumEmptyProperty, value);
    }
    public int NumChanges
    {
      get => (int)GetValue(NumChangesProperty);
      set => SetValue(NumChangesProperty, value);
    }
    public int NumDeletes
    {
      get => (int)GetValue(NumDeletesProperty);
      set => SetValue(NumDeletesProperty, value);
    }
    public int NumOverwrites
    {
      get => (int)GetValue(NumOverwritesProperty);
      set => SetValue(NumOverwritesProperty, value);
    }
    public int NumErrors
    {
      get => (int)GetValue(NumErrorsProperty);
      set => SetValue(NumErrorsProperty, value);
    }


    /// <summary>
    /// Copies the static counters into the bound properties and switches between the preview state
    /// (Update/Cancel) and the result state (OK). NumEmpty is derived: 10 found assets with 7
    /// values give 3.
    /// </summary>
    void ShowMessageBox(bool postUpdate)
    {
      NumDatasets = numDatasets;
      NumValues = numValues;
      NumChanges = numChanges;
      NumDeletes = numDeletes;
      NumOverwrites = numOverwrites;
      NumErrors = numErrors;
      NumEmpty = (numDatasets - numValues);
      // Counts every file row, including rows later rejected for a missing or unknown ERP ID, so
      // it can exceed NumDatasets.
      NumTotal = ImportControlModel.StaticInstance.ImportFileData.Rows.Count;
      OKButton.Visibility = (postUpdate ? Visibility.Visible : Visibility.Collapsed);
      UpdateButton.Visibility = (postUpdate ? Visibility.Collapsed : Visibility.Visible);
      CancelButton.Visibility = (postUpdate ? Visibility.Collapsed : Visibility.Visible);
      LabelPreUpdate.Visibility  = (postUpdate ? Visibility.Collapsed : Visibility.Visible);
      LabelPostUpdate.Visibility = (postUpdate ? Visibility.Visible : Visibility.Collapsed);

      Show();
    }

    /// <summary>
    /// UpdateFinished is raised only here, after the user acknowledges the result, not when the
    /// worker ends.
    /// </summary>
    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
      RaiseUpdateFinishedEvent();
      Hide();
    }
    /// <summary>
    /// Resets the progress state before the worker starts so the progress control starts from zero
    /// and a previous cancel does not abort this run.
    /// </summary>
    private void UpdateButton_Click(object sender, RoutedEventArgs e)
    {
      Hide();
      ImportControlModel.StaticInstance.ImportCurrentIndex = 0;
      ImportControlModel.StaticInstance.ImportCanceled = false;
      ImportControlModel.StaticInstance.ImportNumAssets = ImportControlModel.StaticInstance.ImportFileData.Rows.Count;
      
      progresscontrol = new ProgressControl();
      progresscontrol.Show();
      
      // The cache stays blocked until Worker_RunWorkerCompleted unblocks it, which runs on both
      // normal completion and exception.
      Model.Instance.DataCache.Block();
      System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
      worker.DoWork += Worker_DoWork;
      worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
      worker.RunWorkerAsync();
      
    }
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      Hide();
    }

    // This method computes the expected changes without applying them, adds the Error lines to the message box and Shows the Message Box.
    public void Update(ColumnUpdateWindow parent, LocalProperties localprop, int erpidx, int sourceidx, bool deleteold, bool overwriteold)
    {
      ColumnUpdateMessageBox.overwriteold = overwriteold;
      ColumnUpdateMessageBox.deleteold = deleteold;
      ColumnUpdateMessageBox.erpidx = erpidx;
      ColumnUpdateMessageBox.sourceidx = sourceidx;
      ColumnUpdateMessageBox.localprop = localprop;

      // Dry run: counts and error lines are computed without writing any asset. Write failures
      // from setValue can only appear in the real run.
      List<string> ErrorLines = InternUpdate(true, localprop, erpidx, sourceidx, deleteold, overwriteold);

      ErrorList.Clear();
      foreach (var line in ErrorLines) ErrorList.Add(line);
      ShowMessageBox(false);

    }

    // Unblocks the data cache and hides the progress control when the update has finished.
    private void Worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      Model.Instance.DataCache.Unblock();
      progresscontrol.Hide();
      if (e.Error != null)
      {
        ErrorList.Clear();
        ErrorList.Add(e.Error.Message);
        ShowMessageBox(true);
      }
    }
    // Executes the update, then shows the Error Lines and the Message Box in the GUI(dispatcher) thread.
    private void Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      // This update is not executed in the GUI thread:
      List<string> errorlist = InternUpdate(false, localprop, erpidx, sourceidx, deleteold, overwriteold);
      
      // This is trasferred to the GUI thread, because it is adding lines to a Thread-Dependent List:
      Application.Current.Dispatcher.Invoke(new Action(() =>
      {
        ErrorList.Clear();
        foreach (var line in errorlist) ErrorList.Add(line);
        ShowMessageBox(true);
      }));
    }

    /// <summary>
    /// Uses the Parameters given to control importing a new Property to the Asset;
    /// </summary>
    /// <param name="only_for_unit_test">Specifies whether only the results are counted without changing any Asset.</param>
    /// <param name="localprop">Specifies which Propert of Assets should be set.</param>
    /// <param name="erpidx">Specifies the Erp-Column of the printed Table.</param>
    /// <param name="sourceidx">Specifies the Source-Column of the printed Table.</param>
    /// <param name="deleteold">Specifies weath old Assetproperties have priority to be deleted if no new Properties are applied. </param>
    /// <param name="overwriteold">Specifies weather old Assetproperties have priority to be overwritten if new Properties are applied. </param>
    List<string> InternUpdate(bool only_for_unit_test, LocalProperties localprop, int erpidx, int sourceidx, bool deleteold, bool overwriteold)
    {
      numDatasets = 0;    // Number of Assets found for the Rows of the Import
      numValues = 0;      // Number of found Assets with a non-empty new Value
      numChanges = 0;     // Number of actual changes
      numDeletes = 0;     // Number of Deleted old Values
      numOverwrites = 0;  // Number of Overwrites
      numErrors = 0;      // Number of Errors

      List<string> LocalErrorlist = new List<string>();
      // Keys are lower-cased so ERP IDs match case-insensitively. With duplicate IDs the first
      // non-deleted asset in list order wins. A null ErpID throws here.
      Dictionary<string, Asset> assetDic = new Dictionary<string, Asset>();
      foreach (var a in Model.Instance.AssetList)
        if (a.StatusEnum != StatusValues.svDeleted)
        {
          string erp = a.ErpID.ToLower();
          if (!assetDic.ContainsKey(erp))
            assetDic.Add(erp, a);
        }
      int idx = 0;
      foreach (DataRow row in ImportControlModel.StaticInstance.ImportFileData.Rows)
      {
        // First check Cancel Variable:
        ImportControlModel.StaticInstance.ImportCurrentIndex = idx++;
        if (ImportControlModel.StaticInstance.ImportCanceled)
        {
          // Jumping the index to the total signals completion to the progress display before
          // returning early. Rows already written stay written.
          ImportControlModel.StaticInstance.ImportCurrentIndex = ImportControlModel.StaticInstance.ImportNumAssets;
          LocalErrorlist.Add((string)FindResource("cancelled"));
          return LocalErrorlist;
        }
        object irow = row[erpidx];
        object newval = row[sourceidx];
        // DBNull is how DataTable stores an empty cell. A present but empty string passes this
        // check and is looked up as "".
        if (irow == null || irow is DBNull)
        {
          numErrors++;
          LocalErrorlist.Add(string.Format((string)FindResource("noerpid"), idx));
          continue;
        }
        string erpid = irow.ToString().ToLower();
        if (!assetDic.ContainsKey(erpid))
        {
          numErrors++;
          // The wrongerpid and errorinline resources take the ID as {0} and the line number as
          // {1}, matching this argument order.
          LocalErrorlist.Add(string.Format((string)FindResource("wrongerpid"), erpid, idx));
          continue;
        }
        Asset asset = assetDic[erpid];
        object oldvalue = localprop.getValue(asset);
        bool asset_is_empty = false;
        // Null and an empty ToString both count as "no value", so whitespace counts as a value.
        if (oldvalue == null)
          asset_is_empty = true;
        else if (oldvalue.ToString().Length < 1)
          asset_is_empty = true;

        bool new_is_empty = false;
        if (newval == null)
          new_is_empty = true;
        else if (newval.ToString().Length < 1)
          new_is_empty = true;
        // Counted only for rows whose ERP ID resolved to an asset.
        numDatasets++;
        // Empty over empty is a no-op. Empty over a value deletes only when deleteold is set;
        // otherwise the old value is kept.
        if (new_is_empty)
        {
          // new Value is Empty:
          if (asset_is_empty)
          {
            // No Assets-Value set:
          }
          else
          {
            // Assets Value is set but the new is not: Delete the old.
            if (deleteold)
            {
              numDeletes++; numChanges++;
              if (!only_for_unit_test)
              {
                // Writes null to clear the value. Its returned error text is not checked, so a
                // failed delete still counts as a change.
                localprop.setValue(asset, null);
                Model.Instance.UpdateAssetIntern(asset);
              }
            }
          }
        }
        else
        {
          // New Value is not empty
          numValues++;
          if (asset_is_empty)
          {
            // number has to be incremented:
            numChanges++;
            // only do updates when it is a real update routine:
            if (!only_for_unit_test)
            {
              string result = localprop.setValue(asset, newval);
              // A failed write takes back the change counted above and records an error.
              // UpdateAssetIntern still runs afterwards.
              if (result.Length > 0)
              {
                numChanges--;
                numErrors++;
                LocalErrorlist.Add(string.Format((string)FindResource("errorinline"), erpid, idx) + " " + result);
              }
              Model.Instance.UpdateAssetIntern(asset);
            }
          }
          else
          {
            // Ein Wert muss ersetzt werden:
            if (overwriteold)
            {
              numChanges++; numOverwrites++;
              if (!only_for_unit_test)
              {
                string result = localprop.setValue(asset, newval);
                if (result.Length > 0)
                {
                  numChanges--;
                  numOverwrites--;
                  numErrors++;
                  LocalErrorlist.Add(string.Format((string)FindResource("errorinline"), erpid, idx) + " " + result);
                }
                Model.Instance.UpdateAssetIntern(asset);
              }
            }
          }
        }
      }
      // This Refreshes the labels of the import Buttons:
      ImportControlModel.StaticInstance.ImportCurrentIndex = ImportControlModel.StaticInstance.ImportNumAssets;
      return LocalErrorlist;
    }
  }
}
