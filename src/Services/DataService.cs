/*
 * Keeps per-engineer local data as files in the app's folder: a list of CSO entries, one full
 * report per CSO, the report types and a global site equipment list. Every save serializes a model
 * to JSON through the JSON service and writes it Base64-encoded via SaveJsonFile. Every load goes
 * through LoadJsonFile, which decodes the file and returns an empty string on any failure. File
 * names include the engineer id preference, so each engineer's files are kept apart. List
 * operations load the whole CSO list, change it in memory and write it back in full, and deletion
 * can also notify the server.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading.Tasks;
using telbevo.Data;
using telbevo.Models;
using telbevo.ViewModels;

namespace telbevo.Services
{
    public class DataService : IDataService
    {
        private readonly IJsonService _jsonService;
        private readonly IFileService _fileService;
        private readonly IRestService _restService;

        /// <summary>
        /// File names are built from these parts by the name helpers at the end of the class. The
        /// files hold Base64 text despite the .txt extension.
        /// </summary>
        const string fileExt = ".txt";
        const string fileBaseReport = "basereport";
        const string fileCsoListApp = "csolistapp";
        const string fileReportType = "reporttypes";
        const string fileSiteEquGlobal = "siteequglobal";

        const string STRING_Underscore = "_";

        public DataService(IJsonService jsonService, IFileService fileService, IRestService restService)
        {
            _jsonService = jsonService;
            _fileService = fileService;
            _restService = restService;
        }

        #region Main CsoListOnApp Methods

        /// <summary>
        /// Sets IsComplete on the first entry with this CSO number and rewrites the list. It
        /// returns false when no entry matches, in which case nothing is written, or when the save
        /// fails.
        /// </summary>
        public bool MarkReportAsReady(int cso)
        {
            bool isCSO = false;
            List<CsoListOnApp> list = LoadCsoListOnApp();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].CsoNumber == cso)
                {
                    list[i].IsComplete = true;
                    isCSO = true;
                    break;
                }
            }

            if (isCSO && SaveCsoListOnAppFile(list))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the first entry with the report's CSO number in place, or appends a new one from
        /// CreateNewCsoOverview, then rewrites the whole list. An existing entry keeps its
        /// EngineerId and ScheduledVisitDate, while a new entry takes them from the report.
        /// </summary>
        public bool AddReportToCsoAppList(ReportData reportData, bool isComplete = false)
        {
            List<CsoListOnApp> list = LoadCsoListOnApp();
            bool isUpdated = false;
            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].CsoNumber == reportData.CsoNumber)
                    {
                        list[i].IsCloudReport = false;
                        list[i].IsComplete = isComplete;
                        list[i].DescriptionOfProblem = reportData.ScopeOfWorks;
                        list[i].ConfirmedCloudAsbestos = true;
                        list[i].IsUploaded = false;
                        // The report date is taken from CD_DateDate, as for a new entry.
                        list[i].ReportDate = reportData.CD_DateDate;
                        list[i].StoreName = reportData.CustomerName;
                        list[i].StoreLocation = reportData.CustomerLocation;
                        isUpdated = true;
                        break;
                    }
                }
            }

            if (!isUpdated)
            {
                list.Add(CreateNewCsoOverview(reportData, isComplete));
            }

            return SaveCsoListOnAppFile(list);
        }

        public bool SaveCsoListOnAppFile(List<CsoListOnApp> model)
        {
            string jsonStr = _jsonService.TrySerializeModel(model, string.Empty);
            string filename = GetCsoListAppName;

            return SaveJsonFile(jsonStr, filename);
        }
        
        /// <summary>
        /// Returns an empty list when the file is missing, empty or unreadable. The result is
        /// sorted by ScheduledVisitDate, so indexes into it follow that order, and a later save
        /// writes the list back sorted.
        /// </summary>
        public List<CsoListOnApp> LoadCsoListOnApp()
        {
            string filename = GetCsoListAppName;
            string modelStr = LoadJsonFile(filename);
            List<CsoListOnApp> list = new List<CsoListOnApp>();
            if (modelStr.Length > 0)
            {
                list = _jsonService.TryDeserializeList<CsoListOnApp>(modelStr);
                if (list.Count > 0)
                {
                    list = list.OrderBy(x => x.ScheduledVisitDate).ToList();
                }
            }

            return list;
        }

        #endregion

        /// <summary>
        /// Keeps the scheduled-date order from LoadCsoListOnApp. An entry becomes complete through
        /// MarkReportAsReady, or through AddReportToCsoAppList with isComplete set to true.
        /// </summary>
        public List<CsoListOnApp> GetUploadableReportList()
        {
            List<CsoListOnApp> list = new List<CsoListOnApp>();
            List<CsoListOnApp> csoList = LoadCsoListOnApp();
            for (int i = 0; i < csoList.Count; i++)
            {
                if (csoList[i].IsComplete)
                {
                    list.Add(csoList[i]);
                }
            }
            return list;
        }

        #region Cso Report V2

        /// <summary>
        /// Uses the current engineer id in the file name. A missing or unreadable file gives an
        /// empty string, which is passed on to the deserializer.
        /// </summary>
        public ReportData LoadReportV2ByCso(int cso)
        {
            string filename = GetFullReportName(cso);
            string jsonStr = LoadJsonFile(filename);

            return _jsonService.TryDeserializeModel<ReportData>(jsonStr);
        }

        public bool SaveReportCsoFile(ReportData report)
        {
            string jsonStr = _jsonService.TrySerializeModel(report, string.Empty);
            string filename = GetFullReportName(report.CsoNumber);

            return SaveJsonFile(jsonStr, filename);
        }

        #endregion

        /// <summary>
        /// Scans the whole list without stopping early, and returns true if at least one entry has
        /// this CSO number.
        /// </summary>
        public bool CheckIfCsoExists(int cso)
        {
            List<CsoListOnApp> list = LoadCsoListOnApp();
            bool isExist = false;

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].CsoNumber == cso)
                {
                    isExist = true;
                }
            }

            return isExist;
        }

        public SiteEquipmentGlobalListForAppModel[] LoadSiteEquipmentGlobalList()
        {
            string json = LoadJsonFile(GetSiteEquipmentGlobalFileName);
            SiteEquipmentGlobalListForAppModel[] models = _jsonService.TryDeserializeArray<SiteEquipmentGlobalListForAppModel>(json);

            return models;
        }

        public bool SaveSiteEquipmentGlobalFile(SiteEquipmentGlobalListForAppModel[] list)
        {
            string jsonStr = _jsonService.TrySerializeModel(list, string.Empty);
            string filename = GetSiteEquipmentGlobalFileName;

            return SaveJsonFile(jsonStr, filename);
        }

        #region Delete Methods

        /// <summary>
        /// Without the manual flag, the result only says whether a list entry was found. With the
        /// flag and a non-empty request body, the result is replaced by the outcome of the server
        /// call.
        /// </summary>
        public async Task<bool> DeleteAllByCsoAsync(int cso, bool isManualDelete)
        {
            bool isSuccess = false;
            DateTime date = DateTime.MinValue;

            List<CsoListOnApp> list =  LoadCsoListOnApp();
            int pos = -1;
            // When several entries share the number, pos and date come from the last one, so only
            // that entry is removed.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].CsoNumber == cso)
                {
                    date = list[i].ScheduledVisitDate;
                    isSuccess = true;
                    pos = i;
                }
            }

            if (isSuccess)
            {
                list.RemoveAt(pos);
            }

            // The list is rewritten even when no entry matched.
            SaveCsoListOnAppFile(list);

            string csoString = $"{cso}{STRING_Underscore}";
          
            string[] filePaths = Directory.GetFiles(_fileService.GetFullPathPersonalFolder);
            for (int i = 0; i < filePaths.Length; i++)
            {
                string filename;

                try
                {
                    filename = Path.GetFileName(filePaths[i]);
                }
                catch
                {
                    continue;
                }

                if (string.IsNullOrEmpty(filename)) { continue; }

                // With CSO 12 and engineer id 7 the prefix is "12_7_". It matches
                // "12_7_basereport.txt" but not "123_7_..." because of the trailing underscore,
                // and it matches any other file that starts with the same prefix.
                string csoCompareString = $"{csoString}{Preferences.Get(Constants.PREF_EngineerId, 0)}{STRING_Underscore}";
                if (filename.StartsWith(csoCompareString))
                {
                    _fileService.DeletePath(filePaths[i]);
                }
            }

            if (isManualDelete)
            {
                // If no entry matched, ScheduledVisitDate is sent as DateTime.MinValue.
                DeleteAppCloudReportModel appDel = new DeleteAppCloudReportModel
                {
                    CsoNumber = cso,
                    ScheduledVisitDate = date
                };
                string bodyRequest = _jsonService.TrySerializeModel(appDel, string.Empty);
                if (bodyRequest.Length > 0)
                {
                    try
                    {
                        HttpResponseMessage response = await _restService.PostResponseAsync("CsoReport/DeleteAppCloudReport/", bodyRequest, true);
                        isSuccess = response.IsSuccessStatusCode;
                    }
                    catch
                    {
                        // A thrown request reports failure, although the local entry and files
                        // have already been removed.
                        isSuccess = false;
                    }
                }
            }

            return isSuccess;
        }

        #endregion

        /// <summary>
        /// The chained assignment also sets isUpdated, so the file is rewritten only when at least
        /// one entry changed. The save result does not affect the return value.
        /// </summary>
        public bool UnblockLocalReports()
        {
            bool isUpdated = false;
            List<CsoListOnApp> list = LoadCsoListOnApp();

            foreach (CsoListOnApp app in list.Where(x => x.IsComplete))
            {
                    app.IsComplete = false;
                    app.ReportAmendedAfterCustSign = isUpdated = true;
            }

            if (isUpdated)
            {
                SaveCsoListOnAppFile(list);
            }

            return isUpdated;
        }

        #region Report Type List File

        public bool SaveReportTypeFile(ReportTypeModel[] arr)
        {
            string jsonStr = _jsonService.TrySerializeModel(arr, string.Empty);
            string filename = GetReportTypeFileName;

            return SaveJsonFile(jsonStr, filename);
        }

        /// <summary>
        /// Reads the file written by SaveReportTypeFile but deserializes it as
        /// ReportTypeListViewModel, so JSON written from ReportTypeModel must map onto that type's
        /// properties.
        /// </summary>
        public ReportTypeListViewModel[] LoadReportTypeList()
        {
            string json = LoadJsonFile(GetReportTypeFileName);
            ReportTypeListViewModel[] arr = _jsonService.TryDeserializeArray<ReportTypeListViewModel>(json);

            return arr;
        }

        #endregion

        #region Generic Utility Methods

        /// <summary>
        /// Returns true only after the write succeeds. An empty JSON string or an empty path writes
        /// nothing and returns false, and any exception from the write is swallowed. An existing
        /// file is overwritten.
        /// </summary>
        private bool SaveJsonFile(string jsonStr, string filename)
        {
            bool isSaved = false;
            if (jsonStr.Length > 0)
            {
                string path = _fileService.GetFullPath(filename);
                if (path.Length > 0)
                {
                    string txt = EncodeIntoBase64(jsonStr);
                    try
                    {
                        File.WriteAllText(path, txt, System.Text.Encoding.UTF8);
                        isSaved = true;
                    }
                    catch
                    {
                    }
                }
            }

            return isSaved;
        }
  
        /// <summary>
        /// Returns an empty string when the path is empty, the file does not exist, the file is
        /// empty, or reading or Base64 decoding throws. A file with malformed Base64 therefore
        /// loads as if it were absent.
        /// </summary>
        private string LoadJsonFile(string filename)
        {
            string text = string.Empty;
            string path = _fileService.GetFullPath(filename);
            if (path.Length > 0)
            {
                if (_fileService.CheckPath(path))
                {
                    try
                    {
                        text = File.ReadAllText(path, System.Text.Encoding.UTF8);
                        if (text.Length > 0)
                        {
                            return DecodeFromBase64(text);
                        }
                    }
                    catch
                    {
                        text = string.Empty;
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// For CSO 1234 and engineer id 42 this gives "1234_42_basereport.txt", and an unset
        /// preference gives engineer id 0. The preference is read on every call, so changing it
        /// switches to another engineer's files.
        /// </summary>
        private static string GetFullReportName(int cso)
        {
            return $"{cso}{STRING_Underscore}{Preferences.Get(Constants.PREF_EngineerId, 0)}{STRING_Underscore}{fileBaseReport}{fileExt}";
        }

        /// <summary>
        /// With engineer id 42 this gives "csolistapp42.txt"; unlike report file names, there is no
        /// underscore before the id.
        /// </summary>
        private static string GetCsoListAppName => $"{fileCsoListApp}{Preferences.Get(Constants.PREF_EngineerId, 0)}{fileExt}";

        private static string GetReportTypeFileName => $"{fileReportType}{Preferences.Get(Constants.PREF_EngineerId, 0)}{fileExt}";

        private static string GetSiteEquipmentGlobalFileName => $"{fileSiteEquGlobal}{Preferences.Get(Constants.PREF_EngineerId, 0)}{fileExt}";

        /// <summary>
        /// DecodeFromBase64 reverses this encoding exactly. LoadJsonFile catches the
        /// FormatException it throws on malformed text.
        /// </summary>
        private static string EncodeIntoBase64(string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(bytes);
        }

        private static string DecodeFromBase64(string encodedText)
        {
            byte[] encodedBytes = Convert.FromBase64String(encodedText);
            return System.Text.Encoding.UTF8.GetString(encodedBytes);
        }

        /// <summary>
        /// IsCloudReport and IsUploaded are not set here, so they keep whatever defaults
        /// CsoListOnApp gives them.
        /// </summary>
        private static CsoListOnApp CreateNewCsoOverview(ReportData reportData, bool isComplete)
        {
            CsoListOnApp model = new CsoListOnApp
            {
                CsoNumber = reportData.CsoNumber,
                EngineerId = reportData.EngineerId,
                DescriptionOfProblem = reportData.ScopeOfWorks,
                IsComplete = isComplete,
                ConfirmedCloudAsbestos = true,
                ReportDate = reportData.CD_DateDate,
                ScheduledVisitDate = reportData.DateOfEventsStart,
                StoreName = reportData.CustomerName,
                StoreLocation = reportData.CustomerLocation
            };

            return model;
        }

        #endregion
    }
}
