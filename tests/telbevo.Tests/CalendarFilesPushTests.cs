/*
 * End-to-end tests that drive the app through AppUnderTest against a BackOfficeUnderTest, and
 * check both what the screen shows and what the back office state holds afterwards. Each test
 * builds its own back office and signs in through ReportTests.SignedIn. The tests then work the
 * calendar, the file repository, the About switch and the push paths. Failures are forced in two
 * ways: by expiring the signed-in token in backOffice.State.Tokens, or by pointing TELBEVO_API_URL
 * at a one-shot answer. In the second case the variable must be set back to backOffice.ApiUrl
 * before the next call that should reach the real back office. Push topics and the token are read
 * through FirebaseMessaging.Instance.
 */
using Firebase.Messaging;

namespace telbevo.Tests;

public class CalendarFilesPushTests
{
    /// <summary>
    /// Renders first so that the date items belong to the page now shown, then treats the first
    /// date item as the start and the second as the end.
    /// </summary>
    static void Dates(AppUnderTest app, DateTime start, DateTime end)
    {
        app.Session.Render();
        var dates = app.Session.Items.Where(i => i.Kind == "date").ToList();
        app.Session.SetDate(dates[0], start);
        app.Session.SetDate(dates[1], end);
    }

    [Fact]
    public void Calendar_shows_entries_adds_days_and_deletes_them_on_the_server()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = ReportTests.SignedIn(backOffice);
        app.Menu("Calendar");
        var screen = app.Screen;
        Assert.Contains("Dec / 16 / Wed [IconJob] Northgate Store", screen);
        Assert.Contains("Alex Morgan 09:00", screen);
        Assert.Contains("Dec / 22 / Tue [IconNote] Training day / AM", screen);
        Assert.True(screen.IndexOf("Dec / 16") < screen.IndexOf("Dec / 22") && screen.IndexOf("Dec / 22") < screen.IndexOf("Dec / 24"));

        app.Tap("Add");
        app.Tap("Holiday");
        // A day the server does not take keeps the page open and says so.
        Dates(app, new DateTime(2026, 12, 31), new DateTime(2026, 12, 31));
        // The value stored under pref4 keys the back office token table, so moving its expiry into
        // the past makes the next save be refused; it is moved forward again before the second
        // save.
        var token = backOffice.State.Tokens[app.Preference("pref4")];
        token.Expires = DateTime.UtcNow.AddMinutes(-1);
        app.Tap("Save");
        Assert.Contains("Couldn't save to the calendar", app.WaitFor("Start date"));
        token.Expires = DateTime.UtcNow.AddHours(1);
        // An end before the start is caught by the app itself, with no call to the server.
        Dates(app, new DateTime(2026, 12, 29), new DateTime(2026, 12, 28));
        app.Tap("Save");
        Assert.Contains("End date can not be before Start date", app.Screen);
        Dates(app, new DateTime(2026, 12, 28), new DateTime(2026, 12, 30));
        app.Tap("Save");
        Assert.Contains("Dec / 29 / Tue [IconHoliday] Holiday", app.Screen);
        var calendar = backOffice.State.Calendar.Single(c => c.EngineerId == 7);
        // Day 24 was already a holiday, and the three-day range adds 28, 29 and 30, so the sorted
        // days are 24, 28, 29 and 30.
        Assert.Equal([24, 28, 29, 30], calendar.Holidays.Select(h => h.HolidayDate.Day).Order());

        app.Tap("Add");
        app.Tap("Note");
        app.Type("Note", "Van service");
        app.Tap("PM");
        Dates(app, new DateTime(2026, 12, 21), new DateTime(2026, 12, 21));
        app.Tap("Save");
        Assert.Contains("Dec / 21 / Mon [IconNote] Van service / PM", app.Screen);
        // Tapping PM is stored on the server note as TimeRef 2, and the note text goes into
        // Location.
        Assert.Contains(calendar.Notes, n => n.Location == "Van service" && n.TimeRef == 2 && n.Date.Day == 21);

