/*
 * Shows the CSO reports stored on the device as a tappable, swipe-deletable list, and drives their
 * download, upload and deletion. On the startup build it moves legacy files, processes the server
 * queue, calls the init endpoint and offers any uploadable reports, then fills the list. The init
 * endpoint, the download check and push notifications all pass server entries to
 * SaveDownloadableReports, which merges them into the on-app CSO list that RefreshListViewAsync
 * reads back into ViewModel.List. Tapping an item routes by its state: completed reports go to
 * upload, local ones reopen, and cloud ones are downloaded and converted. Branches that stay on
 * this page call BusyHelper.IsNotBusyNow. Messenger handlers registered in OnNavigatedTo connect
 * menu actions, download checks and resume-time auth checks to these methods.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Mvvm.Messaging;
using telbevo.Converters;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;
using telbevo.Views;

namespace telbevo
{
    public class MainPage : BasePage<MainPageViewModel>
    {
        #region PAGE COMPONENTS

        /// <summary>
        /// Services supplied by the constructor and held for the page's lifetime; the theme service
        /// read by GetMainListStatusIconColor is passed to the base class instead of being stored
        /// here.
        /// </summary>
        private readonly IDataService _dataService;
        private readonly IJsonService _jsonService;
        private readonly IPushService _pushService;
        private readonly IRestService _restService;
        private readonly IServerQueueService _serverQueueService;
        private readonly ISwipeViewService _swipeViewService;
        private readonly IValidationService _validationService;

        private const string sErrorLoadingReport = "Error Loading Report";
        private const string sAccessingReport = "Accessing Report...";
        /// <summary>
        /// Starts with a space because it is appended straight to the item count, so a list of 4
        /// reports shows "4 Reports on Device".
        /// </summary>
        private const string DefaultMainPageLabel = " Reports on Device";
        private const string ERROR_Default = "Unable to save/load report locally, please re-open the app to try again.";
        /// <summary>
        /// Prepended to each report type's ImageUrl in InitAppAsync, so a server value "x.png" is
        /// stored as "rt_x.png"; a null ImageUrl becomes an empty string rather than a bare prefix.
        /// </summary>
        private const string IMAGE_Prefix = "rt_";

        #endregion
        #region PAGE CONSTRUCTOR

        /// <summary>
        /// Only stores the injected services; the theme service goes to the base page, which
        /// exposes it as _themeService.
        /// </summary>
        public MainPage(
            IDataService dataService,
            IJsonService jsonService,
            IPushService pushService,
            IRestService restService,
            IServerQueueService serverQueueService,
            ISwipeViewService swipeViewService,
            IThemeService themeService,
            IValidationService validationService) : base(themeService)
        {
            this._dataService = dataService;
            this._jsonService = jsonService;
            this._pushService = pushService;
            this._restService = restService;
            this._serverQueueService = serverQueueService;
            this._swipeViewService = swipeViewService;
            this._validationService = validationService;
        }

        #endregion
        #region PAGE BUILDER

        /// <summary>
        /// Builds the page in one of two modes: the startup pass runs initialisation first, and a
        /// later pass with Resubmit set only rechecks uploads. Both modes then refresh the list and
        /// lay out the CollectionView.
        /// </summary>
        protected override async Task BuildContentAsync()
        {
            // AppStarting selects the one-time startup work. Every other rebuild skips it and
            // falls through to the Resubmit check.
            if (this.ViewModel.AppStarting)
            {
                await ShowStatusAsync("Initialising...");

                // When the permission check fails, the whole background initialisation is skipped.
                // The van stock note and the list refresh below still run.
                if (await VerifySavePermissionsAsync())
                {
                    // Runs file moves and network calls on a worker thread. It is awaited, so the
                    // list refresh below reads the CSO list only after InitAppAsync has merged any
                    // server entries into it.
                    await Task.Run(async () =>
                    {
                        // The legacy file move runs only on the first launch of the current build;
                        // later launches of the same build go straight to the queue and init
                        // calls.
                        if (VersionTracking.IsFirstLaunchForCurrentBuild)
                        {
                            #region SAVE TO MY DOCUMENTS

                            try
                            {
                                // GetFiles returns only the top-level files of the user profile
                                // folder, so files in its subfolders are never moved.
                                var userDir = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

                                if (userDir.Length > 0)
                                {
                                    var myDocFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                                    if (!Directory.Exists(myDocFolder))
                                    {
                                        Directory.CreateDirectory(myDocFolder);
                                    }

                                    // EndsWith here is case-sensitive, so only the exact
                                    // lower-case extensions ".txt", ".png" and ".jpg" are picked
                                    // up; a file named "photo.JPG" stays where it is.
                                    var legacyFiles = userDir.Where(x => x.EndsWith(".txt") || x.EndsWith(".png") || x.EndsWith(".jpg")).ToArray();
                                    
                                    for (var i = 0; i < legacyFiles.Length; i++)
                                    {
                                        var isMoved = false;

                                        try
                                        {
                                            // File.Copy without overwrite throws when the target
                                            // name already exists in MyDocuments. That leaves
                                            // isMoved false, so the source file is kept.
                                            File.Copy(legacyFiles[i], Path.Combine(myDocFolder, Path.GetFileName(legacyFiles[i])));

                                            isMoved = true;
                                        }
                                        catch
                                        {
                                            // do nothing
                                        }

                                        try
                                        {
                                            // The source is deleted only after a successful copy,
                                            // so a failed copy never loses the file. A failed
                                            // delete leaves two copies.
                                            if (isMoved)
                                            {
                                                File.Delete(legacyFiles[i]);
                                            }
                                        }
                                        catch
                                        {
                                            // do nothing
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // ignore failures
                            }

                            #endregion
                        }

                        // Called with 0 rather than a CSO number, unlike the call in
                        // CollectionViewTapped, which passes the report's CsoNumber.
                        await this._serverQueueService.AddToAndProcessQueueAsync(0);

                        // True only when the device has internet access and the init response was
                        // parsed. On false the upload check below is skipped.
                        var success = await InitAppAsync();

                        if (success)
                        {
                            await ReSubmitAllAsync();
                        }

                        // A pending push token upload is retried on each startup while the flag is
                        // set, using the stored token, or an empty string when none is stored.
                        if (Preferences.Get(Constants.PREF_PushTokenNeedsUploading, false))
                        {
                            await this._pushService.UpdateTokenToServerAsync(Preferences.Get(Constants.PREF_PushToken, string.Empty));
                        }
                    });
                }

                // Read after the background block has finished, so it sees the value InitAppAsync
                // just stored. Offline, the previously stored value is used, and if none was ever
                // stored the default false shows the note.
                if (!Preferences.Get(Constants.PREF_VanStockSetup, false))
                {
                    CallDisplayAlertFromMainThread("Note", "Initial Van Stock has not been set, please visit [Menu > Van Stock] to setup.", "Ok");
                }
            }
            else if (!this.ViewModel.AppStarting && this.ViewModel.Resubmit)
            {
                // A later rebuild with Resubmit set runs only the upload check. The flag is
                // cleared afterwards so further rebuilds do not reopen the upload page.
                await Task.Run(async () =>
                {
                    await ReSubmitAllAsync();

                });

                this.ViewModel.Resubmit = false;
            }

            // Replaces ViewModel.List before the CollectionView is created, so the initializer
            // below picks up the fresh collection.
            await Task.Run(RefreshListViewAsync);

            // The DataTemplate factory runs once per realised item. Its bindings resolve against
            // that item's CsoListView, not against the page view model.
            var cv = new CollectionView
            {
                StyleClass = Constants.CLASS_DefaultSpacing,
                ItemsSource = this.ViewModel.List,
                ItemTemplate = new DataTemplate(() =>
                {
                    // List item details
                    var mainPageCsoIcon = new Label
                    {
                        StyleClass = Constants.CLASS_MainPageCsoIcon
                    };

                    // Icon text and colour come from StatusIcon and CsoIconColor, both computed
                    // per item in RefreshListViewAsync.
                    mainPageCsoIcon.SetBinding(Label.TextProperty, "StatusIcon");
                    mainPageCsoIcon.SetBinding(Label.TextColorProperty, "CsoIconColor");

                    var mainPageCsoDate = new Label
                    {
                        StyleClass = Constants.CLASS_MainPageCsoDate
                    };

                    mainPageCsoDate.SetBinding(Label.TextProperty, "Date");

                    var mainPageTitle = new Label
                    {
                        StyleClass = Constants.CLASS_MainPage
                    };

                    mainPageTitle.SetBinding(Label.TextProperty, "Store");

                    // For Engineer's Additional Notes with a border.
                    var mainPageCsoNote = new Label
                    {
                        StyleClass = Constants.CLASS_MainPageCsoNote
                    };

                    mainPageCsoNote.SetBinding(Label.TextProperty, "AdditionalEngineerNotes");

                    // Add a border
                    var mainPageCsoNoteBorder = new Border
                    {
                        StyleClass = Constants.CLASS_MainPageCsoNote,
                        Content = mainPageCsoNote
                    };

                    // The bordered note is hidden whenever AdditionalEngineerNotes is empty, so
                    // items without notes show only the header grid and the separator.
                    mainPageCsoNoteBorder.SetBinding(Border.IsVisibleProperty, "AdditionalEngineerNotes", converter: new TrueIfStringIsNotEmptyConverter());

                    var listLine = new BoxView
                    {
                        StyleClass = Constants.CLASS_DefaultSpacing
                    };

                    var mainLayout = new Grid
                    {
                        StyleClass = Constants.CLASS_MainPage,
                        Children =
                        {
                            mainPageCsoIcon,
                            mainPageTitle,
                            mainPageCsoDate
                        }
                    };

                    // Each template instance reads CommandTapped, which builds a new Command on
                    // every access, so every item gets its own command object.
                    var tapGestureRecognizer = new TapGestureRecognizer { Command = CommandTapped };

                    // Binding "." passes the item's CsoListView itself as the command parameter,
                    // which is what CollectionViewTapped receives.
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                    var sl = new VerticalStackLayout
                    {
                        Children =
                        {
                            mainLayout,
                            mainPageCsoNoteBorder,
                            listLine
                        },
                        GestureRecognizers =
                        {
                            tapGestureRecognizer
                        }
                    };

                    // The swipe service wraps the item layout with a single delete action bound to
                    // CommandDelete, which ends in OnDeleteAsync.
                    return this._swipeViewService.CreateSingleDeleteSwipeView(sl, CommandDelete);
                })
            };

            // Binding ItemsSource to "List" on the view model lets a later assignment of a new
            // collection to ViewModel.List reach the view, instead of the view keeping the
            // collection set in the initializer.
            cv.SetBinding(ItemsView.ItemsSourceProperty, "List");

            cv.BindingContext = this.ViewModel;

            // Add
            var mainGrid = new Grid();

            mainGrid.Children.Add(cv);

            // The base page's AddContentAsync receives the grid holding the list.
            await AddContentAsync(mainGrid);
        }

        /// <summary>
        /// The title icon opens CreateReportPage with an empty CreateReportViewModel. Taps are
        /// ignored while BusyHelper reports busy.
        /// </summary>
        protected override async Task ExecuteTitleIconTappedAsync()
        {
            if (!BusyHelper.IsBusy())
            {
                await Shell.Current.GoToAsync($"//{nameof(MainPage)}/{nameof(CreateReportPage)}", CreateNavParameters(new CreateReportViewModel(), "model"));
            }
        }

        /// <summary>
        /// Entry point for push notifications: it alerts the user, merges the new server entries
        /// into the on-app list and redraws. CallDisplayAlertFromMainThread lets this run from a
        /// background thread.
        /// </summary>
        internal async Task ProcessPushNotifAsync(CsoListOnAppServer[] downloadableReports)
        {
            CallDisplayAlertFromMainThread("New CSO Assigned", "New Cso(s) will be downloaded.", "Ok");

            SaveDownloadableReports(downloadableReports);

            await RefreshListViewAsync();
        }

        /// <summary>
        /// Rebuilds the visible list from the stored CSO list, sorted by ScheduledVisitDate with
        /// the earliest first, and maps each entry to a CsoListView in the same order.
        /// </summary>
        internal async Task RefreshListViewAsync()
        {
            await ShowStatusAsync("Refreshing...");

            var cso = _dataService.LoadCsoListOnApp().OrderBy(x => x.ScheduledVisitDate).ToArray();
            var csoList = new CsoListView[cso.Length];

            for (var i = 0; i < cso.Length; i++)
            {
                // Date renders as three lines: day and short month, 24-hour time, then short
                // weekday. Store renders as store name, "Cso" with its number, then location.
                csoList[i] = new CsoListView
                {
                    IsCloudReport = cso[i].IsCloudReport,
                    Cso = cso[i].CsoNumber,
                    Date = $"{cso[i].ScheduledVisitDate:dd MMM}\n{cso[i].ScheduledVisitDate:HH:mm}\n{cso[i].ScheduledVisitDate:ddd}",
                    Store = $"{cso[i].StoreName}\nCso {cso[i].CsoNumber}\n{cso[i].StoreLocation}",
                    StatusIcon = cso[i].IsCloudReport ? "\uE909" : (cso[i].IsComplete ? "\uE908" : "\uE912"),
                    IsCompleted = cso[i].IsComplete,
                    CsoIconColor = GetMainListStatusIconColor(cso[i].IsCloudReport, cso[i].IsComplete),
                    ConfirmedCloudAsbestos = cso[i].ConfirmedCloudAsbestos,
                    AdditionalEngineerNotes = cso[i].AdditionalEngineerNotes
                };
            }

            // Assigning a new collection rather than editing the old one is why the CollectionView
            // binds ItemsSource by path.
            this.ViewModel.List = new ObservableCollection<CsoListView>(csoList);

            // Any completed report turns the status into an upload prompt. Otherwise it shows the
            // count, for example "0 Reports on Device" for an empty list.
            if (cso.Any(x => x.IsComplete))
            {
                await UpdateStatusPopupForDismisalAsync("Tap red report(s) to upload.");
            }
            else
            {
                await UpdateStatusPopupForDismisalAsync(this.ViewModel.List.Count.ToString() + DefaultMainPageLabel);
            }
        }

        #endregion
        #region PRIVATE METHODS

        /// <summary>
        /// Merges server entries into the stored CSO list, collects schedule changes, saves the
        /// list and then alerts about each change. An empty input skips the load and save entirely.
        /// </summary>
        private void SaveDownloadableReports(CsoListOnAppServer[] downloadableList)
        {
            var conflictReports = new List<DownloadableReportConflictModel>();

            if (downloadableList.Length > 0)
            {
                var csoOnApp = _dataService.LoadCsoListOnApp();
                // Holds the CSO number of the last entry handled. Only consecutive duplicates are
                // skipped: for input numbers 5, 5, 7 the second 5 is ignored, but for 5, 7, 5 the
                // last 5 is examined again.
                var cso = 0;

                for (var i = 0; i < downloadableList.Length; i++)
                {
                    // To avoid saving duplicates
                    if (cso != downloadableList[i].CsoNumber)
                    {
                        // Checking for the CSO on the app with Any and then taking it with First
                        // means the first stored match decides the outcome when several share a
                        // number.
                        cso = downloadableList[i].CsoNumber;

                        // Check if a report for the specified CSO is already in CsoListOnApp
                        if (csoOnApp.Any(x => x.CsoNumber == downloadableList[i].CsoNumber))
                        {
                            var existingReport = csoOnApp.First(x => x.CsoNumber == downloadableList[i].CsoNumber);

                            // If this is a Cloud Report, check if the Downloadable has changed, then simply replace it
                            if (existingReport.IsCloudReport && !downloadableList[i].IsDownloaded && downloadableList[i].ScheduledVisitDate != existingReport.ScheduledVisitDate)
                            {
                                // Removing the existing entry before adding the new one keeps a
                                // single entry for the CSO, and the new entry takes the new date.
                                csoOnApp.Remove(existingReport);

                                AddDownloadableReportToAppList(csoOnApp, downloadableList[i]);
                                
                                conflictReports.Add(new DownloadableReportConflictModel
                                {
                                    CsoNumber = downloadableList[i].CsoNumber,
                                    NewStartDate = downloadableList[i].ScheduledVisitDate,
                                    IsConflict = false
                                });
                            }
                            // This could be a draft or a complete report, so notify the user.
                            else if (!existingReport.IsCloudReport && !downloadableList[i].IsDownloaded && downloadableList[i].ScheduledVisitDate != existingReport.ScheduledVisitDate)
                            {
                                // A local draft or completed report is left untouched when the
                                // server date changes. Only a conflict notice is recorded, asking
                                // the user to delete or submit it. The same date, or an already
                                // downloaded server entry, changes nothing.
                                conflictReports.Add(new DownloadableReportConflictModel
                                {
                                    CsoNumber = downloadableList[i].CsoNumber,
                                    NewStartDate = downloadableList[i].ScheduledVisitDate,
                                    IsConflict = true
                                });
                            }
                        }
                        else
                        {
                            // A CSO absent from the app is added as a cloud report only when the
                            // server has not marked it downloaded.
                            if (!downloadableList[i].IsDownloaded)
                            {
                                AddDownloadableReportToAppList(csoOnApp, downloadableList[i]);
                            }
                            else
                            {
                                // Resetting to 0 stops a downloaded entry from blocking the next
                                // one: for 5 downloaded followed by 5 not downloaded, the second 5
                                // is still examined and added.
                                cso = 0;
                            }
                        }
                    }
                }

                // The whole list is saved whenever the input was non-empty, even when no entry
                // changed. A failed save shows the generic error but still lets the notices below
                // appear.
                if (!_dataService.SaveCsoListOnAppFile(csoOnApp))
                {
                    CallDisplayAlertFromMainThread("Error", ERROR_Default, "Ok");
                }
            }

            if (conflictReports.Count > 0)
            {
                var title = "Schedule Change Cso ";

                // BeginInvokeOnMainThread queues the alerts and returns at once, so callers
                // continue (for example to refresh the list) while the user works through them.
                // The alerts appear one after another because each DisplayAlert is awaited in
                // turn.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    for (var i = 0; i < conflictReports.Count; i++)
                    {
                        var conflictTitle = conflictReports[i].IsConflict ? "CONFLICT " : string.Empty;
                        var conflictInfo = conflictReports[i].IsConflict ? Environment.NewLine + "A report already exists for that Cso, please delete or submit it to get the new downloadable report. Check your email for more info." : string.Empty;

                        // A conflict for CSO 1234 is titled "CONFLICT Schedule Change Cso 1234".
                        // Its body is "New Scheduled Date:", then on a new line the date as
                        // weekday, day, full month and time, followed by the extra conflict text.
                        await DisplayAlert($"{conflictTitle}{title}{conflictReports[i].CsoNumber}", $"New Scheduled Date:{Environment.NewLine}{conflictReports[i].NewStartDate:ddd, dd MMMM HH:mm}.{conflictInfo}", "Ok");
                    }
                });
            }
        }

        /// <summary>
        /// Builds the stored entry for a new server report. It is always marked as a cloud report
        /// with ReportDate at DateTime.MinValue; CollectionViewTapped later sets ReportDate to
        /// ScheduledVisitDate when an unskilled report is saved locally.
        /// </summary>
        private static void AddDownloadableReportToAppList(List<CsoListOnApp> csoListOnApp, CsoListOnAppServer downloadable)
        {
            csoListOnApp.Add(new CsoListOnApp
            {
                CsoNumber = downloadable.CsoNumber,
                DescriptionOfProblem = downloadable.DescriptionOfProblem,
                EngineerId = downloadable.EngineerId,
                IsCloudReport = true,
                ReportDate = DateTime.MinValue,
                ScheduledVisitDate = downloadable.ScheduledVisitDate,
                StoreName = downloadable.StoreName,
                StoreLocation = downloadable.StoreLocation,
                AdditionalEngineerNotes = downloadable.AdditionalEngineerNotes
            });
        }

        /// <summary>
        /// Routes a tap by the item's state: completed goes to upload, a local report reopens its
        /// saved data, and a cloud report is downloaded first. All of it runs on a worker thread,
        /// and navigation calls hop back to the main thread.
        /// </summary>
        async Task CollectionViewTapped(CsoListView item)
        {
            if (!BusyHelper.IsBusy())
            {
                await ShowStatusAsync(sAccessingReport);

                await Task.Run(async () =>
                {
                    // For a completed item, ReSubmitAllAsync opens the upload page when any report
                    // is uploadable. Busy is cleared right after either way.
                    if (item.IsCompleted)
                    {
                        await ReSubmitAllAsync();

                        BusyHelper.IsNotBusyNow();
                    }
                    else
                    {
                        if (!item.IsCloudReport)
                        {
                            // Local reports are reloaded from the device by CSO number. A null
                            // result shows an error and clears busy without navigating.
                            var r = _dataService.LoadReportV2ByCso(item.Cso);

                            if (r == null)
                            {
                                await ShowStatusAsync(sErrorLoadingReport);

                                CallDisplayAlertFromMainThread("Error", "Unable to load this report.", "Ok");

                                await UpdateStatusPopupForDismisalAsync("");

                                BusyHelper.IsNotBusyNow();
                            }
                            else if (item.ConfirmedCloudAsbestos)
                            {
                                // ConfirmedCloudAsbestos is set by the unskilled download path
                                // further down, so a second tap on such a report goes straight to
                                // ReportPage instead of repeating the download.
                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    await Shell.Current.GoToAsync($"//{nameof(ReportPage)}", CreateNavParameters(new ReportViewModel(this._jsonService, this._validationService) { ReportData = r }, "model"));
                                });
                            }
                            else
                            {
                                // Every other local report reopens in CreateReportPage with its
                                // saved data, passing IsCloud = true just as the download path
                                // does.
                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    await Shell.Current.GoToAsync($"//{nameof(MainPage)}/{nameof(CreateReportPage)}", CreateNavParameters(new CreateReportViewModel { ReportData = r, IsCloud = true }, "model"));
                                });
                            }
                        }
                        else
                        {
                            // Download from Server
                            try
                            {
                                // DownloadReport returns one of three shapes: a response body, the
                                // literal "NotFound" for a 404, or an empty string for any other
                                // failure. The checks below branch on exactly these.
                                var res = await DownloadReport(item.Cso);

                                if (res.Length > 0)
                                {
                                    if (res != "NotFound")
                                    {
                                        #region Convert to local and save

                                        // A body that does not deserialise into CsoReportDownload
                                        // yields null and takes the generic error path below.
                                        var csoDowloaded = this._jsonService.TryDeserializeModel<CsoReportDownload>(res);

                                        if (csoDowloaded != null)
                                        {
                                            // Maps the downloaded report onto the app's
                                            // ReportData. The start moment is also split into a
                                            // date and a time of day for the pickers, and
                                            // CD_DateDate reuses the start moment.
                                            var rd = new ReportData
                                            {
                                                CsoNumber = csoDowloaded.CsoNumber,
                                                CustomerName = csoDowloaded.CustomerName,
                                                CustomerLocation = csoDowloaded.CustomerLocation,
                                                CustomerAddress = csoDowloaded.CustomerAddress,
                                                CustomerEmail = csoDowloaded.CustomerEmail,
                                                ScopeOfWorks = csoDowloaded.ScopeOfWorks,
                                                IsAsbestosPresent = csoDowloaded.IsAsbestosPresent,
                                                ReportType = csoDowloaded.ReportType,
                                                Work_JobStatus = csoDowloaded.Work_JobStatus,
                                                EngineerComments = csoDowloaded.EngineerComments,
                                                DateOfEventsStart = csoDowloaded.DateOfEventsStart,
                                                PickerDateStart = csoDowloaded.DateOfEventsStart.Date,
                                                PickerTimeStart = csoDowloaded.DateOfEventsStart.TimeOfDay,
                                                DateOfEventsEnd = csoDowloaded.DateOfEventsEnd,
                                                EngineerId = csoDowloaded.EngineerId,
                                                RMA_Collections = csoDowloaded.RMA_Collections,
                                                RMA_CSOReferenceNo = csoDowloaded.RMA_CSOReferenceNo,
                                                RMA_Equipment = csoDowloaded.RMA_Equipment,
                                                RMA_SerialNo = csoDowloaded.RMA_SerialNo,
                                                RMA_EquipmentRemoved = csoDowloaded.RMA_Collections ? (csoDowloaded.RMA_EquipmentRemoved ? Constants.BtnIntYes : Constants.BtnIntNo) : 0,
                                                RMA_LocationInStore = csoDowloaded.RMA_LocationInStore,
                                                RMA_PinkLabelCompleted = csoDowloaded.RMA_Collections ? (csoDowloaded.RMA_PinkLabelCompleted ? Constants.BtnIntYes : Constants.BtnIntNo) : 0,
                                                CD_Name = csoDowloaded.CD_Name,
                                                CD_Position = csoDowloaded.CD_Position,
                                                CD_Phone = csoDowloaded.CD_Phone,
                                                CD_HardCopyRequested = csoDowloaded.CD_HardCopyRequested ? Constants.BtnIntYes : Constants.BtnIntNo,
                                                CD_DateDate = csoDowloaded.DateOfEventsStart,
                                                EquipmentType = csoDowloaded.EquipmentType ?? string.Empty,
                                                RequestSiteEquipment = csoDowloaded.RequestSiteEquipment,
                                                SiteEquipments = this._jsonService.TryDeserializeList<SiteEquipmentViewModel>(csoDowloaded.SiteEquipmentJson)
                                            };

                                            // Unskilled reports never request a hard copy. Their
                                            // three scope options are pre-selected by substring
                                            // match: an option is ticked whenever its text appears
                                            // anywhere inside ScopeOfWorks.
                                            if (rd.ReportType == EnumReportTypes.Unskilled)
                                            {
                                                rd.CD_HardCopyRequested = 0;
                                                rd.ScopeOfWorks_Items = new PickerItemViewModel[]
                                                {
                                                    new PickerItemViewModel { Text = Constants.STRING_KitDeinstallation, Selected = rd.ScopeOfWorks.Contains(Constants.STRING_KitDeinstallation) },
                                                    new PickerItemViewModel { Text = Constants.STRING_KitRemoval, Selected = rd.ScopeOfWorks.Contains(Constants.STRING_KitRemoval) },
                                                    new PickerItemViewModel { Text = Constants.STRING_KitDelivery, Selected = rd.ScopeOfWorks.Contains(Constants.STRING_KitDelivery) }
                                                };
                                            }

                                            // The flat equipment fields become one JobDetails
                                            // entry. The pickers for equipment type, fault and
                                            // configuration are then pre-selected by exact text
                                            // match, and a value with no matching item leaves all
                                            // of its items unselected.
                                            if (!string.IsNullOrEmpty(csoDowloaded.EquipmentType))
                                            {
                                                #region This section is used to cover the use of all reportTypes

                                                // Because only one entry is ever added here, the
                                                // JobDetails[0] lookups below always refer to this
                                                // new entry.
                                                rd.JobDetails.Add(new JobDetailsPerEquipmentTypeViewModel
                                                {
                                                    EquipmentType = csoDowloaded.EquipmentType,
                                                    EquipmentMakeAndModel = csoDowloaded.EquipmentMakeAndModel,
                                                    SystemConfiguration = csoDowloaded.SystemConfiguration,
                                                    LocationOfEquipment = csoDowloaded.LocationOfEquipment,
                                                    Works_FaultReported = csoDowloaded.Works_FaultReported
                                                });

                                                if (rd.EquipmentType_Items.Any(x => x.Text == rd.JobDetails[0].EquipmentType))
                                                {
                                                    rd.EquipmentType_Items.First(x => x.Text == rd.JobDetails[0].EquipmentType).Selected = true;
                                                }

                                                if (rd.JobDetails[0].Works_FaultReported_Items.Any(x => x.Text == rd.JobDetails[0].Works_FaultReported))
                                                {
                                                    rd.JobDetails[0].Works_FaultReported_Items.First(x => x.Text == rd.JobDetails[0].Works_FaultReported).Selected = true;
                                                }

                                                if (rd.JobDetails[0].SystemConfiguration_Items.Any(x => x.Text == rd.JobDetails[0].SystemConfiguration))
                                                {
                                                    rd.JobDetails[0].SystemConfiguration_Items.First(x => x.Text == rd.JobDetails[0].SystemConfiguration).Selected = true;
                                                }

                                                #endregion
                                            }

                                            // Store / go
                                            if (rd.ReportType != EnumReportTypes.Unskilled)
                                            {
                                                // Non-unskilled reports open in CreateReportPage
                                                // without anything being saved locally, so the
                                                // stored entry stays a cloud report until that page
                                                // saves it.
                                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                                {
                                                    await Shell.Current.GoToAsync($"//{nameof(MainPage)}/{nameof(CreateReportPage)}", CreateNavParameters(new CreateReportViewModel { ReportData = rd, IsCloud = true }, "model"));
                                                });
                                            }
                                            else
                                            {
                                                // If saving the report file fails, the user is not
                                                // navigated anywhere and may tap again.
                                                if (_dataService.SaveReportCsoFile(rd))
                                                {
                                                    // Update the list on app
                                                    var csoOnApp = _dataService.LoadCsoListOnApp();

                                                    // Only the first stored entry with this CSO number
                                                    // is updated. Clearing IsCloudReport and setting
                                                    // ConfirmedCloudAsbestos makes the next tap take the
                                                    // local branch straight to ReportPage.
                                                    for (var i = 0; i < csoOnApp.Count; i++)
                                                    {
                                                        if (csoOnApp[i].CsoNumber == rd.CsoNumber)
                                                        {
                                                            csoOnApp[i].ConfirmedCloudAsbestos = true;
                                                            // Note. This reportDate will just be used for sending to server, so it doesn't mean the report is completed
                                                            csoOnApp[i].IsCloudReport = false;
                                                            csoOnApp[i].ReportDate = csoOnApp[i].ScheduledVisitDate;
                                                            break;
                                                        }
                                                    }

                                                    // Upload is queued for this CSO and ReportPage
                                                    // opened only after the updated list has been saved.
                                                    // If that save fails, busy is cleared with no
                                                    // navigation, although the report file saved just
                                                    // before stays on the device.
                                                    if (_dataService.SaveCsoListOnAppFile(csoOnApp))
                                                    {
                                                        await this._serverQueueService.AddToAndProcessQueueAsync(rd.CsoNumber);

                                                        await MainThread.InvokeOnMainThreadAsync(async () =>
                                                        {
                                                            await Shell.Current.GoToAsync($"//{nameof(ReportPage)}", CreateNavParameters(new ReportViewModel(this._jsonService, this._validationService) { ReportData = rd }, "model"));
                                                        });
                                                    }
                                                    else { BusyHelper.IsNotBusyNow(); }
                                                }
                                                else { BusyHelper.IsNotBusyNow(); }
                                            }                                            
                                        }
                                        else
                                        {
                                            // A body that is not a report gets the generic error.
                                            CallDisplayAlertFromMainThread("Error", ERROR_Default, "Ok");

                                            BusyHelper.IsNotBusyNow();
                                        }

                                        #endregion
                                    }
                                    else
                                    {
                                        #region Handle no longer downloadable by deleting locally

                                        // A 404 means the server no longer offers this report, so
                                        // its entry is removed from the stored list. If no entry
                                        // has this CSO, nothing is saved or refreshed and only
                                        // busy is cleared.
                                        var csoOnApp = _dataService.LoadCsoListOnApp();
                                        var index = -1;

                                        for (var i = 0; i < csoOnApp.Count; i++)
                                        {
                                            if (csoOnApp[i].CsoNumber == item.Cso)
                                            {
                                                index = i;
                                                break;
                                            }
                                        }

                                        if (index > -1)
                                        {
                                            csoOnApp.RemoveAt(index);

                                            if (_dataService.SaveCsoListOnAppFile(csoOnApp))
                                            {
                                                CallDisplayAlertFromMainThread("Info", "Downloadable Report no longer available from SMS", "Ok");
                                            }
                                            else
                                            {
                                                CallDisplayAlertFromMainThread("Error", ERROR_Default, "Ok");
                                            }

                                            // The list is refreshed even when the save failed, so
                                            // the visible list then reflects the stored file
                                            // rather than the removal.
                                            await RefreshListViewAsync();
                                        }

                                        BusyHelper.IsNotBusyNow();

                                        #endregion
                                    }
                                }
                                else
                                {
                                    // An empty result covers both non-success codes other than 404
                                    // and exceptions inside DownloadReport. A successful response
                                    // with an empty body lands here too.
                                    CallDisplayAlertFromMainThread("Error", ERROR_Default, "Ok");

                                    BusyHelper.IsNotBusyNow();
                                }
                            }
                            catch
                            {
                                // Any exception thrown during conversion, saving or navigation
                                // redraws the list and clears busy without showing an alert.
                                await RefreshListViewAsync();

                                BusyHelper.IsNotBusyNow();
                            }
                        }
                    }

                    // Runs after every branch, including those that have already navigated away.
                    await UpdateStatusPopupForDismisalAsync("");
                });
            }
        }

        /// <summary>
        /// Returns whether any report was uploadable. When some are, it navigates without animation
        /// to ReportUploadPage with the list. It is used both on startup and from the menu and tap
        /// handlers.
        /// </summary>
        public async Task<bool> ReSubmitAllAsync()
        {
            await ShowStatusAsync("Checking Reports...");

            var list = _dataService.GetUploadableReportList();

            if (list.Count == 0)
            {
                await UpdateStatusPopupForDismisalAsync("Nothing to Upload.");
            }
            else
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.GoToAsync($"//{nameof(MainPage)}/{nameof(ReportUploadPage)}", false, CreateNavParameters(new ReportUploadViewModel { ReportList = list }, "model"));
                });
            }

            return list.Count > 0;
        }

        /// <summary>
        /// Asks the server for downloadable reports, merges and redraws when any arrive, and
        /// reports how many were found. That count includes any duplicate entries the merge skips.
        /// </summary>
        private async Task CheckDownloadableReportsAsync()
        {
            await ShowStatusAsync("Checking Server...");

            var csoList = Array.Empty<CsoListOnAppServer>();
            var isNotAuth = false;

            try
            {
                var response = await this._restService.GetResponseAsync("CsoReport/DownloadReportsV6", true);

                if (response.IsSuccessStatusCode)
                {
                    var resp = await response.Content.ReadAsStringAsync();

                    if (resp.Length > 0)
                    {
                        // A malformed body gives whatever TryDeserializeArray returns; only a
                        // non-empty result is merged.
                        csoList = this._jsonService.TryDeserializeArray<CsoListOnAppServer>(resp);
                    }
                }
                else
                {
                    // Only 401 is remembered. Other failures and exceptions simply end with "No
                    // reports to download.", and the reconnect prompt appears after that status.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        isNotAuth = true;
                    }
                }
            }
            catch
            {
                // do nothing
            }

            if (csoList.Length > 0)
            {
                SaveDownloadableReports(csoList);

                await RefreshListViewAsync();

                await UpdateStatusPopupForDismisalAsync($"{csoList.Length} downloadable found.");
            }
            else
            {
                await UpdateStatusPopupForDismisalAsync("No reports to download.");
            }

            if (isNotAuth)
            {
                await ShowNeedToReconnectMessageAsync();
            }
        }

        /// <summary>
        /// The list is redrawn only when UnblockLocalReports reports true; otherwise the status
        /// just says none were blocked.
        /// </summary>
        private async Task UnblockReportsAsync()
        {
            await ShowStatusAsync("Unblocking...");

            if (_dataService.UnblockLocalReports())
            {
                await RefreshListViewAsync();

                await UpdateStatusPopupForDismisalAsync("All reports unblocked.");
            }
            else
            {
                await UpdateStatusPopupForDismisalAsync("No blocked reports found.");
            }
        }

        /// <summary>
        /// Deletes a report after confirmation, then re-queries the server, which can re-add a
        /// not-yet-downloaded entry for the same CSO through SaveDownloadableReports. Busy is
        /// cleared whether the user confirmed or cancelled.
        /// </summary>
        private async Task OnDeleteAsync(CsoListView item)
        {
            if (!BusyHelper.IsBusy())
            {
                if (await DisplayAlert($"Delete CSO {item.Cso}", "Please confirm", "Delete report", "Cancel"))
                {
                    await ShowStatusAsync("Deleting, please wait...");

                    await Task.Run(async () =>
                    {
                        await this._dataService.DeleteAllByCsoAsync(item.Cso, true);

                        // The item is removed from the bound collection on a worker thread, inside
                        // the Task.Run.
                        this.ViewModel.List.Remove(item);

                        await CheckDownloadableReportsAsync();
                    });
                }

                BusyHelper.IsNotBusyNow();
            }
        }

        /// <summary>
        /// Each handler is registered only if not already registered, since
        /// StrongReferenceMessenger throws when the same recipient registers the same message type
        /// twice. The download-check handler is never unregistered in OnNavigatedFrom, so it stays
        /// active while other pages are shown.
        /// </summary>
        protected override void OnNavigatedTo(NavigatedToEventArgs args)
        {
            if (!StrongReferenceMessenger.Default.IsRegistered<CheckDownloadableReportsMessage>(this))
            {
                StrongReferenceMessenger.Default.Register<CheckDownloadableReportsMessage>(this, async (r, m) =>
                {
                    await Task.Run(async () =>
                    {
                        await CheckDownloadableReportsAsync();
                    });
                });
            }

            if (!StrongReferenceMessenger.Default.IsRegistered<MenuMessage>(this))
            {
                StrongReferenceMessenger.Default.Register<MenuMessage>(this, async (r, m) =>
                {
                    // Menu messages are ignored while busy. Otherwise the menu is toggled before
                    // the chosen action runs.
                    if (!BusyHelper.IsBusy())
                    {
                        ToggleMenu(ViewModel.MenuId);

                        switch (m.Value)
                        {
                            case EnumMenuActions.MainCreateNewReport:
                                await Shell.Current.GoToAsync($"//{nameof(MainPage)}/{nameof(CreateReportPage)}", CreateNavParameters(new CreateReportViewModel(), "model"));
                                break;
                            case EnumMenuActions.MainDownloadReports:
                                #region Check for downloadable

                                // The download check runs on a worker thread and busy is cleared
                                // only once it has finished; the upload and unblock cases below
                                // follow the same pattern.
                                await Task.Run(async () =>
                                {
                                    await CheckDownloadableReportsAsync();
                                });

                                BusyHelper.IsNotBusyNow();

                                #endregion
                                break;
                            case EnumMenuActions.MainUploadCsoReports:
                                #region Check for resubmit

                                await Task.Run(async () =>
                                {
                                    await ReSubmitAllAsync();
                                });

                                BusyHelper.IsNotBusyNow();

                                #endregion
                                break;
                            case EnumMenuActions.MainUnblockCsoReports:
                                #region Unblock blocked reports

                                await Task.Run(async () =>
                                {
                                    await UnblockReportsAsync();
                                });

                                BusyHelper.IsNotBusyNow();

                                #endregion
                                break;
                            case EnumMenuActions.MainCalendar:
                                await Shell.Current.GoToAsync($"//{nameof(MainPage)}/{nameof(CalendarPage)}", CreateNavParameters(new CalendarViewModel(), "model"));
                                break;
                            case EnumMenuActions.MainFileRepository:
                                await Shell.Current.GoToAsync($"//{nameof(MainPage)}/{nameof(FileRepositoryPage)}", CreateNavParameters(new FileRepositoryViewModel(), "model"));
                                break;
                            case EnumMenuActions.MainVanStock:
                                await Shell.Current.GoToAsync($"//{nameof(MainPage)}/{nameof(VanStockPage)}", CreateNavParameters(new VanStockViewModel(), "model"));
                                break;
                            case EnumMenuActions.MainAboutApp:
                                await Shell.Current.GoToAsync($"//{nameof(MainPage)}/{nameof(AboutAppPage)}", CreateNavParameters(new AboutAppViewModel(), "model"));
                                break;
                            case EnumMenuActions.MainSignOut:
                                // Signing out resets the stored engineer id to 0 before showing
                                // the login page; ShowNeedToReconnectMessageAsync does the same.
                                Preferences.Set(Constants.PREF_EngineerId, 0);
                                await Shell.Current.GoToAsync($"//{nameof(LoginPage)}", CreateNavParameters(new LoginViewModel(), "model"));
                                break;
                        }
                    }
                });
            }

            if (!StrongReferenceMessenger.Default.IsRegistered<OnResumeMessage>(this))
            {
                StrongReferenceMessenger.Default.Register<OnResumeMessage>(this, async (r, m) =>
                {
                    await CheckAuthAsync();
                });
            }

            base.OnNavigatedTo(args);
        }

        protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
        {
            // Menu and resume handlers stop while other pages are shown and are registered again
            // by OnNavigatedTo on return.
            StrongReferenceMessenger.Default.Unregister<MenuMessage>(this);
            StrongReferenceMessenger.Default.Unregister<OnResumeMessage>(this);

            base.OnNavigatedFrom(args);
        }

        /// <summary>
        /// Only the NetworkAccess.Internet case contacts the server. Any other connectivity state
        /// returns false without an alert, and BuildContentAsync then skips the startup upload
        /// check.
        /// </summary>
        private async Task<bool> InitAppAsync()
        {
            var success = false;

            switch (Connectivity.Current.NetworkAccess)
            {
                case NetworkAccess.Internet:
                    try
                    {
                        var response = await this._restService.GetResponseAsync("CsoReport/InitAppV8", true);
                        // A null body becomes empty, and a body must be longer than one character
                        // to be parsed, so a one-character response counts as failure.
                        var resp = await response.Content.ReadAsStringAsync() ?? string.Empty;

                        if (resp.Length > 1)
                        {
                            var r = this._jsonService.TryDeserializeModel<InitAppResponseModel>(resp);

                            if (r != null)
                            {
                                // Saved first because BuildContentAsync reads this preference
                                // right after initialisation to decide whether to show the van
                                // stock note.
                                Preferences.Set(Constants.PREF_VanStockSetup, r.IsVanStockSetup);

                                // Each part is saved only when non-empty, so an empty array from
                                // the server leaves the previously stored list or file unchanged.
                                if (r.CsoListApp.Length > 0)
                                {
                                    SaveDownloadableReports(r.CsoListApp);
                                }

                                if (r.GlobalList.Length > 0)
                                {
                                    _dataService.SaveSiteEquipmentGlobalFile(r.GlobalList);
                                }

                                if (r.ReportType.Length > 0)
                                {
                                    for (var i = 0; i < r.ReportType.Length; i++)
                                    {
                                        r.ReportType[i].ImageUrl = r.ReportType[i].ImageUrl != null ? IMAGE_Prefix + r.ReportType[i].ImageUrl : string.Empty;
                                    }

                                    _dataService.SaveReportTypeFile(r.ReportType);
                                }

                                // Set only after every save step ran; an exception anywhere in the
                                // block leaves it false and shows the alert below.
                                success = true;
                            }
                        }
                    }
                    catch
                    {
                        // Do nothing
                    }

                    if (!success)
                    {
                        CallDisplayAlertFromMainThread("Error", "Failed to initialise the App properly or network connection unavailable.", "Ok");
                    }
                    break;
            }

            return success;
        }

        /// <summary>
        /// Treats the session as possibly expired once a day has passed since the last token
        /// refresh, then confirms with the server. With no stored time the default is now minus one
        /// day, so now is not earlier than now and no check runs. A refresh 30 hours ago plus 24
        /// hours is 6 hours ago, so the server is asked.
        /// </summary>
        private async Task CheckAuthAsync()
        {
            var now = DateTime.UtcNow;

            var isAuthExpired = Preferences.Get(Constants.PREF_LastRefreshToken, now.AddDays(-1)).AddDays(1) < now;

            // Double check
            if (isAuthExpired)
            {
                // The server answer overrides the local guess, so a session the server still
                // accepts shows no prompt.
                isAuthExpired = !await Task.Run(async () => await this._restService.IsAuthenticatedAsync(true));
            }

            if (isAuthExpired)
            {
                await ShowNeedToReconnectMessageAsync();
            }
        }

        /// <summary>
        /// Runs on the main thread so the dialog can be shown from background callers. Choosing
        /// Reconnect clears the engineer id and opens the login page; the other choice leaves
        /// everything as it was.
        /// </summary>
        private async Task ShowNeedToReconnectMessageAsync()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (await DisplayAlert("Info", "Your session has expired, to regain server connectivity tap [Reconnect]", "Reconnect", "Sign out later"))
                {
                    Preferences.Set(Constants.PREF_EngineerId, 0);
                    await Shell.Current.GoToAsync($"//{nameof(LoginPage)}", CreateNavParameters(new LoginViewModel(), "model"));
                }
            });
        }

        /// <summary>
        /// Returns the raw body on success and the marker "NotFound" on 404. Every other status,
        /// and any exception, returns an empty string, which CollectionViewTapped treats as an
        /// error.
        /// </summary>
        private async Task<string> DownloadReport(int cso)
        {
            var resp = string.Empty;

            try
            {
                var response = await this._restService.GetResponseAsync($"CsoReport/FetchAppReportV6/{cso}", true);

                if (response.IsSuccessStatusCode)
                {
                    resp = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        resp = "NotFound";
                    }
                }
            }
            catch
            {
                // do nothing
            }

            return resp;
        }

        /// <summary>
        /// Cloud reports are blue, completed local ones red and other local ones green, using
        /// lighter shades in the dark theme; the red matches the "Tap red report(s) to upload."
        /// prompt.
        /// </summary>
        private Color GetMainListStatusIconColor(bool isCloud, bool isComplete)
        {
            return isCloud ? (_themeService.IsDarkTheme ? Colors.LightBlue : Colors.DarkBlue) : (isComplete ? (_themeService.IsDarkTheme ? Colors.IndianRed : Colors.DarkRed) : (_themeService.IsDarkTheme ? Colors.LightGreen : Colors.DarkGreen));
        }
        #endregion
        #region PUBLIC COMMANDS

        /// <summary>
        /// Both properties build a new Command on each read, so every list item template receives
        /// its own instance.
        /// </summary>
        public ICommand CommandTapped => new Command<CsoListView>(async x => await CollectionViewTapped(x));

        public ICommand CommandDelete => new Command<CsoListView>(async x => await OnDeleteAsync(x));

        #endregion
    }
}
