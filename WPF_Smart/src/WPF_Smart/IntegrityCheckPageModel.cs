/*
 * Runs a set of data-integrity checks over the dispo model on a BackgroundWorker and shows their
 * errors and warnings on a WPF page. InitChecks registers each check as an IC_Hits row that holds
 * a delegate and an ID. Run snapshots the rows, clears the result lists and starts the worker,
 * whose DoCheck calls every ticked delegate in list order. The checks run on the worker thread and
 * count into the shared errors and warnings fields. They hand each result to the UI thread through
 * the worker_ helpers, which use Dispatcher.BeginInvoke, and each check ends by posting its counts
 * and duration to its own row by ID; the span lists loaded by FillSpanList are cached for one run
 * and shared by CheckDispo and LocationXSpan.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;


namespace WPF_Smart
{
	/// <summary>
	/// Holds the check rows and the result collections as dependency properties for the page to
	/// bind to. parent must be set before InitChecks, Run or any check runs, because resource
	/// lookup and the grid refresh both go through it.
	/// </summary>
	public class IntegrityCheckPageModel:ViewModelBase 
	
	{
        /// <summary>
        /// The page used for resource lookup and whose CheckingListview is committed and refreshed
        /// after row changes.
        /// </summary>
        public IntegrityCheckPage parent;
		 /// <summary>
		 /// One worker, reused for every run; its handlers are attached once in the constructor.
		 /// </summary>
		 BackgroundWorker worker = new BackgroundWorker();

		/// <summary>
		/// Per-check counters, reset at the start of each check and raised on the worker thread.
		/// All checks share them, which works because DoCheck runs the checks one after another.
		/// </summary>
		private int errors;
		private int warnings;
		/// <summary>
		/// Maps a stamp's pattern value to the first stamp seen with that value. CheckTimestamp
		/// clears it at its start and keeps it across all fetched pages, so repeats that fall on
		/// different pages are found too.
		/// </summary>
		private Dictionary<double, TrackerTimestamp> UniqueList = new Dictionary<double, TrackerTimestamp>();
		
		/// <summary>
		/// Static snapshot of the rows taken by Run; the worker walks this copy instead of the
		/// bound CheckedList, which belongs to the UI thread.
		/// </summary>
		private static List<IC_Hits> CurrentHitList = null;
		/// <summary>
		/// These are dependency properties, and a DependencyObject may only be read or written on
		/// its own thread, so the worker reaches these lists only through the dispatcher.
		/// </summary>
		public static readonly DependencyProperty ErrorListProperty = DependencyProperty.Register("ErrorList", typeof(ObservableCollection<IntegrityCheckResult>), typeof(IntegrityCheckPage), new PropertyMetadata(new ObservableCollection<IntegrityCheckResult>()));
		public static readonly DependencyProperty WarningListProperty = DependencyProperty.Register("WarningList", typeof(ObservableCollection<IntegrityCheckResult>), typeof(IntegrityCheckPage), new PropertyMetadata(new ObservableCollection<IntegrityCheckResult>()));
		public static readonly DependencyProperty CheckedListProperty = DependencyProperty.Register("CheckedList", typeof(ObservableCollection<IC_Hits>), typeof(IntegrityCheckPage), new PropertyMetadata(new ObservableCollection<IC_Hits>()));
		
        public static readonly DependencyProperty SelectedErrorResultProperty = DependencyProperty.Register("SelectedErrorResult", typeof(IntegrityCheckResult), typeof(IntegrityCheckPage), new PropertyMetadata(null));
		public static readonly DependencyProperty SelectedWarningResultProperty = DependencyProperty.Register("SelectedWarningResult", typeof(IntegrityCheckResult), typeof(IntegrityCheckPage), new PropertyMetadata(null));
		

	

        /// <summary>
        /// Wiring happens here once; DoWork runs DoCheck on a pool thread and RunWorkerCompleted
        /// closes the run.
        /// </summary>
        public IntegrityCheckPageModel()
		{
			worker.DoWork += worker_StartCheck;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;

		}

		/// <summary>
		/// Set by Run and cleared by the completed handler, so a second Run during a check returns
		/// false instead of starting the busy worker.
		/// </summary>
		private bool alreadyRunning =false;

		/// <summary>
		/// An exception thrown by any check ends DoWork and arrives here as e.Error, and the checks
		/// after the failing one do not run. The exception is then listed as one error, with its
		/// message as the short text and its full ToString as the long text. Finished is called in
		/// every case, which closes the waiting state set in Run.
		/// </summary>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			alreadyRunning = false;
			if (e.Error != null)
				AddError(e.Error.Message, e.Error.ToString(), false, null, null);
			Model.Instance.Finished();

		}


		/// <summary>
		/// Returns true when a run was started and false when one is still in progress. The row
		/// reset, refresh and snapshot before the guard happen in both cases; the result lists are
		/// cleared only when a new run starts.
		/// </summary>
		public bool Run()
		{
			foreach (var item in CheckedList)
			{
				item.duration = "-";
				item.finished=false;
				item.numerror=0;
				item.numwarning=0;
			}

			// Refreshing here commits any pending row edit first, so the snapshot below sees the
			// current ticks, and the reset row values show before the worker starts.
			ForceUpdate();

			// A plain List copy, so that rows added to or removed from CheckedList during the run
			// do not disturb the worker's loop.
			CurrentHitList = new List<IC_Hits>(CheckedList.ToList());


			if (alreadyRunning)
			{
				return false;
			}

			ErrorList.Clear();
			WarningList.Clear();
			alreadyRunning = true;

			// Shows the localized "CheckRuns" text as the waiting message; Model.Instance.Finished
			// in the completed handler ends it.
			Model.Instance.setWaiting(GetResource("CheckRuns"));
			worker.RunWorkerAsync();

			return true;
		}



		private void worker_StartCheck(object sender, DoWorkEventArgs e)
		{
			DoCheck();

		}

	

		/// <summary>
		/// Returns null when no parent is set, an empty string when the key is not found or the
		/// lookup throws, and the resource's ToString otherwise. A null return makes String.Format
		/// in the checks throw ArgumentNullException, which ends the run through
		/// worker_RunWorkerCompleted. An empty return formats to an empty message.
		/// </summary>
		public string GetResource(string key)
		{
			if (parent == null)
				return null;

			object resource = null;
			try
			{
				resource = parent.TryFindResource(key);
			}
			catch
			{
				resource = null;
			}
			string text = "";
			if (resource != null)
				text = resource.ToString();
			return text;
		}

		public ObservableCollection<IntegrityCheckResult> ErrorList
		{
			get { return (ObservableCollection<IntegrityCheckResult>)GetValue(ErrorListProperty); }
			set { SetValue(ErrorListProperty, value); }
		}

		public ObservableCollection<IntegrityCheckResult> WarningList
		{
			get { return (ObservableCollection<IntegrityCheckResult>)GetValue(WarningListProperty); }
			set { SetValue(WarningListProperty, value); }
		}

		public ObservableCollection<IC_Hits> CheckedList
		{
			get { return (ObservableCollection<IC_Hits>)GetValue(CheckedListProperty); }
			set { SetValue(CheckedListProperty, value); }
		}

		/// <summary>
		/// Needs parent and the UI thread; the worker calls it only through the dispatcher. Refresh
		/// makes the grid show the changed durations, counts and finished flags of the rows.
		/// </summary>
		private void ForceUpdate()
		{
			// A tick in the "Prüfen" column leaves its row in edit, and WPF refuses Refresh then.
			parent.CheckingListview.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
			parent.CheckingListview.Items.Refresh();
		}

		public IntegrityCheckResult SelectedErrorResult
		{
			get { return (IntegrityCheckResult)GetValue(SelectedErrorResultProperty); }
			set { SetValue(SelectedErrorResultProperty, value); }
		}

		public IntegrityCheckResult SelectedWarningResult
		{
			get { return (IntegrityCheckResult)GetValue(SelectedWarningResultProperty); }
			set { SetValue(SelectedWarningResultProperty, value); }
		}

		/// <summary>
		/// Rows run in the order they are added. _ID is how UpdateIC finds the row later, so it
		/// must match the ID the check passes to worker_UpdateIC.
		/// </summary>
		public void AddIC(string Name, Action start,int _ID)
		{
			CheckedList.Add(new IC_Hits { ID = _ID, Name = Name, numerror=0,numwarning=0,finished=false, Check = true, duration = "-", RunCheck =start});
		}


		/// <summary>
		/// Takes the first row with a matching ID; an unknown ID changes nothing and skips the
		/// refresh.
		/// </summary>
		public void UpdateIC(int currentid,int numerror, int numwarning,TimeSpan duration)
		{
			IC_Hits current = null;
			foreach (var tmp in CheckedList)
			{
				if (tmp.ID == currentid)
				{
					current = tmp;
					break;				
				}
			}

			if (current == null)
				return;

			current.numerror = numerror;
			current.numwarning = numwarning;
			current.finished = true;
			// TotalSeconds is formatted with the current culture, so 1.5 seconds shows as "1.5s"
			// or "1,5s".
			current.duration = duration.TotalSeconds.ToString()+"s";
			ForceUpdate();

		}

		/// <summary>
		/// UI thread only. UseSolution starts equal to hasSolution, so an offered automatic
		/// solution is preselected; showaction is kept for the page to call for the affected item.
		/// </summary>
		public void AddError(string error, string errorlong, bool hasSolution, string Solutiontext,Action showaction)
		{
			IntegrityCheckResult result = new IntegrityCheckResult();
			result.Error = error;
			result.ErrorLong = errorlong;
			result.HasAutoSolution = hasSolution;
			result.Solution = Solutiontext;
			result.UseSolution = hasSolution;
			result.ShowAction = showaction;
			ErrorList.Add(result);
		}

		/// <summary>
		/// Same as AddError, but the result also carries AssetID and delLocation and no ShowAction.
		/// delLocation is 0 where the worker_ caller passes no location.
		/// </summary>
		public void AddAssetError(string error, string errorlong, bool hasSolution, string Solutiontext, long AssetID,long delLocation)
		{
			IntegrityCheckResultShowAsset result = new IntegrityCheckResultShowAsset();
			result.Error = error;
			result.ErrorLong = errorlong;
			result.HasAutoSolution = hasSolution;
			result.Solution = Solutiontext;
			result.UseSolution = hasSolution;
			result.AssetID = AssetID;
			result.delLocation = delLocation;
			ErrorList.Add(result);
		}

		/// <summary>
		/// Warnings carry only the two texts: no solution and no action.
		/// </summary>
		public void AddWarning(string warning, string warninglong)
		{
			IntegrityCheckResult result = new IntegrityCheckResult();
			result.Error = warning;
			result.ErrorLong = warninglong;			
			WarningList.Add(result);
		}

        /// <summary>
        /// Builds a new result with its own TrackerList holding the same Tracker objects, so the
        /// stored result does not share its list with the object passed in.
        /// </summary>
        public void AddTrackerError(TrackerErrorResult result)
        {
			TrackerErrorResult obj = new TrackerErrorResult();

			obj.Error = result.Error;
			obj.ErrorLong = result.ErrorLong;
			obj.HasAutoSolution = result.HasAutoSolution;
			obj.Solution = result.Solution;
			obj.TrackerList = new List<Tracker>();
			foreach (var tmp in result.TrackerList)
            {
				obj.TrackerList.Add(tmp);

			}
				
			obj.UseSolution = result.UseSolution;

			ErrorList.Add(obj);
		}

		public void AddAssetWarning(string warning, string warninglong, long AssetID)
		{
			IntegrityCheckResultShowAsset result = new IntegrityCheckResultShowAsset();
			result.Error = warning;
			result.ErrorLong = warninglong;
			result.AssetID = AssetID;
			WarningList.Add(result);
		}



		/// <summary>
		/// Queued behind every earlier BeginInvoke of the same check. The dispatcher runs items of
		/// equal priority in order, so a row's counts arrive after its results.
		/// </summary>
		private void worker_UpdateIC(int numerror, int numwarning,TimeSpan duration,int ID)
		{

			Application.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					
					UpdateIC(ID, numerror, numwarning,duration);
				}));
		}

		/// <summary>
		/// Called on the worker thread. A null long text falls back to the short text. The counter
		/// rises at once, while the list add runs later on the UI thread, so the count handed to
		/// worker_UpdateIC is complete even when the UI has not caught up yet.
		/// </summary>
		private void worker_AddError(string error, string errorlong = null, bool hasSolution = false, string Solutiontext = "", Action showaction = null)
		{
			if (errorlong == null)
				errorlong = error;

			Application.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					AddError(error, errorlong, hasSolution, Solutiontext, showaction);

				}));
			errors++;
		}

		/// <summary>
		/// Worker-thread version of AddAssetError. A null long text falls back to the short one,
		/// and delLocation defaults to 0.
		/// </summary>
		private void worker_AddAssetError(string error, string errorlong, bool hasSolution, string Solutiontext, long AssetID,long delLocation=0)
		{
			string el = errorlong;
			if (el == null)
				el = error;
			
			Application.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					AddAssetError(error, el, hasSolution, Solutiontext, AssetID,delLocation);

				}));
			errors++;
		}

		/// <summary>
		/// Worker-thread version of AddWarning, with the same fallback of the long text to the
		/// short one and an immediate count.
		/// </summary>
		private void worker_AddWarning(string warning, string warninglong = null)
		{
			if (warninglong == null)
				warninglong = warning;

			Application.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					AddWarning(warning, warninglong);

				}));
			warnings++;
		}

		/// <summary>
		/// Worker-thread version of AddAssetWarning; the asset ID travels with the warning.
		/// </summary>
		private void worker_AddAssetWarning(string warning, string warninglong, long AssetID)
        {
			if (warninglong == null)
				warninglong = warning;

			Application.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					AddAssetWarning(warning, warninglong, AssetID);

				}));
			warnings++;
		}

		/// <summary>
		/// Queues the tracker result for the error list on the UI thread.
		/// </summary>
		private void worker_AddTrackerError(TrackerErrorResult result)
        {
			Application.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					AddTrackerError(result);				

				}));
			warnings++;


		}

		/// <summary>
		/// Runs on the worker thread. Setting spans to null makes the first span-based check of
		/// this run reload through FillSpanList, and the other span-based check reuses that load.
		/// Unticked rows are skipped. The final refresh is queued behind all results and row
		/// updates of the run.
		/// </summary>
		public void DoCheck()
		{
			spans = null;



						foreach (var hit in CurrentHitList)
						{
							if (hit.Check)
							{
								hit.RunCheck();
							}
						}



			Application.Current.Dispatcher.BeginInvoke(
					new Action(() =>
					{

						ForceUpdate();

					}));
		}

		/// <summary>
		/// List order is the run order, and it differs from the ID order: IDs 0, 1, 2, 3, 5, 4, 9,
		/// 6, 7, 8. Each ID has to equal the constant the matching check passes to worker_UpdateIC,
		/// or its row never shows a result.
		/// </summary>
		public void InitChecks()
		{
			CheckedList.Clear();
			AddIC(GetResource("CheckInvNum"), CheckErpIDs,0);
			AddIC(GetResource("CheckAssets"),CheckAssets,1);
			AddIC(GetResource("CheckServiceTasks"), CheckServiceTasks,2);
			AddIC(GetResource("CheckOrder"), CheckOrders,3);
			AddIC(GetResource("NonDeliveredOrders"),CheckDispo,5);
			AddIC(GetResource("DeliveryNoteCheck"),CheckDNotes,4);
			AddIC(GetResource("LocationXSpan"),LocationXSpan,9);
			AddIC(GetResource("CheckDoubleUseTracker"), CheckDoubleUseTracker,6);
			AddIC(GetResource("CheckTracker"), CheckTracker,7);
			AddIC(GetResource("CheckTimestamps"), CheckTimestamp,8);

			ForceUpdate();
			

		}

		/// <summary>
		/// Inactive tasks are checked only for a service type and a form. Active tasks are checked
		/// for a missing or archived asset, then for duplicates per asset and service type, and
		/// then by state. Errors on tasks carry an action that opens the task.
		/// </summary>
		private void CheckServiceTasks()
		{
			var starttimer = DateTime.Now;
			errors = 0;
			warnings = 0;
			// Keyed by (AssetID, ServiceTypeID). taskset keeps the first task for each key, and
			// doublettes keeps the second one seen, once per key.
			var taskset = new Dictionary<Tuple<long,long>, ServiceTask>();
            var doublettes = new Dictionary<Tuple<long, long>, ServiceTask>();

            foreach (var task in Model.Instance.AllServiceTasks)
            {
				// In this branch a missing type is an error. A type without forms is fine. A type
				// with forms but no FormObject gives a warning. The branch never reaches the
				// checks further down.
				if(!task.IsActive)
                {
                    if (task.ServiceType is null)
                    {
						worker_AddError(String.Format(GetResource("serviceNoType"), task.Name, task.Ticketnumber, task.Asset.Name, task.Asset.ErpID), "",false,"",()=>
						{
							Model.Instance.GoToService(task);
						});
						continue;
                    }
                    if (task.ServiceType.FormsList is null || task.ServiceType.FormsList.Count <= 0)
                    {
						continue;
					}
                    if (task.FormObject is null)
					{
                        worker_AddWarning(String.Format(GetResource("serviceNoForm"), task.Name, task.Ticketnumber, task.Asset.Name,task.Asset.ErpID));
                    }
					continue;
                }

				if(task.Asset is null)
				{
					worker_AddError(String.Format(GetResource("ServiceTaskNoAsset"), task.Name, task.Ticketnumber),
						String.Format(GetResource("ServiceTaskNoAsset"), task.Name, task.Ticketnumber),false,GetResource("DeleteServiceTask"),
						() => {
                            Model.Instance.GoToService(task);
                        }) ;
					continue;
				}

				if(task.Asset.IsArchived)
				{
                    worker_AddError(String.Format(GetResource("ServiceTaskAssetArchived"), task.Name, task.Ticketnumber, task.Asset.Name, task.Asset.ErpID),
                        String.Format(GetResource("ServiceTaskAssetArchived"), task.Name, task.Ticketnumber, task.Asset.Name, task.Asset.ErpID), false,GetResource("DeleteServiceTask"), () =>
                        {
                            Model.Instance.GoToService(task);
                        });
				}
				else
				{
                    // Example: three active tasks with the same asset and type yield one duplicate
                    // warning, which names the second of them.
                    var key = new Tuple<long, long>(task.AssetID, task.ServiceTypeID);
                    if (taskset.ContainsKey(key))
                    {
                        if (!doublettes.ContainsKey(key))
                        {
                            doublettes.Add(key, task);
                        }
                    }
                    else
                    {
						taskset.Add(key, task);
                    }


					switch (task.State)
					{
						case ServiceStates.ssNoServices:
						case ServiceStates.ssOK:
						case ServiceStates.ssBeforeDate:

							break;



						case ServiceStates.ssServiceInProgress:

							if (task.ServiceStartedLocal != null)
							{
								// A service started more than seven days before now gives a
								// warning; without a start time nothing is reported.
								if (task.ServiceStartedLocal.Value.AddDays(7) < DateTime.Now)
								{
									worker_AddWarning(String.Format(GetResource("serviceToLong"), task.Name, task.Ticketnumber, task.Asset.Name, task.Asset.ErpID, task.ServiceStartedLocal), null);
								}
							}

							break;

						case ServiceStates.ssAfterDate:
						case ServiceStates.ssExceeded:

							// Both states share the serviceError text, and only the inserted state
							// text differs.
							string msgkarenz = (task.State == ServiceStates.ssAfterDate) ? GetResource("ssAfterDate") : GetResource("ssExceeded");

							worker_AddError(String.Format(GetResource("serviceError"), task.Name, task.Ticketnumber, task.Asset.Name, task.Asset.ErpID, msgkarenz), String.Format(GetResource("serviceError"), task.Name, task.Ticketnumber, task.Asset.Name, task.Asset.ErpID, msgkarenz));

							break;

						case ServiceStates.ssServiceOverdone:
						case ServiceStates.ssNeedInput:
						case ServiceStates.ssWarning:

							// ssExceeded cannot reach this case, so the first branch never fires;
							// NeedInput gets its own text and all the others the generic warning.
							string msg = task.State == ServiceStates.ssExceeded ? GetResource("ssServiceOverdone") : task.State == ServiceStates.ssNeedInput ? GetResource("ssNeedInput") : GetResource("ssWarning");

							worker_AddWarning(String.Format(GetResource("serviceWarning"), task.Name, task.Ticketnumber, task.Asset.Name, task.Asset.ErpID, msg));

							break;


					}


                }


			}

			// Reported after the loop, one warning per duplicated key.
			foreach(var tmp in doublettes.Values)
            {
				worker_AddWarning(String.Format(GetResource("serviceDuplette"),tmp.Asset.Name,tmp.Asset.ErpID,tmp.Name,tmp.Ticketnumber));
			}

            var endtimer = DateTime.Now;
            worker_UpdateIC(errors, warnings, endtimer - starttimer, 2);

        }

        /// <summary>
        /// Skips assets without a current location and archived assets. It flags a location whose
        /// start date is still ahead or whose end date has passed, and a split asset whose location
        /// amounts don't add up to its total.
        /// </summary>
        private void CheckAssets()
        {
            var starttimer = DateTime.Now;
            errors = 0;
            warnings = 0;

            foreach (var asset in Model.Instance.AssetList)
            {
                if (asset.Location == null)
                {
                    continue;
                }
                if (asset.Status == (int)StatusValues.svArchive)
                {
                    continue;
                }

                // Both date errors offer an automatic solution and pass the location ID as
                // delLocation, so the result knows which location the solution concerns.
                if (asset.Location.StartDate != null)
				{
					if (DateTime.Now < asset.Location.StartDate)
					{
						worker_AddAssetError(String.Format(GetResource("AssetEarly"),asset.Name,asset.Location.Name, asset.Location.StartDate.Value.ToShortDateString()), String.Format(GetResource("AssetEarly2"), asset.Name, asset.ErpID, asset.Location.Name, asset.Location.StartDate),true, "Einsatzort auf Transfer setzen / leeren.",asset.AssetID,asset.Location.LocationID);
					}
				
                }

                if (asset.Location.EndDate != null)
                {
                    if (DateTime.Now > asset.Location.EndDate)
                    {
                        worker_AddAssetError(String.Format(GetResource("AssetLate"), asset.Name, asset.Location.Name, asset.Location.EndDate.Value.ToShortDateString()), String.Format(GetResource("AssetLate2"), asset.Name, asset.ErpID, asset.Location.Name, asset.Location.EndDate), true, "Einsatzort auf Transfer setzen / leeren.", asset.AssetID,asset.Location.LocationID);
                    }

                }

                // Example: Amount 5 with location amounts 2 and 2 gives sum 4, and the error
                // reports 5 against 4. Assets with Amount 1 or less are not summed.
                if (asset.Amount > 1)
				{
					int sum = 0;
					foreach (var loca in asset.Locations)
					{
						sum += loca.Amount;

					}
					if (sum != asset.Amount)
					{
						worker_AddAssetError(String.Format(GetResource("AssetAmount"), asset.Name, asset.Amount, sum), null, false, null, asset.AssetID);
					}


				}
				
				
            }
			var endtimer = DateTime.Now;
			worker_UpdateIC(errors, warnings, endtimer - starttimer, 1);


		}

		/// <summary>
		/// Works on a ToList copy of DeliveryList. A delivery without a name is an error; an
		/// overdue, uncompleted one is an error for deliveries and a warning for other types; a
		/// completed delivery left unconfirmed is a warning.
		/// </summary>
		private void CheckDNotes()
		{
			var starttimer = DateTime.Now;
			errors = 0;
			warnings = 0;
			List<Delivery> tmpd = Model.Instance.DeliveryList.ToList();
            foreach (var delivery in tmpd)
            {

				// The error text depends on the type: dtDelivery uses the CheckDNotes texts, and
				// every other type uses the PickOrderNum texts.
				if (delivery.Name == null || ((delivery.Name != null) && (delivery.Name.Length < 1)))
				{
					if (delivery.DeliveryType == DeliveryType.dtDelivery)
					{
						worker_AddError(String.Format(GetResource("CheckDNotesError1"), delivery.DeliveryTime.ToShortDateString(), delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name),
												 String.Format(GetResource("CheckDNotesError2"), delivery.CreatedAt,delivery.CreatedByUser?.LegalName, delivery.DeliveryTime, delivery.DeliveryItems?.Count, delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name), false, null, null);
					}
					else
					{
						worker_AddError(String.Format(GetResource("PickOrderNum"), delivery.DeliveryTime.ToShortDateString(), delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name),
												 String.Format(GetResource("PickOrderNum2"), delivery.CreatedAt, delivery.CreatedByUser?.LegalName, delivery.DeliveryTime, delivery.DeliveryItems?.Count, delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name), false, null, null);
						
					}

                }
				
				// A delivery time before now with no CompletedOn counts as overdue.
				if (delivery.DeliveryTime < DateTime.Now)
                {
					if(delivery.CompletedOn == null)
                    {
						if (delivery.DeliveryType == DeliveryType.dtDelivery)
                        {
							worker_AddError(String.Format(GetResource("OverdueTicket"),delivery.Name, delivery.DeliveryTime.ToShortDateString(), delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name), 
								String.Format(GetResource("OverdueTicket2"), delivery.Name,delivery.CreatedAt, delivery.CreatedByUser?.LegalName, delivery.DeliveryTime,delivery.DeliveryItems?.Count, delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name), false, null, null);

                        }
						else
                        {
							worker_AddWarning(String.Format(GetResource("PickNumOverdue"),delivery.Name, delivery.DeliveryTime.ToShortDateString(), delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name), 
								String.Format(GetResource("PickNumOverdue2"), delivery.Name, delivery.CreatedAt, delivery.CreatedByUser?.LegalName, delivery.DeliveryTime,delivery.DeliveryItems?.Count, delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name));

                        }
                    }
                    else
                    {
						// A completed delivery more than seven days past its delivery time with no
						// ConfirmedOn gives a warning, and only for dtDelivery; other types are
						// not reported here.
						if (delivery.DeliveryTime.AddDays(7) < DateTime.Now)
						{
							if (delivery.ConfirmedOn == null)
                            {
								if (delivery.DeliveryType == DeliveryType.dtDelivery)
								{
									worker_AddWarning(String.Format(GetResource("ConfirmationMissing"),delivery.Name, delivery.DeliveryTime.ToShortDateString(), delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name), 
										String.Format(GetResource("ConfirmationMissing2"), delivery.Name, delivery.CreatedAt, delivery.CreatedByUser?.LegalName, delivery.CompletedOn, delivery.DeliveryTime,delivery.DeliveryItems?.Count, delivery.SourceLocation?.Name, delivery.DestinationLocation?.Name));

                                }


                            }



                        }


                    }


                }


            }

			var endtimer = DateTime.Now;
			worker_UpdateIC(errors, warnings, endtimer - starttimer, 4);
		}

		/// <summary>
		/// A missing order name is always an error. For orders whose start date has passed, exactly
		/// one result follows, picked by the first rule that applies: no location is an error, no
		/// orderer is a warning, and otherwise the DispoMissing error is raised.
		/// </summary>
		private void CheckOrders()
		{
			var starttimer = DateTime.Now;
			errors = 0;
			warnings = 0;

			foreach (var order in Model.Instance.OrderList)
			{
				if (order.Name == null)
					worker_AddError(String.Format(GetResource("OrderNumMissing"), order.CreatedAt.ToShortDateString(), order.Orderer?.LegalName, order.Location?.Name, order.StartDate), null, false, null, null);

				if (order.StartDate.HasValue && order.StartDate < DateTime.Now)
				{
					if (order.Location is null)
					{
						worker_AddError(String.Format(GetResource("DestinationMissing"), order.Name, order.CreatedAt.ToShortDateString(), order.Orderer?.LegalName, order.StartDate), null, false, null, null);
					}
					else if (order.Orderer is null)
					{
						worker_AddWarning(String.Format(GetResource("OrdererMissing"), order.Name, order.CreatedAt.ToShortDateString(), order.Location.Name, order.StartDate), null);
					}
					else
                    {
						if (order.StartDate != null)
							worker_AddError(String.Format(GetResource("DispoMissing"), order.Name, order.CreatedAt.ToShortDateString(), order.Orderer.LegalName, order.Location.Name, order.StartDate), null, false, null, null);
					}

				
				}
			}

			var endtimer = DateTime.Now;
			worker_UpdateIC(errors, warnings, endtimer - starttimer, 3);
		}

		/// <summary>
		/// Non-archived assets are checked for a name, then for an ERP ID, then for ERP IDs used
		/// more than once. An asset that fails one of these is not checked any further.
		/// </summary>
		private void CheckErpIDs()
		{
			var starttimer = DateTime.Now;
			errors = 0;
			warnings = 0;

			var invnums = new Dictionary<string, long>();

			foreach (var asset in Model.Instance.AssetList)
			{
				if (asset.Status == (int)StatusValues.svArchive)
                {
					continue;
                }

				// A null or empty name is an error. Its text includes the ERP ID when ErpID is not
				// null, and otherwise it uses the generic NoNameOrID text.
				if (asset.Name == null || ((asset.Name != null) && (asset.Name.Length < 1)))
				{

					if (asset.ErpID != null)
					{
						worker_AddAssetError(String.Format(GetResource("NoName"), asset.ErpID), null, false, null, asset.AssetID);
					}
					else
					{
						worker_AddAssetError(GetResource("NoNameOrID"), null, false, null, asset.AssetID);
						

					}
					continue;
				}


				// A missing ERP ID is only a warning, and such assets cannot take part in the
				// duplicate check.
				if (asset.ErpID == null || ((asset.ErpID != null) && (asset.ErpID.Length < 1)))
				{

					worker_AddAssetWarning(String.Format(GetResource("NoID"), asset.Name), null,asset.AssetID);
					continue;
				}

				// The dictionary uses the default case-sensitive comparer, so "AB1" and "ab1" do
				// not count as duplicates. Each later asset is warned about against the first
				// asset stored for that ID.
				if (invnums.ContainsKey(asset.ErpID))
				{
					
					long astid = invnums[asset.ErpID];
					Asset compare = Model.Instance.GetAsset(astid);
					if (compare != null)
					{
						if (compare.AssetID != asset.AssetID)
							worker_AddWarning(String.Format(GetResource("DoubleInvNum"), asset.ErpID, asset.Name, compare.Name), null);

					}



				}
				else
					invnums.Add(asset.ErpID, asset.AssetID);


			
			}
			var endtimer = DateTime.Now;
			worker_UpdateIC(errors, warnings, endtimer - starttimer, 0);
		}

		/// <summary>
		/// Non-archived assets are checked for having trackers and for sharing a tracker ID with
		/// another asset.
		/// </summary>
		private void CheckDoubleUseTracker()
		{
			var starttimer = DateTime.Now;
			errors = 0;
			warnings = 0;

			var invnums = new Dictionary<long, long>();

			foreach (var asset in Model.Instance.AssetList)
            {
                if (asset.Status == (int)StatusValues.svArchive)
                {
                    continue;
                }
                if (asset.Tracker != null)
				{
					if(asset.Tracker.Count == 0)
                    {
						worker_AddWarning(String.Format(GetResource("NoTracker"),asset.Name), String.Format(GetResource("NoTracker2"),asset.Name,asset.ErpID));
                    }
					foreach (var tracker in asset.Tracker)
					{
						// A tracker ID is mapped to the first asset carrying it on first sight; a
						// later asset carrying the same tracker is warned about.
						if (invnums.ContainsKey(tracker.TrackerID))
						{
							long astid = invnums[tracker.TrackerID];
							Asset compare = Model.Instance.GetAsset(astid);
							if (compare != null)
							{
								if (compare.AssetID != asset.AssetID)
									worker_AddWarning(String.Format(GetResource("DoubleTracker2"),asset.Name,compare.Name), String.Format(GetResource("DoubleTracker3"),asset.Name,compare.Name,asset.ErpID));

							}



						}
						else
							invnums.Add(tracker.TrackerID, asset.AssetID);
					}



				}
                else
                {
					worker_AddAssetWarning(String.Format(GetResource("NoTracker"), asset.Name), String.Format(GetResource("NoTracker2"), asset.Name, asset.ErpID),asset.AssetID);
				}



			}

			var endtimer = DateTime.Now;
			worker_UpdateIC(errors, warnings, endtimer - starttimer, 6);
		}
		/// <summary>
		/// Named trackers are checked for assets, for battery level and for names repeated without
		/// regard to case. Every tracker, named or not, is checked for a missing or repeated
		/// identifier. Unnamed trackers are only counted and reported in one summary warning.
		/// </summary>
		private void CheckTracker()
		{
			var starttimer = DateTime.Now;
			errors = 0;
			warnings = 0;

			var knownTracker = new Dictionary<string, object>();
			var knownTrackerIdentifier = new List<string>();

			int anonymous = 0;
			foreach (var tracker in Model.Instance.TrackerList)
            {

				var name = tracker.Name;
				// Null and empty names both count as anonymous and skip the name-based checks
				// below.
				if(name == null)
                {
					anonymous++;
				}
				else if(name.Length < 1)
                {
					anonymous++;
				}
				else
				{
				if(tracker.Assets == null || (tracker.Assets != null && tracker.Assets.Count == 0))
                {
					worker_AddWarning(String.Format(GetResource("TrackerWithoutAsset"), name), String.Format(GetResource("TrackerWithoutAsset"), name));

				}

				// A level of 0 or less is left out, so only 0 < level < LowPowerLevel warns.
				if (tracker.BatteryLevel > 0 && tracker.BatteryLevel < Model.Instance.Config.LowPowerLevel)
				{
                    worker_AddWarning(String.Format(GetResource("TrackerLowBat"), name, tracker.BatteryLevel), String.Format(GetResource("TrackerLowBat"), name, tracker.BatteryLevel));

                }


				// Names are compared in lower case. The first tracker is stored as itself; the
				// second replaces it with a TrackerErrorResult holding both, and later ones are
				// appended. Example: "T1", "t1" and "T1" end as one result with three trackers.
				if (knownTracker.Keys.Contains(name.ToLower()))
                {
					var obj = knownTracker[name.ToLower()];
					if(obj is Tracker)
                    {
						var newerr = new TrackerErrorResult();
						newerr.Error = "";
						newerr.ErrorLong = "";
						newerr.HasAutoSolution = true;
						newerr.UseSolution = true;
						newerr.Solution = "Bezeichnungen werden durchnummeriert.";
						newerr.TrackerList.Add(obj as Tracker);
						newerr.TrackerList.Add(tracker);
						knownTracker[name.ToLower()] = newerr;
					}
                    else
                    {
						(obj as TrackerErrorResult).TrackerList.Add(tracker);
                    }

				}
                else
                {
					knownTracker.Add(name.ToLower(), tracker);
                }
				}

				
				// Reached for anonymous trackers too, where the null or empty name is formatted
				// into the message.
				var identifier = tracker.TrackerIdentifier;

				if(identifier == null || identifier.Length < 1)
                {
					worker_AddWarning(String.Format(GetResource("MissingTrackerID"), name), String.Format(GetResource("MissingTrackerID"), name));
					continue;
 				}

				// Each repeat after the first occurrence of an identifier gets its own warning.
				if (knownTrackerIdentifier.Contains(identifier.ToLower()))
				{
					worker_AddWarning(String.Format(GetResource("DoubleTrackerID"), name,identifier), String.Format(GetResource("DoubleTrackerID"), name, identifier));

				}
				else
					knownTrackerIdentifier.Add(identifier.ToLower());
			}

			// The texts are filled only now, when the full count is known; they name the first
			// tracker in the list.
			foreach(var tmp in knownTracker.Values)
            {
				if(tmp is TrackerErrorResult)
                {
					var tmp2 = tmp as TrackerErrorResult;
					tmp2.Error = String.Format(GetResource("DoubleTrackerName"), tmp2.TrackerList.Count, tmp2.TrackerList[0].Name);
					tmp2.ErrorLong = String.Format(GetResource("DoubleTrackerName"), tmp2.TrackerList.Count, tmp2.TrackerList[0].Name);
					worker_AddTrackerError(tmp2);
				}
            }

			if (anonymous > 0)
            {
				worker_AddWarning(String.Format(GetResource("NoTrackerName"), anonymous), String.Format(GetResource("NoTrackerName"), anonymous));

			}

			var endtimer = DateTime.Now;
			worker_UpdateIC(errors, warnings, endtimer - starttimer, 7);
		}

		/// <summary>
		/// Per-asset tally of tracker stamps outside a location's dates: the count, plus the first
		/// such stamp and its location as a sample.
		/// </summary>
		class TimestampOutOfLimits
        {
			public int num;
			public long assetid;
			public DateTime sample;
			public long locationidsample;
        }

		/// <summary>
		/// Folds the stamp's fields into one double, multiplying each by its own fixed weight and
		/// summing, with the local time in ticks divided by 100000. Example: AssetID 2 alone adds
		/// 2222222.22222. Different stamps can produce the same value, which is why CheckTimestamp
		/// compares the real fields as well. A stamp without an AssetID returns -1.
		/// </summary>
		private double TrackerTimestampPattern(TrackerTimestamp stamp)
        {
			if (stamp.AssetID == null)
				return -1;


			double ret = (double)stamp.AssetID * 1111111.11111;

            if (stamp.Amount != null)
            {
				ret += ((double)stamp.Amount * 999999.99999);
            }
            if (stamp.Relation != null)
            {
				ret += ((double)stamp.Relation * 88888.88888);
            }
			ret += (double)stamp.Longitude * 7777.77777;
			ret += (double)stamp.Latitude * 666.66666;
			ret += (double)stamp.Status * 55.55555;
			ret += (double)stamp.TrackerID * 4.44444;

            if (stamp.LocationID != null)
            {
				ret += (double)stamp.LocationID * Math.PI;
			}

            ret += stamp.Attributes.Count * Math.E;


			ret += stamp.Documents.Count * 1d / 3d;
			ret += (double)stamp.Elevation * 1d / 7d;

			ret += stamp.TimestampLocal.Ticks / 100000d;

			return ret;
        }

		

		/// <summary>
		/// Pages through all tracker timestamps and flags duplicate stamps and stamps dated well
		/// before their asset was created. It tallies stamps outside a location's dates per asset
		/// and, with dispo licensed, stamps at places the asset's plan does not show. The per-asset
		/// tallies are reported after all pages are read.
		/// </summary>
		private void CheckTimestamp()
		{
			var starttimer = DateTime.Now;
			errors = 0;
			warnings = 0;

			UniqueList.Clear();

			List<TrackerTimestamp> timestamps = new List<TrackerTimestamp>();
			// Pages of 10000: the first request starts at 0, the next at 10000, and so on, until a
			// null or empty page ends the loop.
			int start = 0;
			int max = 10000;

			bool isDone = false;

			var tooEarly = new Dictionary<long, TimestampOutOfLimits>();
			var tooLate = new Dictionary<long, TimestampOutOfLimits>();

			// One day, the tolerance on both sides of a location's start and end dates.
			var dayTolerance = new TimeSpan(1, 0, 0, 0, 0);
            do
			{
				timestamps = Model.Instance.Client.GetTrackerTimestamps(null, null, null, null, null, new SelectLimit(start, max));
				start += max;
                if (timestamps == null)
				{
					isDone = true;
					break;
				}
				if(timestamps.Count == 0)
                {
					isDone = true;
					break;
				}

				foreach (var stamp in timestamps)
                {

					

					if (stamp.Asset != null)
					{
						double pattern = TrackerTimestampPattern(stamp);
						// Equal pattern values count as a duplicate only if Timestamp and
						// LocationID also match; otherwise the new stamp is neither stored nor
						// reported.
						if (UniqueList.ContainsKey(pattern))
						{
							var tmp = UniqueList[pattern];

							if(stamp.Timestamp == tmp.Timestamp && stamp.LocationID==tmp.LocationID)
								worker_AddAssetError(String.Format(GetResource("timestampDuplette"),stamp.Asset.ErpID,stamp.Asset.Name,stamp.TimestampLocal),null,false,"",(long)stamp.AssetID);

						}
						else
							UniqueList.Add(pattern,stamp);

						// Warns when the asset was created more than seven days after the stamp's
						// local time.
						if(stamp.Asset.CreatedAtLocal > stamp.TimestampLocal.AddDays(7))
						{
							var asset = stamp.Asset;
							worker_AddAssetWarning(String.Format(GetResource("TrackingBevoreAsset"),asset.ErpID,asset.Name,asset.CreatedAtLocal,stamp.TimestampLocal),null,asset.AssetID);
						}
						
					}


					if(stamp.LocationID != null)
                    {
						if(stamp.AssetID != null)
                        {
							var location = stamp.Location;
							if (location != null)
							{
								long atid = (long)stamp.AssetID;
								long locid = location.LocationID;
								DateTime timestampLocal = stamp.TimestampLocal;
								if(location.EndDateLocal != null)
								{
									// Stamps more than a day after the location's end are counted
									// per asset in tooLate, keeping the first one as a sample.
									if(timestampLocal > location.EndDateLocal + dayTolerance)
									{
										if(!tooLate.ContainsKey(atid))
										{
											var newitem = new TimestampOutOfLimits();
											newitem.num=1;
											newitem.sample=timestampLocal;
											newitem.locationidsample = locid;
											newitem.assetid = atid;
											tooLate.Add(atid,newitem);
										}
										else
											tooLate[atid].num++;

									}
								}

								if(location.StartDateLocal != null)
								{
									// Stamps more than a day before the location's start go into
									// tooEarly.
									if(timestampLocal < location.StartDateLocal - dayTolerance)
									{
										if(!tooEarly.ContainsKey(atid))
										{
											var newitem = new TimestampOutOfLimits();
											newitem.num=1;
											newitem.sample=timestampLocal;
											newitem.locationidsample = locid;
											newitem.assetid = atid;
											tooEarly.Add(atid,newitem);
										}
										else
											tooEarly[atid].num++;

									}
								}

								// With dispo licensed, WasThere is asked about this location over
								// a window of one day on both sides of the stamp. When it answers
								// false, getHit at the stamp time supplies the planned location,
								// and the warning names it when there is one.
								if(Model.Instance.Client.License.DispoEnabled)
								{
									var asset = Model.Instance.GetAsset(atid);
									if(asset != null)
									{
										if(asset.SpanList != null)
										{
											if(!asset.SpanList.WasThere(locid,timestampLocal-dayTolerance,timestampLocal+dayTolerance))
											{
												var h = asset.SpanList.getHit(timestampLocal);
												if(h != null && h.location != null)
													worker_AddAssetWarning(String.Format(GetResource("NotPlannedThere"),asset.ErpID,asset.Name,timestampLocal,location.Name,h.location.Name),null,atid);
												else
													worker_AddAssetWarning(String.Format(GetResource("NotPlanned"),asset.ErpID,asset.Name,timestampLocal,location.Name),null,atid);
											}
										}
									}
								}

							}
						}
                    }

				}



			} while (!isDone);


			// A single stamp is reported with its own time. Several are reported as a count with
			// the first one as the sample. Assets or locations that can no longer be found are
			// skipped silently.
			foreach(var tmp in tooEarly.Values)
            {
                var asset = Model.Instance.GetAsset(tmp.assetid);
				var location = Model.Instance.GetLocation(tmp.locationidsample);
				if(asset != null && location!=null)
				{
					if(tmp.num == 1)							
						worker_AddAssetWarning(String.Format(GetResource("OneTooEarly"),asset.ErpID,asset.Name,tmp.sample,location.Name,location.StartDateLocal),null,asset.AssetID);
					else
						worker_AddAssetWarning(String.Format(GetResource("TooEarlyT"),asset.ErpID,asset.Name,tmp.num,tmp.sample,location.Name),null,asset.AssetID);
				}
            }

			foreach(var tmp in tooLate.Values)
            {
                var asset = Model.Instance.GetAsset(tmp.assetid);
				var location = Model.Instance.GetLocation(tmp.locationidsample);
				if(asset != null && location!=null)
				{
					if(tmp.num == 1)							
						worker_AddAssetWarning(String.Format(GetResource("OneTooLate"),asset.ErpID,asset.Name,tmp.sample,location.Name,location.StartDateLocal),null,asset.AssetID);
					else
						worker_AddAssetWarning(String.Format(GetResource("TooLateT"),asset.ErpID,asset.Name,tmp.num,tmp.sample,location.Name),null,asset.AssetID);
				}
            }


			var endtimer = DateTime.Now;
			worker_UpdateIC(errors, warnings, endtimer - starttimer, 8);
		}

		/// <summary>
		/// Loads the per-asset span lists once per run; DoCheck sets spans to null so the next run
		/// reloads. Timestamps of assets unknown to the model are dropped.
		/// </summary>
		private void FillSpanList()
        {
			if (spans!=null)
				return;

			spans = new List<TimeLineSpanList>();
			foreach(AssetTimestamps tmp in Model.Instance.Client.GetAssetTimestamps())
            {
				var asset = Model.Instance.GetAsset(tmp.AssetID);
				if(asset != null)
                {
					TimeLineSpanList timestamps = new TimeLineSpanList(asset);
					timestamps.InsertTimestamps(tmp.Timestamps);
					spans.Add(timestamps);
				}
            }
        }

		/// <summary>
		/// Null until FillSpanList has run in the current run.
		/// </summary>
		List<TimeLineSpanList> spans = null;

		/// <summary>
		/// Walks every asset's spans in list order, looking for reserved spans near or past now
		/// whose outbound or return transport is not prepared. The start of each outbound move is
		/// the previous span's location or the default location. Each return goes from the span's
		/// location to the default pickup location.
		/// </summary>
		private void CheckDispo()
		{
			var starttimer = DateTime.Now;
			errors = 0;
			warnings = 0;

			FillSpanList();


			// Example: DaysToPicking 3 and DaysToDelivery 2 give pickupfirst true, so earlyest is
			// startPickup. With equal values pickupfirst is false and earlyest is startDelivery.
			DateTime startPickup = Workdays.global.WorkdaysAfter(DateTime.Now,Model.Instance.Config.DaysToPicking);
			DateTime startDelivery = Workdays.global.WorkdaysAfter(DateTime.Now, Model.Instance.Config.DaysToDelivery);
			bool pickupfirst = Model.Instance.Config.DaysToPicking > Model.Instance.Config.DaysToDelivery;
			DateTime earlyest = pickupfirst ? startPickup : startDelivery;


			DateTime startOfTday = Workdays.global.StartOfDay(DateTime.Now);

			var defaultid = Model.Instance.Config.DefaultLocationID;
			
		

			foreach(var list in spans)
            {
				// Location of the last span handled for this asset. Any continue in the loop skips
				// the update at its end, so spans filtered out or stopped early leave it
				// unchanged.
				long previousLocID = 0;
				foreach(var span in list.getList())
                {

					// A span without a location is an error with an action that opens it in the
					// timeline.
					if(span.location == null)
                    {
                        worker_AddError(String.Format(GetResource("ReservationNoLoc"), span.asset.Name, span.asset.ErpID, span.from.ToShortDateString(), span.until.ToShortDateString()),
                            String.Format(GetResource("ReservationNoLoc"), span.asset.Name, span.asset.ErpID, span.from, span.until), false, null, () => {
                                Model.Instance.ShowTimelineSpan(span);
                            });
                        continue;
                    }

					// Only fixed-reserved, reserved and released spans are checked.
					if (span.spantype.typeid != TimeLineSpan.TimeLineSpanTypes.TLST_FixReserved && span.spantype.typeid != TimeLineSpan.TimeLineSpanTypes.TLST_Reserved && span.spantype.typeid != TimeLineSpan.TimeLineSpanTypes.TLST_Released)
						continue;

					// Spans starting after earlyest are outside the look-ahead and ignored.
					if (span.from > earlyest)
						continue;

					// A span that ended before today's start is reported as an open reservation
					// and not checked further.
					if (span.until < startOfTday)
                    {
                        worker_AddAssetWarning(String.Format(GetResource("OpenReservation"), span.asset.Name, span.from.ToShortDateString(), span.until.ToShortDateString(), span.location?.Name), 
                            String.Format(GetResource("OpenReservation2"), span.asset.Name, span.asset.ErpID, span.from, span.until, span.location?.Name), span.asset.AssetID);
                        continue;
                    }

                    // Outbound leg. Processing states are compared as ints, so this relies on the
                    // enum's order: every state below TLSPS_DeliveryConfirmed still needs
                    // checking.
                    if (span.from <= earlyest && span.ProcessingState < (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_DeliveryConfirmed)
					{
						var start = previousLocID;

                        if (start == 0 && defaultid != null)
							start = (long)defaultid;
						if (start == 0)
                        {
                            worker_AddError(String.Format(GetResource("NoStartLoc"), span.asset.Name, span.from.ToShortDateString(), span.until.ToShortDateString()), String.Format(GetResource("NoStartLoc"), span.asset.Name, span.asset.ErpID, span.from, span.until), false, "", () => {
                                Model.Instance.ShowTimelineSpan(span);
                            });
                            continue;
                        }
                        else
                        {
							long destination=0;
							if (span.LocationID != null)
								destination = (long)span.LocationID;
							if (destination == 0 && defaultid != null)
								destination = (long)defaultid;


                            if (destination == 0)
                            {

                                worker_AddError(String.Format(GetResource("MissingDestination"), span.asset.Name, span.from.ToShortDateString(), span.until.ToShortDateString()), 
                                    String.Format(GetResource("MissingDestination"), span.asset.Name, span.asset.ErpID, span.from, span.until), false, "", () => {
                                        Model.Instance.ShowTimelineSpan(span);
                                    });
                                continue;
                            }

							// The same start and destination means no transport, so nothing is
							// reported.
							if (start == destination)
								continue;

							// The picking warning only applies when picking comes first, and only
							// for spans starting before startPickup.
							if(pickupfirst)
                            {
								if (span.from < startPickup)
								{
									worker_AddWarning(String.Format(GetResource("MissingCommission"),span.asset.Name,span.from.ToShortDateString(),span.until.ToShortDateString(),span.location.Name),
										String.Format(GetResource("MissingCommission"),span.asset.Name,span.asset.ErpID,span.from,span.until,span.location.Name));
								}									
							}


							// A delivery note is still expected when the state is below
							// TLSPS_DeliveryPrepared and the span starts before startDelivery.
							if(span.ProcessingState < (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_DeliveryPrepared && span.from < startDelivery)
                            {
                                worker_AddWarning(String.Format(GetResource("MissingDelivNote"), span.asset.Name, span.from.ToShortDateString(), span.until.ToShortDateString(), span.location.Name), String.Format(GetResource("MissingDelivNote2"), span.asset.Name, span.asset.ErpID, span.from, span.until, span.location.Name));
                            }


                        }



                    }

					// Return leg, for spans ending before earlyest whose state is below
					// TLSPS_EndTransportPrepared.
					if(span.until < earlyest && span.ProcessingState < (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_EndTransportPrepared)
                    {
						long start = 0;
						if (span.LocationID != null)
							start = (long)span.LocationID;

						if (start == 0 && defaultid != null)
							start = (long)defaultid;

						if (start == 0)
						{
							worker_AddError(String.Format(GetResource("NoInitLoc"), span.asset.Name, span.from.ToShortDateString(), span.until.ToShortDateString()), String.Format(GetResource("NoInitLoc2"), span.asset.Name, span.asset.ErpID, span.from, span.until), false, "", () => {
								Model.Instance.ShowTimelineSpan(span);
							});
							continue;
						}
                        else
                        {

							long destination = 0;
							// Only a configured, non-zero DefaultPickupLocationID serves as
							// destination; otherwise the span is an error.
							if (Model.Instance.Config.DefaultPickupLocationID != null && Model.Instance.Config.DefaultPickupLocationID != 0)
								destination = (long)Model.Instance.Config.DefaultPickupLocationID;

							if (destination == 0)
							{
								worker_AddError(String.Format(GetResource("MissingDestinationRes"), span.asset.Name, span.from.ToShortDateString(), span.until.ToShortDateString()), String.Format(GetResource("MissingDestinationRes2"), span.asset.Name, span.asset.ErpID, span.from, span.until), false, "", () => {
									Model.Instance.ShowTimelineSpan(span);
								});
								continue;
							}

							if (start == destination)
								continue;

							// With ImmediatePickup the return starts PickupAfter days after the
							// start of the day of until; for example, PickupAfter 2 gives two days
							// later. Without it, the return starts at that day start, or at the
							// start location's EndDate when one is set.
							var starttmp = Workdays.global.StartOfDay(span.until);
							var startTransferback = starttmp.AddDays(Model.Instance.Config.PickupAfter);
							if (!Model.Instance.Config.ImmediatePickup)
							{
								startTransferback = starttmp;
								var loca = Model.Instance.GetLocation(start);
                                if (loca != null)
                                {
									if (loca.EndDate != null)
										startTransferback = (DateTime)loca.EndDate;
                                }
							}


							var nextspan = span.list.getNext(starttmp);

							// Nothing is reported when no span follows, or when the next span
							// starts on or before startTransferback.
							if (nextspan == null || nextspan.from <= startTransferback)
								continue;

							if(pickupfirst)
                            {
                                if (startTransferback < startPickup)
								{
									worker_AddWarning(String.Format(GetResource("NoCommCreated"), span.asset.Name, span.from.ToShortDateString(), span.until.ToShortDateString(), span.location.Name),
										String.Format(GetResource("NoCommCreated2"), span.asset.Name, span.asset.ErpID, span.from, span.until, span.location.Name));

								}
							}

                            if (span.ProcessingState < (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_DeliveryPrepared && startTransferback < startDelivery)
                            {
                                worker_AddWarning(String.Format(GetResource("NotCreatedDelNote"), span.asset.Name, span.from.ToShortDateString(), span.until.ToShortDateString(), span.location.Name), String.Format(GetResource("NotCreatedDelNote2"), span.asset.Name, span.asset.ErpID, span.from, span.until, span.location.Name));

                            }



						}


					}



					// Only spans with a LocationID update the start location for the next span.
					if (span.LocationID != null)
						previousLocID = (long)span.LocationID;
						
                }


            }



			var endtimer = DateTime.Now;
			worker_UpdateIC(errors, warnings, endtimer - starttimer, 5);

		}

		/// <summary>
		/// Checks every span that ends today or later: it must have a location, and must lie within
		/// that location's start and end dates at day granularity. Each error carries an action
		/// that opens the span in the timeline.
		/// </summary>
		private void LocationXSpan()
        {
			FillSpanList();

			DateTime startOfTday = Workdays.global.StartOfDay(DateTime.Now);
			// The timer starts after FillSpanList, so the reported duration covers only the scan.
			var starttimer = DateTime.Now;
			errors = 0;
			warnings = 0;

			foreach(var list in spans)
            {
				foreach(var span in list.getList())
                {
					// Spans that ended before today's start are not checked.
					if(span.until >= startOfTday)
                    {
						if(span.LocationID == null)
                        {
							worker_AddError(String.Format(GetResource("MissingLocation"),span.asset.Name,span.from.Date.ToShortDateString(),span.until.ToShortDateString()),String.Format(GetResource("MissingLocation2"),span.asset.Name,span.asset.ErpID,span.from,span.until),false,"",()=> {
								Model.Instance.ShowTimelineSpan(span);
							});
                        }
						else
                        {
							if (span.location.StartDate != null)
							{
								// Only the date part of the location's start is used, so a span
								// starting that same day at any time passes.
								if (span.from < span.location.StartDate.Value.Date)
								{
									worker_AddError(String.Format(GetResource("TooEarly"), span.asset.Name, span.location.Name, span.from.Date.ToShortDateString(), span.until.ToShortDateString(), span.location.StartDate.Value.Date.ToShortDateString()), String.Format(GetResource("TooEarly2"), span.asset.Name, span.asset.ErpID, span.location.Name, span.from, span.until, span.location.StartDate), false, "", () => {
										Model.Instance.ShowTimelineSpan(span);
									});
								}
							}



							if (span.location.EndDate != null)
							{
								// The limit is midnight after the end date: with EndDate on day D
								// at 15:00 the limit is day D+1 at 00:00, so a span until day D+1
								// at 08:00 is an error.
								if (span.until > span.location.EndDate.Value.Date.AddDays(1))
								{
									worker_AddError(String.Format(GetResource("TooLate"), span.asset.Name, span.location.Name, span.from.Date.ToShortDateString(), span.until.Date.ToShortDateString(), span.location.EndDate.Value.Date.ToShortDateString()), String.Format(GetResource("TooLate2"), span.asset.Name, span.asset.ErpID, span.location.Name, span.from, span.until, span.location.EndDate), false, "", () => {
										Model.Instance.ShowTimelineSpan(span);
									});
								}
							}




						}

					}
                }
            }

			var endtimer = DateTime.Now;
			worker_UpdateIC(errors, warnings, endtimer - starttimer, 9);
		}





	}
}
