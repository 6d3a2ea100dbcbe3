/*
 * Holds the shared steps that the UI tests use to reach a report, plus tests that create, fill,
 * save, verify, approve and submit reports. The helpers act on the running app only through taps,
 * typing and answers. They read results back through IDataService via app.Use, so checks see what
 * was stored rather than what the screen shows. Order matters: SignedIn comes first, Create opens
 * a worksheet for a CSO, FillSkilled and Pick fill it, Verify reaches the review or a validation
 * error, and Sign on the approval field starts the upload that WaitFor("Summary:") waits out.
 */
using BackOffice;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Tests;

public class ReportTests
{
    internal static AppUnderTest SignedIn(BackOfficeUnderTest backOffice)
    {
        // Starts a fresh app against the given back office and signs in with its seeded account. A
        // question shown right after sign-in is closed with Ok, so callers start on Jobs Overview.
        var app = AppUnderTest.Start(backOffice);
        app.SignIn(BackOfficeUnderTest.Email, BackOfficeUnderTest.Password);
        if (app.Question != null)
            app.Answer("Ok"); // the van stock note
        return app;
    }

    /// <summary>"Report" on Jobs Overview: type, scope (skipped for kit), asbestos answer, CSO number.</summary>
    internal static void Create(AppUnderTest app, string type, int cso, string scope = "Maintenance", string asbestos = "No")
    {
        app.Tap("Report");
        app.Tap(type);
        // Kit Installation skips the scope and asbestos pages, so those are tapped only for other
        // types. WaitFor then blocks until the worksheet of the saved report shows.
        if (type != "Kit Installation")
        {
            app.Tap(scope);
            app.Tap(asbestos);
        }
        app.Type("Enter Cso Number", cso.ToString());
        app.Tap("Save");
        app.WaitFor("Worksheet");
    }

    /// <summary>Picks the items on the field's picker page; a multi-select picker is then saved.</summary>
    internal static void Pick(AppUnderTest app, string field, params string[] items)
    {
        app.TapUnder(field);
        // The first screen line is kept as the picker page's heading. If that heading is still
        // there after the taps, the picker stayed open and needs Save; otherwise it has already
        // left the page on its own.
        var picker = app.Screen.Split('\n')[0];
        foreach (var item in items)
            app.Tap(item);
        if (app.Screen.Split('\n')[0] == picker)
            app.Tap("Save");
    }

    internal static void Edit(AppUnderTest app, string field, string text)
    {
        // Opens the field's own edit page, types there and goes back, for fields that are not
        // typed on the worksheet itself.
        app.TapUnder(field);
        app.Type(field, text);
        app.Run("back");
    }

    internal static void Sign(AppUnderTest app, string field)
    {
        app.TapUnder(field);
        // Two strokes are drawn so the pad is never empty. On the review, the confirm button is
        // the reviewed label; on other pads it is Save.
        app.Draw("10,10 50,60 90,20");
        app.Draw("20,80 100,90");
        app.Tap(app.Screen.Contains("Service report has been reviewed") ? "Service report has been reviewed" : "Save");
    }

    /// <summary>Everything a skilled report with one EAS job needs.</summary>
    internal static void FillSkilled(AppUnderTest app)
    {
        app.Type("Customer Name", "Corner Shop");
        app.Type("Customer Location", "Leeds");
        Edit(app, "Address", "1 High Street");
        // The type is picked only when no Equipment Make and Model field exists yet, so callers
        // that already picked EAS do not get a second job.
        if (!app.Screen.Contains("Equipment Make and Model"))
            Pick(app, "Equipment Type", "EAS");
        app.Type("Equipment Make and Model", "Sentry");
        Pick(app, "System Configuration", "EAS Antenna");
        app.Type("Location of Equipment", "Front door");
        app.TapUnder("Have any Settings been changed?");
        Pick(app, "Works / Fault Reported", "NAL");
        Pick(app, "Works / Job Status", "Complete");
        Edit(app, "Engineer Comments", "Replaced cable");
        Sign(app, "Engineer Signature");
        app.Type("Name", "Pat Jones");
        app.Type("Position", "Manager");
        app.TapUnder("Customer Requires Hard Copy?");
    }