        // Each item is deleted by a swipe and then Delete; it must be gone from both the screen
        // and the server calendar, which shows that the removals were sent.
        app.Swipe("Training day");
        app.Tap("Delete");
        app.Swipe("Dec / 24");
        app.Tap("Delete");
        screen = app.Screen;
        Assert.DoesNotContain("Training day", screen);
        Assert.DoesNotContain("Dec / 24", screen);
        Assert.DoesNotContain(calendar.Notes, n => n.Location == "Training day");
        Assert.DoesNotContain(calendar.Holidays, h => h.HolidayDate.Day == 24);
    }

    [Fact]
    public void File_repository_browses_folders_and_opens_downloaded_files()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = ReportTests.SignedIn(backOffice);
        app.Menu("File Repository");
        Assert.Contains("[IconFile] Safety Notes 99 B", app.Screen);

        app.Tap("Manuals");
        var screen = app.Screen;
        Assert.Contains("[IconChevronleft] Manuals", screen);
        Assert.Contains("Deactivator Guide", screen);
        Assert.DoesNotContain("Safety Notes", screen);

        // A download broken off leaves no file to open as cached; the next tap fetches it again.
        var cached = Path.Combine(app.Documents, "repo", "1", "Deactivator Guide.txt");
        // With cut set, the one-shot answer breaks the download off, so the app reports an error
        // and leaves no cached file behind.
        Environment.SetEnvironmentVariable("TELBEVO_API_URL", BackOfficeUnderTest.AnswersOnce(new string('x', 8192), cut: true));
        app.Tap("Deactivator Guide");
        app.WaitFor("Error fetching file");
        Assert.False(File.Exists(cached));
        Environment.SetEnvironmentVariable("TELBEVO_API_URL", backOffice.ApiUrl);

        app.Tap("Deactivator Guide");
        Assert.Contains($"(opened {cached})", app.Screen);
        // The opened file must match, byte for byte, the repository file kept with the test data.
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "repository", "12.txt")), File.ReadAllBytes(cached));

        app.Tap("[IconChevronleft] Manuals");
        app.Tap("Empty");
        screen = app.Screen;
        Assert.Contains("Nothing found.", screen);
        Assert.DoesNotContain("Safety Notes", screen);

        // After leaving the page and coming back, the cached file is still on the device.
        app.Run("back");
        app.Menu("File Repository");
        Assert.True(File.Exists(cached));
    }

    [Fact]
    public void About_switch_follows_the_user_and_signing_in_again_keeps_the_choice()
    {
        using var backOffice = new BackOfficeUnderTest();
        // Before the choice is first stored (a session kept from before), the switch shows on.
        var kept = AppUnderTest.Start(backOffice, SignInTests.Session(backOffice.Token()));
        kept.WaitFor("Jobs Overview");
        kept.Answer("Ok"); // the van stock note
        kept.Menu("About App");
        Assert.Contains("(on)", kept.Screen);
        // No pref10 value is stored, yet the switch shows on, so a missing value reads as on.
        Assert.Null(kept.Preference("pref10"));

        var app = ReportTests.SignedIn(backOffice);
        // Signing in subscribes to the "cso" topic.
        Assert.Equal(["cso"], FirebaseMessaging.Instance.Topics);
        app.Menu("About App");
        var screen = app.Screen;
        Assert.Contains("Service App version 1.0", screen);
        Assert.Contains("Receive Push Notifications of New Reports.", screen);
        // Switching off unsubscribes from every topic and stores "False" under pref10.
        app.TapUnder("Receive Push Notifications", "check");
        Assert.Empty(FirebaseMessaging.Instance.Topics);
        Assert.Equal("False", app.Preference("pref10"));

        app.Run("back");
        app.Menu("Sign Out");
        // Signing out and in again keeps "False" and does not subscribe again.
        app.SignIn(BackOfficeUnderTest.Email, BackOfficeUnderTest.Password);
        app.Answer("Ok"); // the van stock note
        Assert.Equal("False", app.Preference("pref10"));
        Assert.Empty(FirebaseMessaging.Instance.Topics);

        app.Menu("About App");
        app.TapUnder("Receive Push Notifications", "check");
        Assert.Equal(["cso"], FirebaseMessaging.Instance.Topics);
        Assert.Equal("True", app.Preference("pref10"));
    }

    [Fact]
    public void Push_token_goes_up_from_jobs_overview_and_new_jobs_arrive_by_push()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = ReportTests.SignedIn(backOffice);

        // Sign-in posts exactly one push token, for engineer 7 with DeviceOs 1 and the Firebase
        // token; the same token is kept under pref11.
        var token = Assert.Single(backOffice.State.PushTokens);
        Assert.Equal((7, 1, FirebaseMessaging.Instance.Token), (token.EngId, token.DeviceOs, token.Token));
        Assert.Equal(token.Token, app.Preference("pref11"));
        Assert.Equal("False", app.Preference("pref12"));

        // The "csos" data field holds a JSON array as a string; the app asks about the new job and
        // then adds it to the list.
        app.Session.Push("""{"data": {"csos": "[{\"CsoNumber\": 50190, \"EngineerId\": 7, \"ScheduledVisitDate\": \"2026-12-21T10:00:00\", \"StoreName\": \"Pushed Store\", \"StoreLocation\": \"Hull\"}]"}}""");
        Assert.Equal("New CSO Assigned", app.Question.Title);
        app.Answer("Ok");
        Assert.Contains("Pushed Store / Cso 50190", app.Screen);
    }

    [Fact]
    public void The_activity_keeps_a_tapped_notification_and_the_media_permission_answers()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = ReportTests.SignedIn(backOffice);
        // Sign-in asks for the media permissions twice, with request codes 1 and 2, and both
        // answers are kept as "True".
        Assert.Equal([1, 2], Phone.Device.PermissionRequests.Where(p => p.Permissions[0].Contains("MEDIA")).Select(p => p.Code));
        Assert.Equal(("True", "True"), (app.Preference("pref18"), app.Preference("pref19")));

        // With the app asleep, a push that carries a NavigationID stores that value and wakes the
        // host.
        app.Run("sleep");
        app.Session.Push("""{"data": {"NavigationID": "50101"}, "notification": {"title": "New job", "body": "CSO 50101"}}""");

        Assert.Equal("50101", app.Preference("NavigationID"));
        Assert.False(Phone.Host.IsAsleep);
    }
}
