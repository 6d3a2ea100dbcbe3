/*
 * Contract for saving and loading report data, mostly keyed by cso number. It covers the on-app
 * report list, full report files, site-equipment global lists and report types. Save, check and
 * unblock calls return a bool, and load calls return the data. Deletion is the only async member.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using telbevo.Models;
using telbevo.ViewModels;

namespace telbevo.Services
{
    public interface IDataService
    {
        bool MarkReportAsReady(int cso);
        bool AddReportToCsoAppList(ReportData reportData, bool isComplete = false);
        bool SaveCsoListOnAppFile(List<CsoListOnApp> model);
        List<CsoListOnApp> LoadCsoListOnApp();
        List<CsoListOnApp> GetUploadableReportList();

        ReportData LoadReportV2ByCso(int cso);
        bool SaveReportCsoFile(ReportData report);
        bool CheckIfCsoExists(int cso);
        SiteEquipmentGlobalListForAppModel[] LoadSiteEquipmentGlobalList();
        bool SaveSiteEquipmentGlobalFile(SiteEquipmentGlobalListForAppModel[] list);
        Task<bool> DeleteAllByCsoAsync(int cso, bool isManualDelete);
        bool UnblockLocalReports();
        bool SaveReportTypeFile(ReportTypeModel[] arr);
        ReportTypeListViewModel[] LoadReportTypeList();
    }
}
