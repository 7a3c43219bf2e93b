/*
 * Treats the flat item list of tcMain as a two-level menu: each item whose name starts with "X_"
 * or "S_" is a main tab, and the items after it, up to the next such item, are its subtabs.
 * ReadOutStructure records this in MainTabs and SubTabInMain, and the open, close and query
 * methods resolve names through those two dictionaries. Opening or closing a main tab shows or
 * collapses its subtabs. Selecting a main tab in tcMain toggles it and puts the selection back on
 * the last subtab (LastTab). On close, the window position, the selected tab and the open main
 * tabs go to Model.Instance.Settings, and Window_Loaded restores them through LoadWindowPos and
 * FocusTab.
 */
using Microsoft.Web.WebView2.Core;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Serialization;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One entry per main tab: Subtabs holds the names of the tcMain items that follow it, and
        /// isopen says whether those subtabs are currently shown.
        /// </summary>
        private class MainTab
        {
			public string Name;
			public List<string> Subtabs;
			public bool isopen;
            /// <summary>
            /// Searches tcMain by Name on every access instead of keeping a reference, and yields
            /// null when no item has that name.
            /// </summary>
            public TabItem tab { get {
                    foreach (TabItem ti in Model.Instance.MainWindow.tcMain.Items)
                    {
                        if (ti.Name.Equals(Name))
                            return ti;
                    }
                    return null;
                } }
            /// <summary>
            /// A main tab without subtabs acts like an ordinary tab, and OpenCloseMainTab only
            /// focuses it.
            /// </summary>
            public bool HasTabs { get { return Subtabs != null && Subtabs.Count > 0; } }
        }

        /// <summary>
        /// Name of the last selected tcMain item that is not a main tab with subtabs, set at the
        /// end of tcMain_SelectionChanged and used to return the selection there after a main tab
        /// is clicked.
        /// </summary>
        private string _LastTab = null;

        /// <summary>
        /// Both dictionaries are refilled by ReadOutStructure; a duplicate item name in tcMain
        /// makes Dictionary.Add throw there.
        /// </summary>
        private Dictionary<string, MainTab> MainTabs = new Dictionary<string, MainTab>();
        private Dictionary<string, string> SubTabInMain = new Dictionary<string, string>();

        /// <summary>
        /// Defaults to -1; on every change the static callback forwards to
        /// SelectedMainIndexChanged, and EnsureNotIndex0 reads the current value.
        /// </summary>
        public static readonly DependencyProperty SelectedMainIndexProperty =
          DependencyProperty.Register("SelectedMainIndex",
                                        typeof(int),
                                        typeof(MainWindow),
                                        new PropertyMetadata(-1,
                                                             new PropertyChangedCallback(SelectedMainIndexChangedStatic)));

        public MainWindow()
		{
			// Set first so that code reaching the window through Model.Instance, such as
			// MainTab.tab and GetTab, finds this instance.
			Model.Instance.MainWindow = this;

			DataContext = Model.Instance;
			
			InitializeComponent();
			// Async void and not awaited, so the constructor goes on while the WebView2
			// environment is still loading.
			InitializeAsync();
			// Pages can only stand in a frame; each frame of tcMain shows its one page.
			serviceReportPage.Navigate(new Service.ServiceReportPage());
			evalUsePage.Navigate(new EvalUsePage());
			inventoryPage.Navigate(new Inventory.InventoryPage());

			// Makes bindings on all FrameworkElements format numbers and dates with the current
			// culture; WPF throws if metadata for this type is overridden a second time in the
			// process.
			FrameworkElement.LanguageProperty.OverrideMetadata(
							typeof(FrameworkElement),
							new FrameworkPropertyMetadata(
									XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
			// Start size only; LoadWindowPos in Window_Loaded replaces it with the stored values.
			this.Width = 1400;
			this.Height = 800;

			// When the login fails, the window closes before it is ever shown.
			if (!Model.Instance.Controller.Login())
			{
				Close();
				return;
			}
		}

        private async void InitializeAsync()
        {
            var environment = await QRCreator.WebViewLoader.GetEnvironment();
            // CoreWebView2 is null until EnsureCoreWebView2Async completes, so the loader and the
            // Source must come after this await.
            await OnlinehelpWebView.EnsureCoreWebView2Async(environment);
            var webViewLoader = new QRCreator.WebViewLoader(OnlinehelpWebView.CoreWebView2);
            OnlinehelpWebView.Source = new Uri("https://help.example/onlinehilfe/desktop/2-0-1");
        }

        private void buttonChangeUser_Click(object sender, RoutedEventArgs e)
		{
			// The window stays hidden during the new login; a failed login closes it, which runs
			// Window_Closing, and otherwise AssetTabitem is opened before the window reappears.
			this.Hide();
			if (!Model.Instance.Controller.Login())
			{
				Close();
				return;
			}
			Model.Instance.MainWindow.OpenTab("AssetTabitem");
			this.Show();
		}

		public void DisableMainUI(bool disable)
		{
			// Before Loaded this does nothing; ProfileMenuEnabled is always set to the inverse of
			// EditModeLock.
			if (!IsLoaded) return;
			Model.Instance.EditModeLock = disable;
			Model.Instance.ProfileMenuEnabled = !disable;    //Profile: aus
		}
		// ***********
		// *** Fenster-Größe und Position wiederherstellen und abspeichern
		// ***********

		private void LoadWindowPos()
		{
			// The stored values can lie off-screen or exceed the screen, which is why
			// Window_Loaded calls SizeToFit and MoveIntoView right after this.
			Top = Model.Instance.Settings.WindowTop;
			Left = Model.Instance.Settings.WindowLeft;
			Height = Model.Instance.Settings.WindowHeight;
			Width = Model.Instance.Settings.WindowWidth;
			WindowState = Model.Instance.Settings.WindowState;
		}

		public void SaveWindowPos()
		{
			if (WindowState != WindowState.Minimized)   //Damit das Fenster beim nächsten Aufruf nicht minimiert ist
			{
				// Before Loaded, only SaveSettings runs, with whatever the settings already hold.
				if (IsLoaded)
				{
					Model.Instance.Settings.WindowTop = (int)Top;
					Model.Instance.Settings.WindowLeft = (int)Left;
					Model.Instance.Settings.WindowHeight = (int)Height;
					Model.Instance.Settings.WindowWidth = (int)Width;
					Model.Instance.Settings.WindowState = WindowState;
					TabItem selectedTab = tcMain.SelectedItem as TabItem;
					// FocusTab reads this name back on the next start.
					Model.Instance.Settings.MainTab = selectedTab.Name;
					List<string> tabsOpen = new List<string>();
					// Only open main tabs that have subtabs are written, because FocusTab closes
					// every main tab missing from the list; with X_A open with subtabs and S_B
					// without any, the list holds just X_A.
					foreach(MainTab tab in MainTabs.Values)
					{
						if(tab.isopen && tab.HasTabs)
						{
							tabsOpen.Add(tab.Name);
						}
					}
					// The list is stored as one XML string in the MainTabsOpen setting.
					var serializer = new XmlSerializer(typeof(List<string>));
					var stringBuilder = new StringBuilder();
					var writer = new StringWriter(stringBuilder);
					serializer.Serialize(writer, tabsOpen);
					Model.Instance.Settings.MainTabsOpen = stringBuilder.ToString();
				}

				Model.Instance.Settings.SaveSettings();
			}
		}

		public void SizeToFit()
		{
			// Clamps to the bounding box of all monitors, not to the current one.
			if (Height > SystemParameters.VirtualScreenHeight) Height = SystemParameters.VirtualScreenHeight;
			if (Width > SystemParameters.VirtualScreenWidth) Width = SystemParameters.VirtualScreenWidth;
		}

		public void MoveIntoView()
		{
			// Moves the window back when more than half of it lies past the bottom or right edge:
			// with VirtualScreenHeight 1080, Height 800 and Top 700, 700 + 400 = 1100 > 1080, so
			// Top becomes 280. The later checks against 0 win, so a window taller than the screen
			// ends at the top.
			if (Top + Height / 2 > SystemParameters.VirtualScreenHeight)
				Top = SystemParameters.VirtualScreenHeight - Height;
			if (Left + Width / 2 > SystemParameters.VirtualScreenWidth)
				Left = SystemParameters.VirtualScreenWidth - Width;
			if (Top < 0) Top = 0;
			if (Left < 0) Left = 0;
		}

		public void UpdateTitle()
		{
			string Titel;

			if (Model.Instance.IsGSSmart)
			{
				Titel = "SELDEZO-Smart";
			}
			else
			{
				Titel = "OBMENO-Smart";
			}

			// The server setting is appended only when the user config asks for it.
			if (Model.Instance.UserConfig.ShowServerInTitle)
			{
				Titel += " - " + Model.Instance.ServerSetting;
			}

			Title = Titel;
		}

		// ***********
		// *** Toolbar-Buttons und Menu-Aktionen
		// ***********

		private string LastTab {  get { return _LastTab; } 
			set
			{
				if (_LastTab != value)
				{
					_LastTab = value;
				}
			}
		}


		/// <summary>
		/// Linear search by Name, returning null when no item matches.
		/// </summary>
		private TabItem GetTab(string name)
		{
			foreach (TabItem ti in Model.Instance.MainWindow.tcMain.Items)
			{
				if (ti.Name.Equals(name))
					return ti;
			}
			return null;
		}

		private void ReadOutStructure()
		{
			MainTabs.Clear();
			SubTabInMain.Clear();

			MainTab mainTab = null;
			foreach (TabItem ti in tcMain.Items)
			{
				// The first item of tcMain must carry one of these prefixes, since every other
				// item is added to the most recent main tab.
				if (ti.Name.StartsWith("X_") || ti.Name.StartsWith("S_"))
				{
					// New main tabs are marked open, although subtab visibility only changes once
					// FocusTab runs.
					MainTab newTab = new MainTab() { Name = ti.Name, Subtabs = new List<string>(), isopen = true };
					MainTabs.Add(ti.Name, newTab);
					mainTab = newTab;
				}
				else
				{
					mainTab.Subtabs.Add(ti.Name);
					SubTabInMain.Add(ti.Name, mainTab.Name);
				}
			}
		}

		/// <summary>
		/// Returns false for unknown names and when asked to open a disabled or hidden main tab.
		/// Otherwise it sets the Visibility of every subtab, stores isopen, and sets the header's
		/// HasSubTabs, which is true only for a closed main tab with subtabs.
		/// </summary>
		public bool OpenCloseMainTab(string name, bool open)
		{
			if (!MainTabs.ContainsKey(name))
				return false;

			MainTab target = MainTabs[name];

            // The header is set before the early return, so focusing a main tab without subtabs
            // still leaves HasSubTabs false.
            if (target != null && target.tab.Header is TabItemHeaderControl)
            {
                ((TabItemHeaderControl)target.tab.Header).HasSubTabs = !open && target.HasTabs;
            }

            if (!target.HasTabs && open)
			{
				MainTabs[name].tab.Focus();
				return true;
			}
			if (open)
			{
				if (!target.tab.IsEnabled)
					return false;
				if (!target.tab.IsVisible)
					return false; 
			}

			foreach (string subname in target.Subtabs)
			{
				GetTab(subname).Visibility = open ? Visibility.Visible : Visibility.Collapsed;
			}

            target.isopen = open;
            
            if (target.tab.Header is TabItemHeaderControl)
            {
                ((TabItemHeaderControl)target.tab.Header).HasSubTabs = !open && target.HasTabs;

            }
            return true;
		}   

		/// <summary>
		/// A disabled or invisible main tab counts as closed whatever isopen says.
		/// </summary>
		public bool IsMainTabOpen(String name)
		{
			if (!MainTabs.ContainsKey(name))
				return false;

			MainTab target = MainTabs[name];
			if (!target.tab.IsEnabled)
				return false;

			if (!target.tab.IsVisible)
				return false;

			return target.isopen;
		}

		public bool OpenMainTab(string name)
		{
			return OpenCloseMainTab(name, true);
		}

		public bool CloseMainTab(string name)
		{
			return OpenCloseMainTab(name, false);
		}

		/// <summary>
		/// A subtab opens its main tab first if needed. If the subtab is disabled, the call returns
		/// false and falls back to AssetTabitem; the name check keeps a disabled AssetTabitem from
		/// recursing forever.
		/// </summary>
		public bool OpenTab(string name)
		{
			if (MainTabs.ContainsKey(name))
				return OpenMainTab(name);
			if (SubTabInMain.ContainsKey(name))
			{
				if (!IsMainTabOpen(SubTabInMain[name]))
				{
					if (!OpenMainTab(SubTabInMain[name]))
						return false;
				}
				TabItem ti = GetTab(name);
				if (ti == null)
					return false;
				if (ti.IsEnabled)
				{
					ti.Focus();
					return true;
				}
				else
				{
					if (!name.Equals("AssetTabitem"))
						OpenTab("AssetTabitem");
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// A subtab counts as open only when its main tab is open and the subtab is both enabled
		/// and visible.
		/// </summary>
		public bool IsTabOpen(String name)
		{
			if (MainTabs.ContainsKey(name))
				return IsMainTabOpen(name);

			if (SubTabInMain.ContainsKey(name))
			{
				if (!IsMainTabOpen(SubTabInMain[name]))
					return false;

				TabItem ti = GetTab(name);
				if (ti == null)
					return false;
				if (ti.IsEnabled && ti.IsVisible)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Main tabs never count as selected; a subtab must be visible, enabled and the
		/// SelectedItem of tcMain.
		/// </summary>
		public bool IsTabSelected(String name)
		{
			if (MainTabs.ContainsKey(name))
				return false;

			if (SubTabInMain.ContainsKey(name))
			{
				TabItem ti = GetTab(name);
				if (ti == null)
					return false;
				if (!ti.IsVisible)
					return false;
				if (ti.IsEnabled && tcMain.SelectedItem == ti)
					return true;
			}
			return false;
		}

		// ***********
		// *** Diverse MainTab-Items auswerten
		// ***********
		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Must come first, since every tab method below answers false for names not yet in the
			// dictionaries.
			ReadOutStructure();
			if (Model.Instance.IsGSSmart)
				Model.Instance.SoftwareName = "SELDEZO-Smart";

			UpdateTitle();
			LoadWindowPos();
			SizeToFit();
			MoveIntoView();
			CheckDate();

			// Polls every 100 ms until the data cache reports IsInitialRunDone, and only then
			// enables starting.
			do
			{
				await Task.Delay(100);
			}
			while (!ElneRel.SmartDispo.DBLogic.DataModel.Instance.DataCache.IsInitialRunDone);

			Model.Instance.StartEnabled = true;

			// FocusTab runs once directly, then six more times through the dispatcher with 100 ms
			// gaps, each time reapplying the stored open main tabs and selected tab.
			FocusTab();
			await this.Dispatcher.BeginInvoke(
					new Action(() =>
					{
						FocusTab();
					}));
			await Task.Delay(100);

			await this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					FocusTab();
				}));
			await Task.Delay(100);

			await this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					FocusTab();
				}));
			await Task.Delay(100);

			await this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					FocusTab();
				}));
			await Task.Delay(100);

			await this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					FocusTab();
				}));
			await Task.Delay(100);

			await this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					FocusTab();
				}));
			await Task.Delay(100);

			EnsureNotIndex0();

		}
		/// <summary>
		/// While SelectedMainIndex is 0, opens toopen, or AssetTabitem when none is given, and
		/// checks again after 100 ms. Iterations 0 through 10 give at most 11 attempts.
		/// </summary>
		private void EnsureNotIndex0(String toopen = null, int iteration = 0)
		{
			if (SelectedMainIndex == 0)
			{
				if (toopen == null) 
				{
					OpenTab("AssetTabitem");
				}
				else
				{
					OpenTab(toopen);
				}
				if (iteration < 10)
				{
					// The continuation runs on the dispatcher, where SelectedMainIndex and OpenTab
					// may be reached.
					Task.Delay(100).ContinueWith(x =>
					{
						EnsureNotIndex0(toopen, iteration+1);
					}, TaskScheduler.FromCurrentSynchronizationContext());
				}
			}
		}


		// ***********
		// *** Fenster-Events
		// ***********

			private void Window_Closing(object sender, CancelEventArgs e)
		{
			// The window is hidden before saving, and Cancel is never set, so closing always goes
			// on to shut down the data model with App.IsRestarting.
			Hide();
			SaveWindowPos();
			ElneRel.SmartDispo.DBLogic.DataModel.Instance.AppShutdown(App.IsRestarting);
		}

		private void buttonExitProgram_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		// ***********
		// *** Lizenz-Meldung
		// ***********

		private void CheckDate()
		{
			// Both texts come from the window's resources under the keys LizenzWarnung and
			// Warnung.
			if (!Model.Instance.DateOK)
				MessageBox.Show((String)FindResource("LizenzWarnung"), (String)FindResource("Warnung"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		#region Property for Change of SelectedIndex

		//Dieser Code stellt sicher, dass man über die VAriable SelectedMainIndex Änderungen an dem tcMain mitbekommt
		//Es geht nur, wenn man selber Änderungen an dieser Variable vornimmt, da man sonst seinen eigenen Setter nutzt
		// https://www.codeproject.com/Articles/875353/WPF-Attached-DependecyProperty-vs-Value-Converter

		public int SelectedMainIndex
		{
			get
			{
				return (int)GetValue(SelectedMainIndexProperty);
			}
			set
			{
				SetValue(SelectedMainIndexProperty, value);
			}
		}

		/// <summary>
		/// Casts d to MainWindow, the only owner type this property is registered for.
		/// </summary>
		private static void SelectedMainIndexChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MainWindow).SelectedMainIndexChanged();
		}

		private void SelectedMainIndexChanged()
		{
		}

		#endregion


		/// <summary>
		/// A malformed MainTabsOpen setting makes Deserialize throw; the empty catch leaves the
		/// list null. In that case only X_StammTab is opened and every other main tab is closed. A
		/// stored main tab with subtabs is replaced by AssetTabitem; any other stored name is
		/// opened directly.
		/// </summary>
		private void FocusTab()
		{
			List<string> MainTabsOpen = null;
			string settingsmaintab;
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
				TextReader reader = new StringReader(Model.Instance.Settings.MainTabsOpen);
				MainTabsOpen = (List<string>)serializer.Deserialize(reader);
			}
			catch
			{
			}
			if (MainTabsOpen != null)
			{
				foreach (string mainname in MainTabs.Keys)
				{
					if (MainTabsOpen.Contains(mainname)) { OpenMainTab(mainname); }
					else
					{
						CloseMainTab(mainname);
					}
				}
			}
			else
			{
				foreach (string mainname in MainTabs.Keys)
				{
					OpenCloseMainTab(mainname, mainname.Equals("X_StammTab"));
				}
			}
			settingsmaintab = Model.Instance.Settings.MainTab;
			if(settingsmaintab != null)
			{
				if (MainTabs.ContainsKey(settingsmaintab) && MainTabs[settingsmaintab].HasTabs)
				{
					OpenTab("AssetTabitem");
				}
				else
				{
					OpenTab(settingsmaintab);
				}
			}
			else
			{
				OpenTab("AssetTabitem");
			}
		}

		/// <summary>
		/// Closes every open main tab except the one that owns LastTab.
		/// </summary>
		private void CloseAllButCurrent()
		{
			foreach (MainTab maintab in MainTabs.Values)
			{
				if (maintab.isopen)
				{
					bool IsCurrent = false;
					if (LastTab != null && SubTabInMain.ContainsKey(LastTab) && SubTabInMain[LastTab].Equals(maintab.Name))
					{
						IsCurrent = true;
					}
					if (!IsCurrent)
					{
						CloseMainTab(maintab.Name);
					}
				}
			}
		}

		private void tcMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged is a routed event, so selectors nested inside tab contents would
			// also arrive here; only the tab control's own changes are handled.
			if (e.Source != tcMain) return;
			string name = (tcMain.SelectedItem as TabItem)?.Name;
			// When LastTab names a main tab with subtabs and that same item is selected again, the
			// selection moves to AssetTabitem once the current event has finished.
			if (LastTab != null && MainTabs.ContainsKey(LastTab) && MainTabs[LastTab].HasTabs)
			{
				if (LastTab.CompareTo(name) == 0)
				{
					name = "AssetTabitem";
					this.Dispatcher.BeginInvoke(
					new Action(() =>
					{
						tcMain.SelectedItem = GetTab(name);
					}));
				}
			}
			if (name != null)
			{
				// Clicking a main tab with subtabs toggles it. An open one is closed unless
				// LastTab is one of its subtabs, and a closed one is opened, after closing the
				// others first when OpenMax2Menus is set. The selection is then moved back to
				// LastTab through the dispatcher, so such a main tab never stays selected.
				if (MainTabs.ContainsKey(name) && MainTabs[name].HasTabs)
				{
					if (IsMainTabOpen(name))
					{
						bool IsCurrent = false;
						if (LastTab != null && SubTabInMain.ContainsKey(LastTab) && SubTabInMain[LastTab].Equals(name))
						{
							IsCurrent = true;
						}
						if (!IsCurrent)
						{
							CloseMainTab(name);
						}
					}
					else
					{
						if (Model.Instance.UserConfig.OpenMax2Menus)
						{
							CloseAllButCurrent();
						}
						OpenMainTab(name);
					}
					if (LastTab != null)
					{
						this.Dispatcher.BeginInvoke(
						new Action(() =>
						{
							if (tcMain.SelectedItem != GetTab(LastTab))
							{
								tcMain.SelectedItem = GetTab(LastTab);
							}
						}));
					}
				}
				else
				{
					// Any other item becomes the new LastTab.
					if (tcMain.SelectedItem != null)
					{
						LastTab = (tcMain.SelectedItem as TabItem)?.Name;
					}
				}
			} 
		}
	}
}
