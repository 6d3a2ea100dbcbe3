/*
 * Builds the MAUI application and its service container. It names App as the application class,
 * adds the community toolkit, registers three fonts under aliases and turns on version tracking.
 * It then registers every service and page with its lifetime. The HTTP handler and REST services
 * are singletons, most other services are scoped, comparer and file services are transient, and
 * pages are scoped or transient. Once Build runs, the registrations are fixed.
 */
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
				// The second argument is the alias that controls and styles use to refer to the
				// font file.
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				// Registers the glyph font used for icons, addressed through the "FontIcons"
				// alias.
				fonts.AddFont("FontIcon.ttf", "FontIcons");
			})
			.ConfigureEssentials(essentials =>
			essentials.UseVersionTracking());

        // A singleton is created once and shared by every consumer for the life of the app.
        builder.Services.AddSingleton<IHttpsClientHandlerService, HttpsClientHandlerService>();

        builder.Services.AddSingleton<IRestService, RestService>();

        // Scoped services give one instance per DI scope; consumers resolved in the same scope
        // share that instance and any state it holds.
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

        // Pages are registered alone: each receives its view model through navigation, under the
        // "model" key. Transient gives every navigation a fresh page; MainPage is one page, reused on
        // each return, so its message handlers are registered once.
        builder.Services.AddScoped<LoadingPage>();
        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<ForgotPasswordPage>();
        builder.Services.AddScoped<MainPage>();
        builder.Services.AddTransient<AboutAppPage>();
        builder.Services.AddTransient<CalendarAddEventPage>();
        builder.Services.AddTransient<CalendarPage>();
        builder.Services.AddTransient<CreateReportPage>();
        builder.Services.AddTransient<FileRepositoryPage>();
        builder.Services.AddTransient<ReportPage>();
        builder.Services.AddTransient<MediaChangerPage>();
        builder.Services.AddTransient<PickerPage>();
        builder.Services.AddTransient<ReportSignaturePage>();
        builder.Services.AddTransient<ReportUploadPage>();
        builder.Services.AddTransient<ReportVanStockUsagePage>();
        builder.Services.AddTransient<ReportBraberaInspectionPage>();
        builder.Services.AddTransient<ReportSiteEquipmentPage>();
        builder.Services.AddTransient<ReportBraberaInspectionEditPage>();
        builder.Services.AddTransient<FullEditorPage>();
        builder.Services.AddTransient<VanStockPage>();



        AppDomain.CurrentDomain.UnhandledException += (s, args) =>
        {
        };

        // Build makes the service collection read-only; any registration after this line would
        // have no effect.
        return builder.Build();
	}
}
