/*
 * Uploads queued service reports to the server one at a time, then shows a per-report summary.
 * BuildContentAsync shows a status label bound to LblInfo and starts StartProcessAsync on a worker
 * task. StartProcessAsync takes the last entry of ReportList and hands it to ProcessAsync.
 * ProcessAsync loads the stored report, turns it into a multipart request of JSON plus media
 * files, posts it and records a one-line outcome in CsoTracker. It then removes that entry and
 * calls StartProcessAsync again. When the list is empty, the summary is shown, other listeners are
 * messaged and the busy flag is cleared, which unlocks the title-icon navigation.
 */
using CommunityToolkit.Mvvm.Messaging;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;
using System.Net.Http.Headers;
using System.Text;
using Result = telbevo.Models.ServerCommunicationModel;

namespace telbevo.Views;

public class ReportUploadPage :
    BasePage<ReportUploadViewModel>
{
    public ReportUploadPage(IDataService dataService, IFileService fileService, IJsonService jsonService, IRestService restService, IThemeService themeService) : base(themeService)
    {
        _dataService = dataService;
        _fileService = fileService;
        _jsonService = jsonService;
        _restService = restService;
    }

    /// <summary>
    /// Builds a scrolling grid with the bound status label and an image, then starts the upload
    /// loop. The loop runs through Task.Run after the content is added, so the page is already on
    /// screen while reports are processed.
    /// </summary>
    protected override async Task BuildContentAsync()
    {
        var title = new Label { StyleClass = CLASS_ReportUpload };
        title.SetBinding(Label.TextProperty, nameof(ViewModel.LblInfo));
        title.BindingContext = ViewModel;

        var bg = new ScrollView { StyleClass = Constants.CLASS_Default };
        var grid = new Grid { StyleClass = CLASS_ReportUpload };
        grid.Children.Add(title);
        grid.Children.Add(new Image() { StyleClass = CLASS_ReportUpload });
        bg.Content = grid;

        await AddContentAsync(bg);
        await Task.Run(StartProcessAsync);
    }

    /// <summary>
    /// The busy flag is cleared only once every queued report has been handled, so the title icon
    /// cannot navigate away during an upload.
    /// </summary>
    protected override async Task ExecuteTitleIconTappedAsync()
    {
        if (!BusyHelper.IsBusy())
        {
            await Shell.Current.GoToAsync("..", CreateNavParameters(new MainPageViewModel(), "model"));
        }
    }

    /// <summary>
    /// Returning false leaves the hardware back press to the platform's default handling.
    /// </summary>
    protected override bool OnBackButtonPressed() { return false; }

    /// <summary>
    /// Processes the queue from its end, so a ReportList of [A, B, C] is uploaded in the order C,
    /// B, A. Each pass through ProcessAsync shortens the list by one and calls back here, which
    /// ends the cycle.
    /// </summary>
    private async Task StartProcessAsync()
    {
        if (ViewModel.ReportList.Count > 0)
        {
            List<CsoListOnApp> reportList = ViewModel.ReportList;
            await ProcessAsync(reportList[reportList.Count - 1]);
        }
        else
        {
            // With an empty queue on entry, no tracker lines exist, so the label reads "Nothing to
            // do". Otherwise it lists one line per report handled.
            if (ViewModel.CsoTracker.Count > 0) { ViewModel.LblInfo = "Summary:" + Environment.NewLine + string.Join(Environment.NewLine, ViewModel.CsoTracker); }
            else { ViewModel.LblInfo = "Nothing to do"; }

            // Sends a CheckDownloadableReportsMessage with an empty payload to registered
            // recipients once the queue is finished.
            StrongReferenceMessenger.Default.Send(new CheckDownloadableReportsMessage(string.Empty));

            await UpdateStatusPopupForDismisalAsync("All Done");

            ViewModel.TitleViewIconVisible = true;
            BusyHelper.IsNotBusyNow();
        }
    }

    /// <summary>
    /// Each failure branch below only sets outcome and falls through to the tracker update. A
    /// report that fails is therefore dropped from the queue for this run rather than retried.
    /// </summary>
    private async Task ProcessAsync(CsoListOnApp reportListItem)
    {
        ViewModel.StatusMessage = "Uploading CSO Report " + reportListItem.CsoNumber.ToString();

        ViewModel.LblInfo = "Processing Worksheet Data...";
        // Holds the outcome appended to the tracker line for this report: the success text or the
        // reason it was not submitted.
        string outcome = string.Empty;
        ReportData? LoadedReport = _dataService.LoadReportV2ByCso(reportListItem.CsoNumber);

        if (LoadedReport is not null)
        {
            // Set to false when building the request or loading a media file throws; later stages
            // check it before running.
            bool next = true;

            // Converts the stored report into the server model. Stored yes/no answers are ints,
            // and each becomes a bool by comparing with Constants.BtnIntYes, so any other value,
            // including unanswered, becomes false. SpecifyKind keeps each date's ticks and only
            // resets Kind to Unspecified.
            var reportApp = new CsoReportServer
            {
                ReportAmendedAfterCustSign = reportListItem.ReportAmendedAfterCustSign,
                ReportAppCreated = LoadedReport.ReportAppCreated,
                CD_DateDate = DateTime.SpecifyKind(LoadedReport.DateOfEventsEnd, DateTimeKind.Unspecified),
                CD_HardCopyRequested = LoadedReport.CD_HardCopyRequested == Constants.BtnIntYes,
                CD_Name = LoadedReport.CD_Name,
                CD_Phone = LoadedReport.CD_Phone,
                CD_Position = LoadedReport.CD_Position,
                CsoNumber = LoadedReport.CsoNumber,
                CustomerAddress = LoadedReport.CustomerAddress,
                CustomerEmail = LoadedReport.CustomerEmail,
                CustomerLocation = LoadedReport.CustomerLocation,
                CustomerName = LoadedReport.CustomerName,
                DateOfEventsEnd = DateTime.SpecifyKind(LoadedReport.DateOfEventsEnd, DateTimeKind.Unspecified),
                DateOfEventsStart = DateTime.SpecifyKind(LoadedReport.DateOfEventsStart, DateTimeKind.Unspecified),
                Prirodex_IsPDFEmailed = LoadedReport.Prirodex_IsPDFEmailed == Constants.BtnIntYes,
                Prirodex_IsPDFForm = LoadedReport.Prirodex_HowRiskAssessmentComplete == Constants.STRING_PdfVersion,
                EngineerComments = LoadedReport.EngineerComments,
                EngineerId = LoadedReport.EngineerId,
                EquipmentType = LoadedReport.EquipmentType,
                IsAsbestosPresent = LoadedReport.IsAsbestosPresent,
                Garderen_FormReason = LoadedReport.Garderen_FormReason,
                ReportType = LoadedReport.ReportType,
                RMA_Collections = LoadedReport.RMA_Collections,
                RMA_CSOReferenceNo = LoadedReport.RMA_CSOReferenceNo,
                RMA_Equipment = LoadedReport.RMA_Equipment,
                RMA_EquipmentRemoved = LoadedReport.RMA_EquipmentRemoved == Constants.BtnIntYes,
                RMA_LocationInStore = LoadedReport.RMA_LocationInStore,
                RMA_PinkLabelCompleted = LoadedReport.RMA_PinkLabelCompleted == Constants.BtnIntYes,
                RMA_SerialNo = LoadedReport.RMA_SerialNo,
                ScopeOfWorks = LoadedReport.ScopeOfWorks,
                Work_JobStatus = LoadedReport.Work_JobStatus,
                Brabera_RxTxFault = LoadedReport.Brabera_RxTxFault == Constants.BtnIntYes,
                AppVersion = $"{VersionTracking.CurrentVersion} - {DeviceInfo.Platform}",
                JobDetails = new List<JobDetailsPerEquipmentTypeModelServer>(),
                MediaItems = new List<MediaItemModelServer>(),
                VanStockData = LoadedReport.VanStockData,
                BraberaInspection = LoadedReport.BraberaInspection,
                SiteEquipments = LoadedReport.SiteEquipments
            };

            // Copies each stored job detail in order, using the same int-to-bool comparison for
            // its yes/no answers.
            for (int i = 0; i < LoadedReport.JobDetails.Count; i++)
            {
                reportApp.JobDetails.Add(new JobDetailsPerEquipmentTypeModelServer
                {
                    DeactivationInstalled = LoadedReport.JobDetails[i].DeactivationInstalled == Constants.BtnIntYes,
                    DeactivationTestedWorking = LoadedReport.JobDetails[i].DeactivationTestedWorking == Constants.BtnIntYes,
                    EquipmentMakeAndModel = LoadedReport.JobDetails[i].EquipmentMakeAndModel,
                    EquipmentType = LoadedReport.JobDetails[i].EquipmentType,
                    HasNewNCFCompleted = LoadedReport.JobDetails[i].HasNewNCFCompleted == Constants.BtnIntYes,
                    HasSettingsBeenChanged = LoadedReport.JobDetails[i].HasSettingsBeenChanged == Constants.BtnIntYes,
                    LocationOfEquipment = LoadedReport.JobDetails[i].LocationOfEquipment,
                    NedapHasFirmwareBeenUpdated = LoadedReport.JobDetails[i].NedapHasFirmwareBeenUpdated == Constants.BtnIntYes,
                    NedapSystemId = LoadedReport.JobDetails[i].NedapSystemId,
                    NumberOfTills = LoadedReport.JobDetails[i].NumberOfTills,
                    SystemConfiguration = LoadedReport.JobDetails[i].SystemConfiguration,
                    SystemNetworkSettings = LoadedReport.JobDetails[i].SystemNetworkSettings,
                    SystemOnline = LoadedReport.JobDetails[i].SystemOnline == Constants.BtnIntYes,
                    SystemTested = LoadedReport.JobDetails[i].SystemTested == Constants.BtnIntYes,
                    SystemVerified = LoadedReport.JobDetails[i].SystemVerified == Constants.BtnIntYes,
                    SystemVerifiedByStoreRep = LoadedReport.JobDetails[i].SystemVerifiedByStoreRep == Constants.BtnIntYes,
                    Works_FaultReported = LoadedReport.JobDetails[i].Works_FaultReported,
                    RFID_HaveOverheadReaders = LoadedReport.JobDetails[i].RFID_HaveOverheadReaders == Constants.BtnIntYes,
                    RFID_NumberLanyardSecured = LoadedReport.JobDetails[i].RFID_NumberLanyardSecured
                });
            }

            // Only the bare file name is sent for each media item. JobDetailsIndex carries the
            // item's MediaIndex so the server can link it to a job detail entry.
            for (int i = 0; i < LoadedReport.MediaList.Count; i++)
            {
                reportApp.MediaItems.Add(new MediaItemModelServer
                {
                    Filename = Path.GetFileName(LoadedReport.MediaList[i].Filename),
                    MediaType = (ReportMediaType)LoadedReport.MediaList[i].MediaType,
                    JobDetailsIndex = LoadedReport.MediaList[i].MediaIndex
                });
            }

            // The report JSON goes in a part named "appData". If TrySerializeModel or building the
            // content throws, the report is abandoned with the MultipartContent outcome.
            MultipartFormDataContent? multipartContent = null;
            try
            {
                multipartContent = new MultipartFormDataContent
                {
                    { new StringContent(_jsonService.TrySerializeModel(reportApp), Encoding.UTF8, "application/json"), "appData" }
                };
            }
            catch { next = false; }

            if (next)
            {
                // Extension-to-MIME table consulted only for video items; keys include the leading
                // dot, as returned by Path.GetExtension.
                Dictionary<string, string> videoContentTypes = new()
                {
                    { ".mp4", "video/mp4" },
                    { ".mov", "video/quicktime" },
                    { ".avi", "video/avi" },
                    { ".mpeg", "video/mpeg" },
                    { ".webm", "video/webm" }
                };

                // Each media file is read fully into memory and added as its own "files" part. Any
                // exception, such as a missing file, abandons the whole report rather than sending
                // it without that item.
                try
                {
                    foreach (MediaItemViewModel item in LoadedReport.MediaList)
                    {
                        // Names are resolved through the file service; a signature's stored full
                        // path stays as it is.
                        var path = _fileService.GetFullPath(item.Filename);
                        string contentType;

                        // Every media type other than Video is labelled as a png or jpeg image;
                        // only the Video branch looks up the video table. An unlisted extension
                        // there falls back to application/octet-stream, and lookups are
                        // case-sensitive, so ".MP4" also falls back.
                        if (item.MediaType != (int)ReportMediaType.Video)
                        {
                            // EndsWith here is case-sensitive, so "photo.PNG" is labelled
                            // image/jpeg.
                            contentType = "image/" + (item.Filename.EndsWith(".png") ? "png" : "jpeg");
                        }
                        else
                        {
                            string extension = Path.GetExtension(item.Filename);
                            if (!videoContentTypes.TryGetValue(extension, out contentType))
                            {
                                // Default to binary content if the extension is not recognized
                                contentType = "application/octet-stream";
                            }
                        }

                        var mediaContent = new ByteArrayContent(File.ReadAllBytes(path));
                        mediaContent.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                        // The non-null assertion holds because this loop only runs when the
                        // multipart content was built successfully. The file name is wrapped in
                        // quotes for the part's filename.
                        multipartContent!.Add(mediaContent, "files", "\"" + Path.GetFileName(path) + "\"");
                    }
                }
                catch { next = false; }
                if (next)
                {
                    ViewModel.LblInfo = "Uploading Media (Signatures/Photos/Video)" + Environment.NewLine + "and Generating PDF Report.";

                    try
                    {
                        // A success status alone does not mean the report was accepted. The body
                        // must deserialize and carry a positive ReportId.
                        var response = await _restService.PostResponseMultiPartAsync("CsoReport/PostReportSubmissionV7/", multipartContent);
                        if (response.IsSuccessStatusCode)
                        {
                            string apiResponse = await response.Content.ReadAsStringAsync();

                            Result? serverResponse = _jsonService.TryDeserializeModel<Result>(apiResponse);

                            if (serverResponse != null)
                            {
                                // Non-empty server Message and Title are shown first; on
                                // acceptance they are then overwritten by the fixed success text.
                                if (serverResponse.Message.Length > 0) { ViewModel.LblInfo = serverResponse.Message; }
                                if (serverResponse.Title.Length > 0) { ViewModel.StatusMessage = serverResponse.Title; }

                                // Only an accepted report has its local data removed by
                                // DeleteAllByCsoAsync; every other outcome leaves the stored
                                // report in place.
                                if (serverResponse.ReportId > 0)
                                {
                                    ViewModel.StatusMessage = "Report Submitted";
                                    ViewModel.LblInfo = $"Successfully submitted cso report {LoadedReport.CsoNumber}";
                                    outcome = "Successfully submitted";
                                    await _dataService.DeleteAllByCsoAsync(LoadedReport.CsoNumber, false);
                                }
                                else { outcome = serverResponse.Message; }
                            }
                            else { outcome = ERROR_GenericServer; }
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            outcome = "Login Expired, signout and in again of the app to re-upload the report.";
                        }
                        else { outcome = response?.ReasonPhrase ?? ERROR_GenericServer; }
                    }
                    catch (Exception ex) { outcome = $"Server Communication Failed, {ex.Message}"; }
                }
                else { outcome = "A media item failed to load, unblock the report and check media items."; }
            }
            else { outcome = "Can't Create MultipartContent, try to unblock the report and resubmit."; }
        }
        else { outcome = "Can't Load, try to unblock the report and resubmit."; }

        // Example tracker line: CSO 12345 accepted gives "12345 : Successfully submitted".
        ViewModel.CsoTracker.Add($"{reportListItem.CsoNumber.ToString()} : {outcome}");
        // Removes the entry just processed, which is the last one because StartProcessAsync always
        // picks the last. This must happen before the next call or the same report would be
        // processed again.
        ViewModel.ReportList.RemoveAt(ViewModel.ReportList.Count - 1);

        // Continues with the next report. Each report adds one nested await, so the chain is as
        // deep as the queue is long.
        await StartProcessAsync();
    }

    private readonly IDataService _dataService;
    private readonly IFileService _fileService;
    private readonly IJsonService _jsonService;
    private readonly IRestService _restService;

    private const string ERROR_GenericServer = "Server/Connect Error";
    private const string URL_Submit = "PostReportSubmissionV7/";

    /// <summary>
    /// Style class shared by the label, grid and image on this page.
    /// </summary>
    private static readonly string[] CLASS_ReportUpload = new string[] { "ReportUpload" };
}
