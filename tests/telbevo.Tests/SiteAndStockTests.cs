/*
 * Covers the worksheet's site equipment rows, the comparer service, van stock setup and use, the
 * upload of both, and till inspections on the Brabera Market job. Northgate opens the downloaded
 * job for CSO 50101, whose stored report the checks then read with ReportTests.Report; the Brabera
 * job is CSO 50103. The van stock tests change token expiry in the back office state so that the
 * app's server calls fail and then work again, so the order of steps within a test matters.
 */
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Tests;

public class SiteAndStockTests
{
    /// <summary>Opens the downloaded Northgate job, whose CSO has site equipment options.</summary>
    static AppUnderTest Northgate(BackOfficeUnderTest backOffice)
    {
        // Opening the job asks a question first. No is answered, and WaitFor holds until the
        // worksheet is up.
        var app = ReportTests.SignedIn(backOffice);
        app.Tap("Northgate Store");
        app.Tap("No");
        app.WaitFor("Worksheet");
        return app;
    }

    [Fact]
    public void Site_equipment_rows_are_added_edited_checked_and_removed()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = Northgate(backOffice);

        // The new row gets antenna, location, quantity, aisle width and door type before Save adds
        // it as AM Pedestal (qty. 2).
        app.TapUnder("SITE EQUIPMENT", skip: 1);
        ReportTests.Pick(app, "Antenna", "AM Pedestal");
        ReportTests.Pick(app, "Location", "Main Entrance");
        app.Type("Quantity", "2");
        app.Type("Aisle Width", "900");
        ReportTests.Pick(app, "Door Type", "Automatic Sliding");
        app.Tap("Save");
        Assert.Contains("AM Pedestal (qty. 2)", app.Screen);

        // Editing shows the stored quantity 2, and saving 3 updates both the row and the section's
        // count.
        app.Tap("AM Pedestal (qty. 2)");
        Assert.Contains("<2>", app.Screen);
        app.Type("Quantity", "3");
        app.Tap("Save");
        Assert.Contains("Antenna (3)", app.Screen);

        app.TapUnder("Deactivation");
        // Saving a blank deactivation row is refused with marked fields.
        app.Tap("Save");
        Assert.Contains("(!) marked", app.Screen);
        ReportTests.Pick(app, "Deactivation", "Handheld");
        ReportTests.Pick(app, "Location", "Checkout 1");
        app.Type("Quantity", "1");
        ReportTests.Pick(app, "Connected", "Mains");
        app.Tap("Save");

        app.Tap("Handheld (qty. 1)");
        // Delete asks for confirmation, and Remove takes the row off.
        app.Tap("Del");
        app.Answer("Remove");
        Assert.DoesNotContain("Handheld", app.Screen);
        var saved = Assert.Single(ReportTests.Report(app, 50101).SiteEquipments);
        // Only the pedestal row is stored: equipment type 1, quantity 3, with the aisle width in
        // Option01 and the door type in Option02.
        Assert.Equal((1, "AM Pedestal", "Main Entrance", 3, "900", "Automatic Sliding"), (saved.EquipmentTypeId, saved.Type, saved.Location, saved.Quantity, saved.Option01, saved.Option02));

