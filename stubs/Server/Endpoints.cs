// Stand-in for the back office: the paths the app calls, as the app writes them, under /api/.
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using telbevo.Models;
using telbevo.ViewModels;

namespace BackOffice;

/// <summary>
/// Maps the back-office routes under /api onto one Server object. Sign-in matches the e-mail
/// (ignoring case) and the password, and returns an issued token. For later requests, Signed finds
/// the caller and answers 401 when there is none. Handlers read and change the shared state through
/// server.Use. A report submission is refused with a 200 reply, ReportId 0 and a message when a
/// named media file is not attached or the CSO already has a report. Otherwise the report is
/// numbered as the report count plus one, the caller's van stock is lowered by the quantities used,
/// and the files are written under RuntimeDir/reports/&lt;id&gt;. Each engineer's calendar is
/// created on first use.
/// </summary>
static class Endpoints
{
    public static void Map(WebApplication app, Server server)
    {
        var api = app.MapGroup("/api");

        // Signs in with e-mail and password; later calls carry the token.
        api.MapPost("Token/Logion", (Credentials login) =>
        {
            var engineer = server.Use(s => s.Engineers.FirstOrDefault(e =>
                string.Equals(e.Email, login.Email, StringComparison.OrdinalIgnoreCase) && e.Password == login.Password));
            return engineer == null ? Results.Unauthorized()
                : Results.Ok(new CommonValModel { Val = server.Issue(engineer.Id, DateTime.UtcNow + Server.TokenLifetime) });
        });

        api.MapGet("Token/RefreshLogin", (HttpRequest request) => Signed(request, e =>
            Results.Ok(new CommonValModel { Val = server.Issue(e.Id, DateTime.UtcNow + Server.TokenLifetime) })));

        api.MapPost("Engineer/GetByEmail", (HttpRequest request, CommonValModel email) => Signed(request, _ =>
            server.Use(s => s.Engineers.FirstOrDefault(e => string.Equals(e.Email, email.Val, StringComparison.OrdinalIgnoreCase))) is Engineer found
                ? Results.Ok(new EngineerModel { Id = found.Id, Name = found.Name, Email = found.Email, Phone = found.Phone })
                : Results.NotFound()));

        api.MapPost("Common/ForgotPassword/", (CommonValModel email) =>
            server.Use(s => s.Engineers.Any(e => string.Equals(e.Email, email.Val, StringComparison.OrdinalIgnoreCase)))
                ? Results.Ok(server.Use(s => { s.PasswordResets.Add(email.Val); return new CommonValModel { Val = email.Val }; }, true))
                : Results.NotFound());

        api.MapPost("Engineer/PostPushTokenV3", (HttpRequest request, PushToken token) => Signed(request, e =>
        {
            server.Use(s => { s.PushTokens.RemoveAll(t => t.Token == token.Token); s.PushTokens.Add(token); return 0; }, true);
            return Results.Ok();
        }));

        // Jobs

        api.MapGet("CsoReport/InitAppV8", (HttpRequest request) => Signed(request, e => Results.Ok(new InitAppResponseModel
        {
            IsVanStockSetup = server.Use(s => s.VanStock.FirstOrDefault(v => v.EngineerId == e.Id)?.IsSetup ?? false),
            CsoListApp = server.Downloadable(e.Id),
            GlobalList = server.Use(s => s.SiteEquipmentGlobal.ToArray()),
            ReportType = server.Use(s => s.ReportTypes.ToArray())
        })));

        api.MapGet("CsoReport/DownloadReportsV6", (HttpRequest request) => Signed(request, e => Results.Ok(server.Downloadable(e.Id))));

        api.MapGet("CsoReport/FetchAppReportV6/{cso:int}", (HttpRequest request, int cso) => Signed(request, e =>
            FindCso(server, e, cso) is Cso found && !found.Dismissed ? Results.Ok(found.Report) : Results.NotFound()));

        api.MapPost("CsoReport/MarkReportAsDownloaded", (HttpRequest request, [FromBody] int[] csos) => Signed(request, e =>
        {
            server.Use(s => { s.Csos.Where(c => c.Summary.EngineerId == e.Id && csos.Contains(c.Summary.CsoNumber)).ToList().ForEach(c => c.Summary.IsDownloaded = true); return 0; }, true);
            return Results.Ok();
        }));

        // The engineer deleted the job from the device: that visit is no longer offered.
        api.MapPost("CsoReport/DeleteAppCloudReport/", (HttpRequest request, DeleteAppCloudReportModel deleted) => Signed(request, e =>
        {
            server.Use(s =>
            {
                s.DeletedCloudReports.Add(deleted);
                if (FindCso(server, e, deleted.CsoNumber) is Cso found && found.Summary.ScheduledVisitDate == deleted.ScheduledVisitDate)
                    found.Dismissed = true;
                return 0;
            }, true);
            return Results.Ok();
        }));

        api.MapGet("SiteEquipment/GetOptionsByCso/{cso:int}", (HttpRequest request, int cso) => Signed(request, e =>
            Results.Ok(FindCso(server, e, cso)?.SiteEquipmentOptions ?? [])));

        // A finished report with its media files. Refused when a media file is missing, or when a
        // report for that CSO was already taken.
        api.MapPost("CsoReport/PostReportSubmissionV7/", async (HttpRequest request) =>
        {
            if (server.Caller(request) is not Engineer engineer)
                return Results.Unauthorized();
            var form = await request.ReadFormAsync();
            var report = JsonSerializer.Deserialize<CsoReportServer>(form["appData"].ToString(), Server.Json);
            if (report == null)
                return Results.BadRequest();
            var files = form.Files.GetFiles("files");
            var missing = report.MediaItems.Select(m => m.Filename).Where(name => files.All(f => f.FileName != name)).ToList();
            string refusal = missing.Count > 0 ? $"Media files missing: {string.Join(", ", missing)}"
                : server.Use(s => s.Reports.Any(r => r.Report.CsoNumber == report.CsoNumber)) ? $"A report for CSO {report.CsoNumber} was already submitted."
                : "";
            if (refusal.Length > 0)
                return Results.Ok(new ServerCommunicationModel { ReportId = 0, Title = "Report refused", Message = refusal });

            var received = server.Use(s =>
            {
                var r = new ReceivedReport { ReportId = s.Reports.Count + 1, EngineerId = engineer.Id, Report = report };
                s.Reports.Add(r);
                foreach (var used in report.VanStockData.EquipmentList)
                    foreach (var item in s.VanStock.Where(v => v.EngineerId == engineer.Id).SelectMany(v => v.Equipments).Where(i => i.InventoryEquipmentId == used.InventoryEquipmentId))
                        item.Quantity -= used.Quantity;
                return r;
            });
            var folder = Directory.CreateDirectory(Path.Combine(server.RuntimeDir, "reports", received.ReportId.ToString())).FullName;
            foreach (var file in files)
            {
                await using var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName)));
                await file.CopyToAsync(stream);
                received.Files.Add(file.FileName);
            }
            server.Use(s => 0, true);
            return Results.Ok(new ServerCommunicationModel { ReportId = received.ReportId, Title = "Report Submitted", Message = $"Report for CSO {report.CsoNumber} received." });
        });

        // Calendar

        api.MapGet("CsoReport/GetEngCalendar/", (HttpRequest request) => Signed(request, e =>
        {
            var calendar = CalendarOf(server, e);
            return Results.Ok(server.Use(s => new CalendarDetailsByEngineerModel { Jobs = [.. calendar.Jobs], Holidays = [.. calendar.Holidays], Notes = [.. calendar.Notes] }));
        }));

        api.MapPost("CsoReport/UpdateEngHolidays/", (HttpRequest request, CalendarHolidaysServerPostModel[] days) => Signed(request, e => ChangeCalendar(server, e, c =>
            c.Holidays.AddRange(days.Where(d => c.Holidays.All(h => h.HolidayDate.Date != d.HolidayDate.Date)).Select(d => new CalendarHolidaysServerGetModel { HolidayDate = d.HolidayDate.Date })))));

        api.MapPost("CsoReport/RemoveEngHolidays/", (HttpRequest request, CalendarHolidaysServerPostModel[] days) => Signed(request, e => ChangeCalendar(server, e, c =>
            c.Holidays.RemoveAll(h => days.Any(d => d.HolidayDate.Date == h.HolidayDate.Date)))));

        api.MapPost("CsoReport/UpdateCalendarNotes/", (HttpRequest request, CalendarNotesServerPostModel[] notes) => Signed(request, e => ChangeCalendar(server, e, c =>
            c.Notes.AddRange(notes.Select(n => new CalendarNotesServerGetModel { Date = n.Date.Date, Location = n.Location, TimeRef = n.TimeReference })))));

        api.MapPost("CsoReport/RemoveCalendarNotes/", (HttpRequest request, CalendarNotesServerPostModel[] notes) => Signed(request, e => ChangeCalendar(server, e, c =>
            c.Notes.RemoveAll(n => notes.Any(p => p.Date.Date == n.Date.Date && p.Location == n.Location && p.TimeReference == n.TimeRef)))));

        // File repository

        api.MapGet("CsoReport/GetFilesInRepoV2", (HttpRequest request) => Signed(request, _ => Results.Ok(server.Use(s => s.Repository.ToArray()))));

        api.MapGet("CsoReport/GetFileInRepo/{id:int}", (HttpRequest request, int id) => Signed(request, _ =>
            server.Use(s => s.Repository.FirstOrDefault(f => f.FileId == id && id > 0)) is FileRepositoryPageListModel file
                ? Results.File(File.ReadAllBytes(server.RepositoryFile(file)), "application/octet-stream", file.Name + file.FileExt)
                : Results.NotFound()));

        // Van stock

        api.MapGet("VanStock/GetCurrentVanStock", (HttpRequest request) => Signed(request, e =>
            server.Use(s => s.VanStock.FirstOrDefault(v => v.EngineerId == e.Id)) is VanStock stock
                ? Results.Ok(new EngAppCurrentVanStockGroupModel { NewList = !stock.IsSetup, Equipments = stock.Equipments })
                : Results.NotFound()));

        // The initial count, once: a second submission is a conflict.
        api.MapPost("VanStock/PostInitialVanStock", (HttpRequest request, EngAppVanStockModel submitted) => Signed(request, e => server.Use(s =>
        {
            var stock = s.VanStock.FirstOrDefault(v => v.EngineerId == e.Id);
            if (stock == null) return Results.NotFound();
            if (stock.IsSetup) return Results.Conflict();
            foreach (var item in stock.Equipments)
                item.Quantity = submitted.EquipmentList.FirstOrDefault(x => x.InventoryEquipmentId == item.InventoryEquipmentId)?.Quantity ?? 0;
            stock.IsSetup = true;
            return Results.Ok();
        }, true)));
    }

    static IResult Signed(HttpRequest request, Func<Engineer, IResult> handle)
        => request.HttpContext.RequestServices.GetRequiredService<Server>().Caller(request) is Engineer engineer ? handle(engineer) : Results.Unauthorized();

    static Cso? FindCso(Server server, Engineer engineer, int cso)
        => server.Use(s => s.Csos.FirstOrDefault(c => c.Summary.CsoNumber == cso && c.Summary.EngineerId == engineer.Id));

    static Calendar CalendarOf(Server server, Engineer engineer) => server.Use(s =>
    {
        var calendar = s.Calendar.FirstOrDefault(c => c.EngineerId == engineer.Id);
        if (calendar == null) s.Calendar.Add(calendar = new Calendar { EngineerId = engineer.Id });
        return calendar;
    });

    static IResult ChangeCalendar(Server server, Engineer engineer, Action<Calendar> change)
    {
        var calendar = CalendarOf(server, engineer);
        server.Use(s => { change(calendar); return 0; }, true);
        return Results.Ok();
    }

    sealed record Credentials(string Email, string Password);
}