    /// <summary>Verify Report: answers the alerts until the review shows.</summary>
    internal static string Verify(AppUnderTest app)
    {
        // Whichever of the two review buttons is on screen is tapped.
        app.Tap(app.Screen.Contains("Request Customer Review") ? "Request Customer Review" : "Verify Report");
        // Every alert is answered Ok except one titled Validation Error, which is left open for
        // the caller to read and answer.
        while (app.Question is { } q && q.Title != "Validation Error")
            app.Answer("Ok");
        return app.Screen;
    }

    /// <summary>
    /// Reads the stored report for the CSO through the app's own data service, so it sees only what
    /// has been saved.
    /// </summary>
    internal static ReportData Report(AppUnderTest app, int cso) => app.Use<ReportData, IDataService>(d => d.LoadReportV2ByCso(cso));

    /// <summary>
    /// Single throws unless exactly one list entry has this CSO.
    /// </summary>
    internal static CsoListOnApp Listed(AppUnderTest app, int cso) => app.Use<CsoListOnApp, IDataService>(d => d.LoadCsoListOnApp().Single(x => x.CsoNumber == cso));

    [Fact]
    public void Create_a_local_report_opens_its_worksheet_and_refuses_bad_cso_numbers()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = SignedIn(backOffice);
        app.Tap("Report");
        app.Tap("TAG");
        app.Tap("Maintenance");
        app.Tap("No");

        // Each bad value is tried on the same form: letters, zero, and 50101, the CSO of a job
        // already on the device. Each one must show its message and mark the field.
        foreach (var (cso, message) in new[] { ("12a", "Cso must be numerical only"), ("0", "Cso must be greater then 0"), ("50101", "Cso is already assigned to a report on this device") })
        {
            app.Type("Enter Cso Number", cso);
            app.Tap("Save");
            var screen = app.Screen;
            Assert.Contains(message, screen);
            Assert.Contains("(!) marked", screen);
        }

