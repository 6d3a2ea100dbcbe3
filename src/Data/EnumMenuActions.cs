/*
 * Integer action ids carried by menu entries and sent in a MenuMessage when tapped. Main-menu ids
 * run from 1 to 9 and report-menu ids from 21 to 23, so 0 matches none.
 */
namespace telbevo.Data
{
    internal static class EnumMenuActions
    {
        internal const int MainDownloadReports = 1;
        internal const int MainUploadCsoReports = 2;
        internal const int MainUnblockCsoReports = 3;
        internal const int MainCalendar = 4;
        internal const int MainFileRepository = 5;
        internal const int MainVanStock = 6;
        internal const int MainAboutApp = 7;
        internal const int MainSignOut = 8;
        internal const int MainCreateNewReport = 9;
        internal const int ReportSave = 21;
        internal const int ReportSaveExit = 22;
        internal const int ReportExit = 23;
    }
}
