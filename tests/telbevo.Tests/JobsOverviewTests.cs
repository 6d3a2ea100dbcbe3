/*
 * Tests of the Jobs Overview screen against a BackOfficeUnderTest. They check that sign-in lists
 * the jobs and saves the lists on the device, and that checking for reports merges new jobs.
 * Opening a job fetches it and marks it downloaded on the server. Swipe-delete tells the server,
 * unblocking makes complete reports editable, and uploading sends only complete reports. Most
 * tests change backOffice.State directly between app steps, such as adding a job, dismissing one,
 * expiring the token or seeding a received report, and then read the screen, the device files and
 * the server state.
 */
using BackOffice;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Tests;

public class JobsOverviewTests
{
    /// <summary>
    /// Starts a fresh device and signs in. It then answers the van stock question, which engineer 7
    /// gets because its stock is not set up yet.
    /// </summary>
    static AppUnderTest SignedIn(BackOfficeUnderTest backOffice)
    {
        var app = AppUnderTest.Start(backOffice);
        app.SignIn(BackOfficeUnderTest.Email, BackOfficeUnderTest.Password);
        app.Answer("Ok"); // the van stock note
        return app;
    }

    /// <summary>Puts a finished report on the device, as the report screen leaves one, with a photo.</summary>
    static void PutCompleteReport(AppUnderTest app, int cso)
    {
        // The photo is written under the same name that the media item refers to, so the upload
        // finds the file it must send.
        var photo = $"{cso}_7_photo.jpg";
        File.WriteAllBytes(Path.Combine(app.Documents, photo), [0xFF, 0xD8, 0xFF, 0xD9]);
        app.Use<bool, IDataService>(data =>
        {
            var report = new ReportData { CsoNumber = cso, ReportType = 1, CustomerName = "Store " + cso, ScopeOfWorks = "Maintenance" };
            report.MediaList.Add(new MediaItemViewModel { MediaType = 2, Filename = photo, FilenameThumb = photo, MediaIndex = -1 });
            // The && means the report is only added to the app list if saving its file succeeded.
            return data.SaveReportCsoFile(report) && data.AddReportToCsoAppList(report, true);
        });
    }

    [Fact]
    public void Start_up_after_sign_in_lists_the_jobs_and_keeps_the_lists_on_the_device()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = AppUnderTest.Start(backOffice);
        app.SignIn(BackOfficeUnderTest.Email, BackOfficeUnderTest.Password);

        Assert.Contains("Initial Van Stock has not been set", app.Question.Message);
        app.Answer("Ok");
        var screen = app.Screen;
        // Every store must be found past index 0, and in ascending order, so the list shows them
        // in this sequence.
        var order = new[] { "Harbour Retail", "Northgate Store", "Brabera Market", "Prirodex Superstore" }.Select(s => screen.IndexOf(s)).ToList();
        Assert.True(order.All(i => i > 0) && order.SequenceEqual(order.Order()), screen);
        Assert.Contains("Ask for the duty manager.", screen);
        // The report types and global site equipment are saved in device files whose names end in
        // 7, the engineer id.
        Assert.Contains("\"b\":\"Kit Installation\",\"c\":\"rt_kit.png\"", app.DeviceFile("reporttypes7.txt"));
        Assert.Contains("\"b\":\"Stock Room\"", app.DeviceFile("siteequglobal7.txt"));