        // A valid number saves and opens a worksheet showing the CSO and the chosen scope.
        app.Type("Enter Cso Number", "70001");
        app.Tap("Save");
        var worksheet = app.WaitFor("Worksheet");
        Assert.Contains("<70001>", worksheet);
        Assert.Contains("Maintenance", worksheet);
    }

    [Fact]
    public void Worksheet_entries_pickers_answers_and_sections_are_kept_by_save()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = SignedIn(backOffice);
        Create(app, "TAG", 70001);

        app.Type("Customer Name", "Corner Shop");
        Edit(app, "Address", "1 High Street");
        // With several picked, "Other" keeps its own text until "Other" itself is turned off.
        app.TapUnder("Equipment Type");
        app.Tap("Other");
        app.Answer("Barrier");
        app.Tap("EAS");
        Assert.Contains("Barrier", app.Screen);
        app.Tap("Other");
        Assert.DoesNotContain("Barrier", app.Screen);
        app.Tap("RFID");
        app.Tap("Save");
        // With EAS and RFID picked there are two jobs, each with its own Equipment Make and Model
        // field.
        Assert.Equal(2, app.Screen.Split('\n').Count(l => l.Contains("Equipment Make and Model")));
        app.TapUnder("Works / Fault Reported");
        app.Tap("Other");
        // Other here asks for its text through a prompt, and the answer is stored after it as
        // Other, (Cable cut).
        Assert.Equal("prompt", app.Question.Kind);
        app.Answer("Cable cut");
        app.Tap("Save");
        // Check all units shows only after the overhead readers question is answered.
        Assert.DoesNotContain("Check all units", app.Screen);
        app.TapUnder("Does the system have overhead readers?", skip: 1);
        app.Type("Check all units", "4");
        app.TapUnder("RMA / COLLECTIONS", "check");
        Assert.Contains("Equipment Removed from Site?", app.Screen);
        // The pickers are set through the session: the date directly on the first date item, and
        // the time through the time command with that item's number.
        app.Session.Render();
        app.Session.SetDate(app.Session.Items.First(i => i.Kind == "date"), new DateTime(2026, 12, 14));
        app.Run($"time {app.Session.Items.First(i => i.Kind == "time").Number} 08:30");
        // Tapping RESOLUTION hides that section, which is stored as GroupResolutionVisibility
        // false.
        app.Tap("RESOLUTION");
        Assert.DoesNotContain("Works / Job Status", app.Screen);
        app.Tap("[IconMenu]");
        // The menu Save is tapped without waiting, so the Report saved message can be caught
        // before it goes. WaitIdle then lets the save finish before the report is read.
        app.Session.Tap(app.Session.Find("Save"), wait: false);
        app.WaitFor("Report saved");
        app.Session.WaitIdle();

        var report = Report(app, 70001);
        Assert.Equal("Corner Shop", report.CustomerName);
        Assert.Equal("1 High Street", report.CustomerAddress);
        Assert.Equal("EAS, RFID", report.EquipmentType);
        Assert.Equal(["EAS", "RFID"], report.JobDetails.Select(j => j.EquipmentType));
        Assert.Equal("Other, (Cable cut)", report.JobDetails[0].Works_FaultReported);
        // The overhead readers answer is stored as 11 on the second job, RFID, with the typed
        // count kept as text.
        Assert.Equal((11, "4"), (report.JobDetails[1].RFID_HaveOverheadReaders, report.JobDetails[1].RFID_NumberLanyardSecured));
        Assert.True(report.RMA_Collections);
        Assert.Equal((new DateTime(2026, 12, 14), new TimeSpan(8, 30, 0)), (report.PickerDateStart, report.PickerTimeStart));
        Assert.False(report.GroupResolutionVisibility);
    }

    [Fact]
    public void Report_menu_saves_exits_with_a_draft_or_leaves_without_saving()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = SignedIn(backOffice);
        Create(app, "TAG", 70001);

        app.Type("Customer Name", "Corner Shop");
        // Save and Exit lists the report on Jobs Overview with the save icon, under its customer
        // name and CSO.
        app.Menu("Save and Exit");
        var overview = app.WaitFor("Jobs Overview");
        Assert.Contains("[IconSave] Corner Shop / Cso 70001", overview);

        app.Tap("Corner Shop");
        app.Type("Customer Name", "Changed");
        // Exit Without Saving drops the changed name, so the stored name is still Corner Shop.
        app.Menu("Exit Without Saving");
        app.WaitFor("Jobs Overview");
        Assert.Equal("Corner Shop", Report(app, 70001).CustomerName);
    }

    [Fact]
    public void Verify_marks_missing_fields_then_shows_the_review_when_complete()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = SignedIn(backOffice);
        // Another page's fields must not stand in for the report's.
        app.Menu("Calendar");
        app.Tap("Add");
        app.Run("back");
        app.Run("back");
        Create(app, "TAG", 70001);

        Pick(app, "Equipment Type", "EAS");
        Verify(app);
        // With only the equipment type picked, Verify stops at the validation error, marks fields
        // and leaves ReportVerified false.
        Assert.Equal("Some items are missing, please see items marked in red.", app.Question.Message);
        app.Answer("Ok");
        Assert.Contains("(!) marked", app.Screen);
        Assert.False(Report(app, 70001).ReportVerified);

        // Once the report is filled, Verify reaches the review with its approval section, and the
        // report is stored as verified.
        FillSkilled(app);
        var review = Verify(app);
        Assert.Contains("Worksheet Review", review);
        Assert.True(review.Contains("APPROVAL"), review);
        Assert.Contains("Customer Signature of Approval", review);
        Assert.True(Report(app, 70001).ReportVerified);
    }

    [Fact]
    public void Approval_completes_the_report_returns_and_starts_the_upload()
    {
        using var backOffice = new BackOfficeUnderTest();
        // A report for the same CSO already on the back office makes the first upload end with the
        // already submitted message, yet the report is still listed as complete.
        backOffice.State.Reports.Add(new ReceivedReport { ReportId = 1, Report = new CsoReportServer { CsoNumber = 70001 } });
        var app = SignedIn(backOffice);
        Create(app, "TAG", 70001);
        FillSkilled(app);
        Verify(app);

        Sign(app, "Customer Signature of Approval");
        Assert.Contains("70001 : A report for CSO 70001 was already submitted.", app.WaitFor("Summary:"));
        Assert.True(Listed(app, 70001).IsComplete);

        // Reopened after the customer signed: the review offers the approval button.
        app.Tap("Ok");
        // Unblock Reports lets the completed report be opened again.
        app.Menu("Unblock Reports");
        app.Tap("Corner Shop");
        var review = Verify(app);
        // The customer signature is kept, so the review shows no Tap to Sign prompt.
        Assert.DoesNotContain("Tap to Sign", review);
        // Clearing the back office's reports lets the second upload succeed.
        backOffice.State.Reports.Clear();
        app.Tap("Service report has been reviewed & approved");
        Assert.Contains("70001 : Successfully submitted", app.WaitFor("Summary:"));
        var sent = Assert.Single(backOffice.State.Reports).Report;
        // The resent report is flagged as amended after the customer signed, and it carries only
        // the two signatures, types 8 and 9.
        Assert.True(sent.ReportAmendedAfterCustSign);
        Assert.Equal([8, 9], sent.MediaItems.Select(m => (int)m.MediaType).Order());
    }

    /// <summary>
    /// Each type name is paired with the ReportType number the back office must receive for it.
    /// </summary>
    [Theory]
    [InlineData("Mirovo", 3)]
    [InlineData("Kit Installation", 255)]
    [InlineData("Prirodex", 7)]
    [InlineData("Garderen", 10)]
    [InlineData("Brabera", 18)]
    public void Each_report_type_reaches_approval_and_completion(string type, int reportType)
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = SignedIn(backOffice);
        Create(app, type, 70003);

        // Each type needs different fields before Verify can pass, so each case fills only its
        // own.
        switch (type)
        {
            case "Mirovo": // aborted: no asbestos register
                Assert.Contains("ABORTED MAINTENANCE CALL", app.Screen);
                app.Type("Customer Location", "Derby");
                Edit(app, "Address", "2 Iron Gate");
                Sign(app, "Engineer Signature");
                app.Type("Name", "Pat Jones");
                app.Type("Position", "Manager");
                break;
            case "Kit Installation":
                app.Type("Customer Location", "Hull");
                Edit(app, "Address", "4 Quay Street");
                Pick(app, "Work Done", "Kit Delivery");
                app.TapUnder("Was job completed successfully?", skip: 1);
                break;
            case "Prirodex":
                FillSkilled(app);
                // Switching to the PDF version and answering its question sets both PDF flags
                // checked at the end; the form photo is added after that.
                app.Tap("PDF Version");
                app.TapUnder("has this been done?", skip: 1);
                app.TapUnder("Risk Assessment Form Photo", skip: 0);
                app.Answer(app.Picture("form.jpg"));
                break;
            case "Garderen":
                FillSkilled(app);
                // For this type, Verify first asks for a maintenance form photo. Giving a reason
                // instead lets the later Verify pass.
                Verify(app);
                Assert.StartsWith("A photo of the Garderen Maintenance Form is Required", app.Question.Message);
                app.Answer("Ok");
                app.Type("indicate a reason", "Form not on site");
                break;
            case "Brabera":
                FillSkilled(app);
                // One till is added as passing, which the end of the test reads back as till 1,
                // passed.
                app.Tap("0 Tills Inspected");
                app.Tap("Add");
                app.Choose("Till 1");
                app.TapUnder("Scanner Passed Deactivation Test?", skip: 1);
                app.Tap("Save");
                app.Tap("[IconBackarrow]");
                app.TapUnder("Is this an RX / TX board fault?");
                break;
        }

        var review = Verify(app);
        Assert.True(review.Contains("APPROVAL"), review);
        // Kit Installation signs the servicer approval field and the other types sign the customer
        // one; either signature starts the upload.
        Sign(app, type == "Kit Installation" ? "Servicer Signature of Approval" : "Customer Signature of Approval");

        Assert.Contains("70003 : Successfully submitted", app.WaitFor("Summary:"));
        var sent = Assert.Single(backOffice.State.Reports).Report;
        Assert.Equal(reportType, sent.ReportType);
        if (type == "Prirodex")
            Assert.True(sent.Prirodex_IsPDFForm && sent.Prirodex_IsPDFEmailed);
        if (type == "Garderen")
            Assert.Equal("Form not on site", sent.Garderen_FormReason);
        if (type == "Brabera")
            Assert.Equal((1, true), (sent.BraberaInspection.Single().TillNumber, sent.BraberaInspection.Single().DeactivationTestPassed));
    }
}
