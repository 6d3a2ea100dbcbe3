/*
 * Registers the shell's navigation routes, each tying a slash-separated route string to a page
 * type so Shell navigation can create that page under its parent route.
 */
namespace telbevo;

public partial class AppShell : Shell
{
	public AppShell()
	{
        InitializeComponent();

		Routing.RegisterRoute("LoginPage/ForgotPasswordPage", typeof(Views.ForgotPasswordPage));
		Routing.RegisterRoute("MainPage/AboutAppPage", typeof(Views.AboutAppPage));
		Routing.RegisterRoute("MainPage/CalendarPage", typeof(Views.CalendarPage));
		// The add-event page is nested two levels below MainPage, under the calendar page's route.
		Routing.RegisterRoute("MainPage/CalendarPage/CalendarAddEventPage", typeof(Views.CalendarAddEventPage));
		Routing.RegisterRoute("MainPage/CreateReportPage", typeof(Views.CreateReportPage));
		Routing.RegisterRoute("MainPage/FileRepositoryPage", typeof(Views.FileRepositoryPage));
		Routing.RegisterRoute("MainPage/VanStockPage", typeof(Views.VanStockPage));
		Routing.RegisterRoute("MainPage/ReportUploadPage", typeof(Views.ReportUploadPage));
		Routing.RegisterRoute("ReportPage/MediaChangerPage", typeof(Views.MediaChangerPage));
		Routing.RegisterRoute("ReportPage/PickerPage", typeof(Views.PickerPage));
		Routing.RegisterRoute("ReportPage/ReportSignaturePage", typeof(Views.ReportSignaturePage));
		Routing.RegisterRoute("ReportPage/ReportVanStockUsagePage", typeof(Views.ReportVanStockUsagePage));
		Routing.RegisterRoute("ReportPage/ReportBraberaInspectionPage", typeof(Views.ReportBraberaInspectionPage));
		// Three segments nest the edit page under the inspection page, which itself sits under
		// ReportPage.
		Routing.RegisterRoute("ReportPage/ReportBraberaInspectionPage/ReportBraberaInspectionEditPage", typeof(Views.ReportBraberaInspectionEditPage));
		Routing.RegisterRoute("ReportPage/ReportSiteEquipmentPage", typeof(Views.ReportSiteEquipmentPage));
		// PickerPage is registered twice, directly under ReportPage and under the site equipment
		// page, so it can be reached from either parent route.
		Routing.RegisterRoute("ReportPage/ReportSiteEquipmentPage/PickerPage", typeof(Views.PickerPage));
		Routing.RegisterRoute("ReportPage/FullEditorPage", typeof(Views.FullEditorPage));
    }
}