        // A second engineer on a new device gets no van stock question and sees their own jobs.
        var sam = AppUnderTest.Start(backOffice);
        sam.SignIn("sam.patel@example.com", "service-sam");
        Assert.Null(sam.Question);
        Assert.Contains("Garderen Home", sam.Screen);
    }

    [Fact]
    public void Check_for_reports_merges_new_jobs_and_offers_to_reconnect_when_refused()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = SignedIn(backOffice);
        backOffice.State.Csos.Add(new Cso
        {
            Summary = new CsoListOnAppServer { CsoNumber = 50105, EngineerId = 7, ScheduledVisitDate = new DateTime(2026, 12, 20, 9, 0, 0), StoreName = "New Street Store", StoreLocation = "Leeds" },
            Report = new CsoReportDownload { CsoNumber = 50105, EngineerId = 7, ReportType = 1 }
        });

        app.Menu("Check for Reports");
        // The four seeded jobs plus the one just added give five.
        var screen = app.WaitFor("5 downloadable found.");
        Assert.Contains("New Street Store", screen);

        // With the token expired, the refused check offers Reconnect as the first choice.
        backOffice.State.Tokens[app.Preference("pref4")].Expires = DateTime.UtcNow.AddMinutes(-1);
        app.Menu("Check for Reports");
        Assert.Equal("Reconnect", app.Question.Choices[0]);
    }

    [Fact]
    public void Opening_a_downloaded_job_fetches_it_and_marks_it_downloaded()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = SignedIn(backOffice);

        app.Tap("Northgate Store");
        Assert.Contains("Is Asbestos Register Present?", app.Screen);
        app.Tap("No");
        Assert.Contains("<Sentry AM 58>", app.WaitFor("Worksheet"));
        // The answer is saved in csolistapp7.txt, and the fetch marks CSO 50101 downloaded on the
        // server.
        Assert.Contains("\"ConfirmedCloudAsbestos\":true", app.DeviceFile("csolistapp7.txt"));
        Assert.True(backOffice.State.Csos.Single(c => c.Summary.CsoNumber == 50101).Summary.IsDownloaded);
        Assert.Equal("", app.Preference("q2"));

        app.Menu("Save and Exit");
        app.Tap("Harbour Retail");
        Assert.Contains("Work Done", app.WaitFor("Worksheet"));
        Assert.True(backOffice.State.Csos.Single(c => c.Summary.CsoNumber == 50102).Summary.IsDownloaded);

        app.Menu("Save and Exit");
        // A dismissed job makes the stub's FetchAppReportV6 answer NotFound; the app then shows
        // its message and drops the job from the list.
        backOffice.State.Csos.Single(c => c.Summary.CsoNumber == 50103).Dismissed = true;
        app.Tap("Brabera Market");
        Assert.Equal("Downloadable Report no longer available from SMS", app.Question.Message);
        app.Answer("Ok");
        Assert.DoesNotContain("Brabera Market", app.Screen);

        // A body that is no report is an error too.
        Environment.SetEnvironmentVariable("TELBEVO_API_URL", BackOfficeUnderTest.AnswersOnce("not a report"));
        app.Tap("Prirodex Superstore");
        Assert.Equal("Error", app.Question?.Title);
        app.Answer("Ok");
        // The one-shot answer is used up, so the real back office URL is restored before the next
        // tap.
        Environment.SetEnvironmentVariable("TELBEVO_API_URL", backOffice.ApiUrl);

        // A refused download leaves the list usable.
        backOffice.State.Tokens[app.Preference("pref4")].Expires = DateTime.UtcNow.AddMinutes(-1);
        app.Tap("Prirodex Superstore");
        Assert.Equal("Error", app.Question.Title);
        app.Answer("Ok");
        app.Tap("[IconMenu]");
        Assert.Contains("Sign Out", app.Screen);
    }

    [Fact]
    public void Swipe_delete_asks_first_then_removes_the_job_here_and_tells_the_server()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = SignedIn(backOffice);

        app.Swipe("Northgate Store");
        app.Tap("Delete");
        // Cancel keeps the job on screen and sends nothing to the server.
        app.Answer("Cancel");
        Assert.Contains("Northgate Store", app.Screen);
        Assert.Empty(backOffice.State.DeletedCloudReports);

        app.Swipe("Northgate Store");
        app.Tap("Delete");
        Assert.Equal("Delete CSO 50101", app.Question.Title);
        // Confirming removes the job from the screen and from csolistapp7.txt. It also posts one
        // deletion carrying the CSO number and the scheduled visit date, which the stub needs to
        // match before it dismisses the visit.
        app.Answer("Delete report");
        Assert.DoesNotContain("Northgate Store", app.WaitFor("downloadable found"));
        Assert.DoesNotContain("50101", app.DeviceFile("csolistapp7.txt"));
        var deleted = Assert.Single(backOffice.State.DeletedCloudReports);
        Assert.Equal((50101, new DateTime(2026, 12, 16, 9, 0, 0)), (deleted.CsoNumber, deleted.ScheduledVisitDate));
    }

    [Fact]
    public void Unblock_reports_makes_completed_reports_editable_again()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = SignedIn(backOffice);
        PutCompleteReport(app, 60001);

        app.Menu("Unblock Reports");

        app.WaitFor("All reports unblocked.");
        var entry = app.Use<CsoListOnApp, IDataService>(data => data.LoadCsoListOnApp().Single(x => x.CsoNumber == 60001));
        // Unblocking clears IsComplete and sets ReportAmendedAfterCustSign.
        Assert.False(entry.IsComplete);
        Assert.True(entry.ReportAmendedAfterCustSign);
    }

    [Fact]
    public void Upload_sends_completed_reports_and_keeps_a_refused_one_and_the_drafts()
    {
        using var backOffice = new BackOfficeUnderTest();
        // A received report already seeded for 60002 makes the stub refuse the second upload as
        // already submitted.
        backOffice.State.Reports.Add(new ReceivedReport { ReportId = 1, Report = new CsoReportServer { CsoNumber = 60002 } });
        var app = SignedIn(backOffice);
        // A draft, saved twice: each save returns to Jobs Overview.
        app.Tap("Northgate Store");
        app.Tap("No");
        app.WaitFor("Worksheet");
        app.Menu("Save and Exit");
        app.Tap("Northgate Store");
        app.WaitFor("Worksheet");
        app.Menu("Save and Exit");
        PutCompleteReport(app, 60001);
        PutCompleteReport(app, 60002);

        app.Menu("Upload Reports");

        var screen = app.WaitFor("Summary:");
        Assert.Contains("60001 : Successfully submitted", screen);
        Assert.Contains("60002 : A report for CSO 60002 was already submitted.", screen);
        // The summary line holds exactly two "CSO : result" entries, one for each complete report,
        // so the draft was not uploaded.
        Assert.Equal(2, screen.Split('\n').Single(l => l.Contains("Summary:")).Split(" / ").Count(l => l.Contains(" : ")));
        var received = backOffice.State.Reports.Last();
        Assert.Equal(60001, received.Report.CsoNumber);
        // Only the report's own photo was sent, and the stub stores it under a folder named after
        // the ReportId.
        Assert.Equal(["60001_7_photo.jpg"], received.Files);
        Assert.Equal(["60001_7_photo.jpg"], received.Report.MediaItems.Select(m => m.Filename));
        Assert.True(File.Exists(Path.Combine(backOffice.Server.RuntimeDir, "reports", received.ReportId.ToString(), "60001_7_photo.jpg")));
        // The accepted report's base report file is removed from the device, while the refused one
        // is kept for another try.
        Assert.False(File.Exists(Path.Combine(app.Documents, "60001_7_basereport.txt")));
        Assert.True(File.Exists(Path.Combine(app.Documents, "60002_7_basereport.txt")));

        app.Tap("Ok");
        Assert.Contains("Northgate Store", app.WaitFor("Jobs Overview"));
        // The draft stays in the device job list after the upload.
        Assert.Contains("\"CsoNumber\":50101", app.DeviceFile("csolistapp7.txt"));

        // A restart uploads the refused report again; the draft stays listed.
        var again = AppUnderTest.Start(backOffice, dir: app.DeviceDir);
        again.WaitFor("Summary:");
        again.Answer("Ok"); // the van stock note
        again.Tap("Ok");
        again.WaitFor("Northgate Store");
    }
}
