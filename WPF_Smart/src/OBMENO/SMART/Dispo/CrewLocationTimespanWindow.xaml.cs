/*
 * Code-behind for the dialog hosting CrewLocationModel, taken from DataContext. It turns the
 * model's close request into DialogResult, which ends ShowDialog. Both static helpers fill the
 * model, show the dialog over the main window and return the saved timespan, or null on abort.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace OBMENO.SMART.Dispo
{
  /// <summary>
  /// Interaktionslogik für CrewLocationTimespanWindow.xaml
  /// </summary>
  public partial class CrewLocationTimespanWindow : Window
  {
    public CrewLocationTimespanWindow()
    {
      InitializeComponent();

      // ViewModel is read from DataContext, so the XAML must supply it during InitializeComponent
      // or this line throws.
      ViewModel.CloseDialogHandler += new WPF_Smart.CloseDialogHandler(ViewModel_CloseDialogHandler);
    }

    void ViewModel_CloseDialogHandler(WPF_Smart.ViewModelBase sender, bool dialogResult)
    {
      DialogResult = dialogResult;
    }

    protected CrewLocationModel ViewModel
    {
      get
      {
        return DataContext as CrewLocationModel;
      }
    }
    public static CrewLocationTimespan CreateTimespan(Crew crew,DateTime startLocal,DateTime? endLocal,TimeSpan snapTo,Location location)
    {
      var wnd=new CrewLocationTimespanWindow();

      wnd.Owner=Application.Current.MainWindow;

      wnd.ViewModel.Crew=crew;
      wnd.ViewModel.SnapTo=snapTo;
      wnd.ViewModel.LocationTimespan=new CrewLocationTimespan()
        {
          CrewID=crew.CrewID,
          StartLocal=startLocal,
          EndLocal=endLocal.HasValue?endLocal.Value:startLocal.AddHours(wnd.ViewModel.UserConfig.DispoConfig.DefaultLength/60.0),
          Location=location
			};


      if (wnd.ShowDialog()==true)
      {
        return wnd.ViewModel.LocationTimespan;
      }
      return null;
    }

    public static CrewLocationTimespan EditTimespan(CrewLocationTimespan ts, TimeSpan snapTo)
    {
      var wnd=new CrewLocationTimespanWindow();

      wnd.Owner=Application.Current.MainWindow;

      wnd.ViewModel.Crew=ts.Crew;
      wnd.ViewModel.SnapTo=snapTo;
      // The passed object itself goes to the model, so snapping during save changes it; on success
      // the server's returned copy comes back.
      wnd.ViewModel.LocationTimespan=ts;

      if (wnd.ShowDialog()==true)
      {
        return wnd.ViewModel.LocationTimespan;
      }
      return null;
    }
  }
}