        // Each rebuild of the section leaves no unanswered copy of its question behind.
        app.TapUnder("Has equipment quantities or type changed?");
        // After that answer, the report must still fill and verify through to the review.
        ReportTests.FillSkilled(app);
        Assert.Contains("Worksheet Review", ReportTests.Verify(app));
    }

    [Fact]
    public void The_comparer_takes_strings_numbers_and_nulls_by_value_and_models_by_property()
    {
        // Strings, numbers and nulls compare by value, a model compared with null is unequal, and
        // two models match when their properties match.
        var comparer = new ComparerService();
        Assert.False(comparer.AreArraysEqual(["a"], ["b"]));
        Assert.True(comparer.AreArraysEqual(["a", null], ["a", null]));
        Assert.False(comparer.AreArraysEqual([1.5], [2.5]));
        Assert.False(comparer.AreArraysEqual([new SiteEquipmentViewModel { Type = "AM Pedestal" }], [null]));
        Assert.True(comparer.AreModelsEqual(new SiteEquipmentViewModel { Type = "AM Pedestal", Quantity = 2 }, new SiteEquipmentViewModel { Type = "AM Pedestal", Quantity = 2 }));
        Assert.False(comparer.AreModelsEqual(new SiteEquipmentViewModel { Quantity = 2 }, new SiteEquipmentViewModel { Quantity = 3 }));
    }

    [Fact]
    public void Van_stock_is_read_then_set_once_and_shown_read_only()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = ReportTests.SignedIn(backOffice);

        app.Menu("Van Stock");
        app.Type("AM Label Pack", "5");
        app.Type("Hard Tag", "20");
        // With the token expired, Save fails and the typed values stay on screen.
        backOffice.State.Tokens[app.Preference("pref4")].Expires = DateTime.UtcNow.AddMinutes(-1);
        app.Tap("Save");
        Assert.Equal("Unable to submit.", app.Question.Message);
        app.Answer("Ok");
        Assert.Contains("<20>", app.Screen);

        backOffice.State.Tokens[app.Preference("pref4")].Expires = DateTime.UtcNow.AddHours(1);
        app.Tap("Save");
        Assert.Equal("Van stock was submitted successfully.", app.Question.Message);
        app.Answer("Ok");
        // A successful submit sets pref14 to True. The back office gets 5, 20 and 0 in order, with
        // the untouched item sent as 0.
        Assert.Equal("True", app.Preference("pref14"));
        Assert.Equal([5, 20, 0], backOffice.State.VanStock[0].Equipments.Select(e => e.Quantity));

        // Reopened, the page has no Save and shows the stored amount.
        app.Menu("Van Stock");
        var screen = app.Screen;
        Assert.DoesNotContain("Save", screen);
        Assert.Contains("    20", screen);

        app.Run("back");
        // With pref14 reset, the page can save again, but the back office refuses a second setup.
        app.SetPreference("pref14", false);
        app.Menu("Van Stock");
        app.Tap("Save");
        Assert.Equal("Van stock already exists on server.", app.Question.Message);
    }

    [Fact]
    public void Van_stock_used_in_a_report_is_kept_and_all_zero_answers_no()
    {
        using var backOffice = new BackOfficeUnderTest();
        // The back office stock is marked as set up with 10 of each item, so the job's deduct page
        // shows Remaining: 10.
        backOffice.State.VanStock[0].IsSetup = true;
        backOffice.State.VanStock[0].Equipments.ForEach(e => e.Quantity = 10);
        var app = Northgate(backOffice);

        app.TapUnder("Any Equipment from Van Stock to Deduct?", skip: 1);
        Assert.Contains("Remaining: 10", app.Screen);
        app.Type("Hard Tag", "3");
        app.Tap("Save");
        var used = ReportTests.Report(app, 50101);
        // Deducting 3 hard tags stores HasVanStockBeenUsed as 11 and one usage line: item 302 with
        // 3.
        Assert.Equal(11, used.HasVanStockBeenUsed);
        Assert.Equal((302, 3), used.VanStockData.EquipmentList.Where(e => e.Quantity > 0).Select(e => (e.InventoryEquipmentId, e.Quantity)).Single());

        // Saved while the stock cannot be read, the usage stays as it was.
        var token = backOffice.State.Tokens[app.Preference("pref4")];
        token.Expires = DateTime.UtcNow.AddMinutes(-1);
        app.TapUnder("Any Equipment from Van Stock to Deduct?", skip: 1);
        app.Tap("Save");
        used = ReportTests.Report(app, 50101);
        Assert.Equal((11, 3), (used.HasVanStockBeenUsed, used.VanStockData.EquipmentList.Single(e => e.InventoryEquipmentId == 302).Quantity));
        token.Expires = DateTime.UtcNow.AddHours(1);

        app.TapUnder("Any Equipment from Van Stock to Deduct?", skip: 1);
        Assert.Contains("<3>", app.Screen);
        app.Type("Hard Tag", "0");
        app.Tap("Save");
        // Setting the only used item back to 0 stores HasVanStockBeenUsed as 10.
        Assert.Equal(10, ReportTests.Report(app, 50101).HasVanStockBeenUsed);
    }

    [Fact]
    public void Upload_carries_site_equipment_and_van_stock_used()
    {
        using var backOffice = new BackOfficeUnderTest();
        backOffice.State.VanStock[0].Equipments.ForEach(e => e.Quantity = 10);
        var app = ReportTests.SignedIn(backOffice);
        // The report is written straight through the data service and added to the app's CSO list,
        // so Upload Reports has it to send without any worksheet steps.
        app.Use<bool, IDataService>(data =>
        {
            var report = new ReportData { CsoNumber = 60001, ReportType = 1, CustomerName = "Store" };
            report.SiteEquipments.Add(new SiteEquipmentViewModel { EquipmentTypeId = 1, Type = "AM Pedestal", Location = "Main Entrance", Quantity = 2 });
            report.VanStockData = new EngAppVanStockWithCsoIdsModel { EngineerId = 7, Cso = 60001, EquipmentList = [new() { InventoryEquipmentId = 302, Quantity = 3 }] };
            return data.SaveReportCsoFile(report) && data.AddReportToCsoAppList(report, true);
        });

        app.Menu("Upload Reports");

        app.WaitFor("60001 : Successfully submitted");
        var sent = Assert.Single(backOffice.State.Reports).Report;
        Assert.Equal(("AM Pedestal", 2), (sent.SiteEquipments.Single().Type, sent.SiteEquipments.Single().Quantity));
        Assert.Equal((302, 3), (sent.VanStockData.EquipmentList.Single().InventoryEquipmentId, sent.VanStockData.EquipmentList.Single().Quantity));
        // The back office takes the 3 used from its 10 of item 302, leaving 7.
        Assert.Equal(7, backOffice.State.VanStock[0].Equipments.Single(e => e.InventoryEquipmentId == 302).Quantity);
    }

    [Fact]
    public void Brabera_tills_are_inspected_photographed_and_handed_to_the_report()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = ReportTests.SignedIn(backOffice);
        app.Tap("Brabera Market");
        app.Tap("No");
        app.WaitFor("Worksheet");

        // Till 2 is added as failing, with a camera photo, while Till 3 and Till CSD are added as
        // passing.
        app.Tap("0 Tills Inspected");
        app.Tap("Add");
        app.Choose("Till 2");
        app.TapUnder("Scanner Passed Deactivation Test?");
        app.Tap("Camera");
        app.Answer(app.Picture("gun.jpg"));
        app.Tap("Save");
        app.Tap("Add");
        app.Choose("Till 3");
        app.TapUnder("Scanner Passed Deactivation Test?", skip: 1);
        app.Tap("Save");
        app.Tap("Add");
        app.Choose("Till CSD");
        app.TapUnder("Scanner Passed Deactivation Test?", skip: 1);
        app.Tap("Save");
        app.Tap("Till CSD");
        // Till CSD's page lists it by name next to Till 9 and never as Till 50, though 50 is the
        // number the report stores for it.
        Assert.Contains("Till 9, Till CSD", app.Screen);
        Assert.DoesNotContain("Till 50", app.Screen);
        app.Tap("[IconBackarrow]");

        // A till that passed, found later to fail, gets its photo as a scanner gun photo.
        app.Tap("Till 3");
        app.TapUnder("Scanner Passed Deactivation Test?");
        app.Tap("Gallery");
        app.Answer(app.Picture("gun3.jpg"));
        app.Tap("Save");
        // A photo replaced and not saved asks first, and leaves the till's own photo in place.
        var thumb = app.Screen.Split('\n').Single(l => l.Contains("Till 3")).Split("<image ")[1].TrimEnd('>', ' ', '\r');
        app.Tap("Till 3");
        app.Tap("Gallery");
        app.Answer(app.Picture("other.jpg"));
        app.Tap("[IconBackarrow]");
        Assert.Equal("Leave without saving changes?", app.Question?.Message);
        app.Answer("Leave");
        // Leaving keeps the saved thumbnail on the row and its file in the documents folder.
        Assert.Contains($"<image {thumb}>", app.Screen);
        Assert.True(File.Exists(Path.Combine(app.Documents, thumb)));
        // Passed on a second look, a till drops its photo.
        app.Tap("Till 2");
        app.TapUnder("Scanner Passed Deactivation Test?", skip: 1);
        app.Tap("Save");
        // Swipe then Delete removes Till 2 altogether.
        app.Swipe("Till 2");
        app.Tap("Delete");
        Assert.DoesNotContain("Till 2", app.Screen);
        app.Tap("[IconBackarrow]");

        Assert.Contains("2 Tills Inspected", app.Screen);
        var report = ReportTests.Report(app, 50103);
        // Left are Till 3, failing, and Till CSD, passing, stored as till 50.
        Assert.Equal([(3, false), (50, true)], report.BraberaInspection.Select(t => (t.TillNumber, t.DeactivationTestPassed)).OrderBy(t => t.TillNumber));
        // The one media item that is not a signature is Till 3's photo, stored as type 6 under the
        // till's own file name, and its file exists.
        var photo = Assert.Single(report.MediaList, m => m.MediaType != 8);
        Assert.Equal((6, report.BraberaInspection.Single(t => t.TillNumber == 3).Filename), (photo.MediaType, photo.Filename));
        Assert.True(File.Exists(Path.Combine(app.Documents, photo.Filename)));
    }
}
