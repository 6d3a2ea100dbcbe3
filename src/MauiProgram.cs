using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using telbevo.Services;
using telbevo.ViewModels;
using telbevo.Views;

namespace telbevo;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
			.ConfigureFonts(fonts =>
			{
				// The second argument is the alias used in styles and FontFamily; renaming it
				// breaks every lookup by that alias.
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				// Icon glyphs are looked up through the "FontIcons" alias.
				fonts.AddFont("FontIcon.ttf", "FontIcons");
			})
			.ConfigureEssentials(essentials =>
			essentials.UseVersionTracking());

        // Registered before RestService, which is the likely consumer of the handler service.
        builder.Services.AddSingleton<IHttpsClientHandlerService, HttpsClientHandlerService>();

        builder.Services.AddSingleton<IRestService, RestService>();

        builder.Services.AddSingleton<IRestService, RestService>();

        // Scoped services resolved from the app's root provider live as long as the app, so these
        // act like singletons unless a scope is created explicitly.
        builder.Services.AddScoped<ICalendarService, CalendarService>();
        builder.Services.AddScoped<IDataService, DataService>();
        builder.Services.AddScoped<IElementService, ElementService>();
        builder.Services.AddScoped<IJsonService, JsonService>();
        builder.Services.AddScoped<IPushService, PushService>();
        builder.Services.AddScoped<IServerQueueService, ServerQueueService>();
        builder.Services.AddScoped<ISwipeViewService, SwipeViewService>();
        builder.Services.AddScoped<IThemeService, ThemeService>();
        builder.Services.AddScoped<ITemplateService, TemplateService>();
        builder.Services.AddScoped<ITemplateVerifyService, TemplateVerifyService>();
        builder.Services.AddScoped<IValidationService, ValidationService>();
        builder.Services.AddScoped<IVanstockService, VanstockService>();

        // Transient
        builder.Services.AddTransient<IComparerService, ComparerService>();
        builder.Services.AddTransient<IFileService, FileService>();

        // Pages are registered together with their view models so each page can receive its view
        // model by constructor injection; the same lifetime keeps a page and its view model paired
        // for as long as the scope lives.
        builder.Services.AddScoped<LoadingPage>();
        builder.Services.AddScoped<LoginPage, LoginViewModel>();
        builder.Services.AddScoped<ForgotPasswordPage, ForgotPasswordViewModel>();
        builder.Services.AddScoped<MainPage, MainPageViewModel>();
        builder.Services.AddScoped<AboutAppPage, AboutAppViewModel>();
        builder.Services.AddScoped<CalendarAddEventPage, CalendarAddEventViewModel>();
        builder.Services.AddScoped<CalendarPage, CalendarViewModel>();
        builder.Services.AddScoped<CreateReportPage, CreateReportViewModel>();
        builder.Services.AddScoped<FileRepositoryPage, FileRepositoryViewModel>();
        builder.Services.AddScoped<ReportPage, ReportViewModel>();
        builder.Services.AddScoped<MediaChangerPage, MediaChangerViewModel>();
        builder.Services.AddScoped<PickerPage, PickerViewModel>();
        builder.Services.AddScoped<ReportSignaturePage, ReportSignatureViewModel>();
        builder.Services.AddScoped<ReportUploadPage, ReportUploadViewModel>();
        builder.Services.AddScoped<ReportVanStockUsagePage, ReportVanStockUsageViewModel>();
        builder.Services.AddScoped<ReportBraberaInspectionPage, ReportBraberaInspectionViewModel>();
        builder.Services.AddScoped<ReportSiteEquipmentPage, ReportSiteEquipmentViewModel>();
        builder.Services.AddScoped<ReportBraberaInspectionEditPage, ReportBraberaInspectionEditViewModel>();
        builder.Services.AddScoped<FullEditorPage, FullEditorViewModel>();
        builder.Services.AddScoped<VanStockPage, VanStockViewModel>();



        // Handler only observes the event; the process still terminates after an unhandled
        // exception, since subscribing does not suppress it.
        AppDomain.CurrentDomain.UnhandledException += (s, args) =>
        {
        };

        return builder.Build();
	}
}
