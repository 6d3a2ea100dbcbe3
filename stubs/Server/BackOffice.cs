// Stand-in for the back office the app talks to: every path the app calls, served from the seed
// data in data/, with what the app sends stored in a runtime folder and changing later answers.
// It speaks the app's own request and response models (PascalCase JSON out, case-insensitive in).
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using telbevo.Models;
using telbevo.ViewModels;

namespace BackOffice;

/// <summary>
/// Server keeps one State in memory. At construction it loads the runtime folder's state.json if
/// that file exists, otherwise data/seed.json, so saved changes outlast a restart. Repository files
/// listed without a size are given their size on disk. Issue, Caller and Downloadable all go
/// through Use, which holds one lock and, when asked to record a change, rewrites the whole
/// state.json. Issue stores a random hex token with its expiry. Caller turns a "Bearer " header
/// back into its engineer only while that token is unexpired. Build registers the Server as a
/// singleton and hands it to Endpoints.Map.
/// </summary>
public sealed class Engineer
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Password { get; set; } = "";
}

public sealed class Cso
{
    public CsoListOnAppServer Summary { get; set; } = new();
    public CsoReportDownload Report { get; set; } = new();
    public SiteEquipmentOptionModel[] SiteEquipmentOptions { get; set; } = [];
    /// <summary>The engineer declined this visit (deleted it from the device).</summary>
    public bool Dismissed { get; set; }
}

public sealed class VanStock
{
    public int EngineerId { get; set; }
    public bool IsSetup { get; set; }
    public List<EngAppCurrentVanStockViewModel> Equipments { get; set; } = [];
}

public sealed class Calendar
{
    public int EngineerId { get; set; }
    public List<CalendarJobServerGetModel> Jobs { get; set; } = [];
    public List<CalendarHolidaysServerGetModel> Holidays { get; set; } = [];
    public List<CalendarNotesServerGetModel> Notes { get; set; } = [];
}

public sealed class Token
{
    public int EngineerId { get; set; }
    public DateTime Expires { get; set; }
}

public sealed class PushToken
{
    public int EngId { get; set; }
    public int DeviceOs { get; set; }
    public string Token { get; set; } = "";
}

public sealed class ReceivedReport
{
    public int ReportId { get; set; }
    public int EngineerId { get; set; }
    public CsoReportServer Report { get; set; } = new();
    /// <summary>The files received, by name, as stored in the runtime folder.</summary>
    public List<string> Files { get; set; } = [];
}

/// <summary>Everything the back office knows; saved to the runtime folder after each change.</summary>
public sealed class State
{
    public List<Engineer> Engineers { get; set; } = [];
    public List<ReportTypeModel> ReportTypes { get; set; } = [];
    public List<SiteEquipmentGlobalListForAppModel> SiteEquipmentGlobal { get; set; } = [];
    public List<Cso> Csos { get; set; } = [];
    public List<VanStock> VanStock { get; set; } = [];
    public List<Calendar> Calendar { get; set; } = [];
    public List<FileRepositoryPageListModel> Repository { get; set; } = [];
    public Dictionary<string, Token> Tokens { get; set; } = [];
    public List<string> PasswordResets { get; set; } = [];
    public List<PushToken> PushTokens { get; set; } = [];
    public List<DeleteAppCloudReportModel> DeletedCloudReports { get; set; } = [];
    public List<ReceivedReport> Reports { get; set; } = [];
}

public sealed class Server
{
    public static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true, WriteIndented = true };
    public static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(24);

    readonly object gate = new();
    readonly string dataDir, runtimeDir;

    public State State { get; }
    public string RuntimeDir => runtimeDir;

    public Server(string dataDir, string runtimeDir)
    {
        this.dataDir = dataDir;
        this.runtimeDir = Directory.CreateDirectory(runtimeDir).FullName;
        var saved = Path.Combine(this.runtimeDir, "state.json");
        State = JsonSerializer.Deserialize<State>(File.ReadAllText(File.Exists(saved) ? saved : Path.Combine(dataDir, "seed.json")), Json)!;
        foreach (var file in State.Repository.Where(f => f.FileId > 0 && f.FileSize.Length == 0))
            file.FileSize = $"{new FileInfo(RepositoryFile(file)).Length} B";
    }

    /// <summary>Reads or changes the state under the lock; a change is saved.</summary>
    public T Use<T>(Func<State, T> use, bool change = false)
    {
        lock (gate)
        {
            var result = use(State);
            if (change)
                File.WriteAllText(Path.Combine(runtimeDir, "state.json"), JsonSerializer.Serialize(State, Json));
            return result;
        }
    }

    public string Issue(int engineerId, DateTime expires)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        Use(s => s.Tokens[token] = new Token { EngineerId = engineerId, Expires = expires }, true);
        return token;
    }

    public string RepositoryFile(FileRepositoryPageListModel file) => Path.Combine(dataDir, "repository", $"{file.FileId}{file.FileExt}");

    /// <summary>The signed-in engineer of the request, or null (expired or unknown token).</summary>
    public Engineer? Caller(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ") ? header[7..] : "";
        return Use(s => s.Tokens.TryGetValue(token, out var t) && t.Expires > DateTime.UtcNow
            ? s.Engineers.FirstOrDefault(e => e.Id == t.EngineerId) : null);
    }

    /// <summary>The visits the engineer's device may download.</summary>
    public CsoListOnAppServer[] Downloadable(int engineerId) => Use(s => s.Csos
        .Where(c => c.Summary.EngineerId == engineerId && !c.Summary.IsDownloaded && !c.Dismissed)
        .Select(c => c.Summary).ToArray());

    public static WebApplication Build(string[] args, string? runtimeDir = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
            o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.Never;
        });
        var data = Path.Combine(AppContext.BaseDirectory, "data");
        var server = new Server(data, runtimeDir ?? builder.Configuration["runtime"] ?? Path.Combine(AppContext.BaseDirectory, "runtime"));
        builder.Services.AddSingleton(server);
        var app = builder.Build();
        Endpoints.Map(app, server);
        return app;
    }
}
