/*
 * Startup tests that launch the app through AppUnderTest and inspect it on the device loop. One
 * test resolves every concrete page from the service container and builds every registered Shell
 * route through reflection on Routing, gathering all failures into one list. The other follows the
 * signed-out start: loading page to login, notification channel setup, the forgot-password round
 * trip, and a sleep and resume cycle.
 */
using System.Reflection;
using Phone;

namespace telbevo.Tests;

public class StartTests
{
    [Fact]
    public void Every_page_and_route_resolves_with_its_services()
    {
        var app = AppUnderTest.Start();
        var failures = Phone.Device.Loop.Invoke(() =>
        {
            var services = IPlatformApplication.Current!.Services;
            var pages = typeof(MauiProgram).Assembly.GetTypes().Where(t => typeof(Page).IsAssignableFrom(t) && !t.IsAbstract && t.Namespace?.StartsWith("telbevo") == true && t != typeof(AppShell));
            var routing = typeof(Routing);
            // Reflection with both Public and NonPublic flags reaches the route table whatever the
            // method's visibility.
            var routes = (HashSet<string>)routing.GetMethod("GetRouteKeys", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(null, null)!;
            var create = routing.GetMethod("GetOrCreateContent", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!;
            var failed = new List<string>();
            foreach (var page in pages)
                try { services.GetRequiredService(page); } catch (Exception e) { failed.Add($"{page.Name}: {e.Message}"); }
            foreach (var route in routes)
                try { Assert.NotNull(create.Invoke(null, [route, services])); } catch (Exception e) { failed.Add($"{route}: {e.InnerException?.Message ?? e.Message}"); }
            // A lower bound keeps an empty route table from passing both loops without checking
            // anything.
            Assert.True(routes.Count >= 16, "routes: " + routes.Count);
            return failed;
        });
        Assert.Empty(failures);
        Assert.Empty(app.Session.Errors);
    }

    [Fact]
    public void Start_with_no_one_signed_in_shows_the_login_screen()
    {
        var app = AppUnderTest.Start();

        var screen = app.WaitFor("Forgot Password?");
        // Exactly these two pages, in this order, must have been shown.
        Assert.Equal(["LoadingPage", "LoginPage"], Host.History);
        Assert.Contains("Welcome back", screen);
        Assert.Contains("Username", screen);
        Assert.Contains("Password", screen);
        Assert.Contains("TAG Service App v.1.0", screen);
        var notifications = (Android.App.NotificationManager)Phone.Device.CurrentActivity!.GetSystemService(Android.Content.Context.NotificationService)!;
        Assert.NotNull(notifications.GetNotificationChannel("cso"));
        // Startup must create the channel once, not again on each launch step.
        Assert.Equal(1, notifications.ChannelsCreated);

        app.Tap("Forgot Password?");
        Assert.Contains("Password reset", app.WaitFor("Enter your email for password reset"));
        app.Run("back");
        app.WaitFor("Forgot Password?");

        app.Run("sleep");
        // After resuming, the login screen must still be showing.
        app.Run("resume");
        Assert.Contains("Welcome back", app.Screen);
        Assert.Empty(app.Session.Errors);
    }
}
