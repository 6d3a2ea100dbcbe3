using BackOffice;
using Microsoft.AspNetCore.Builder;

namespace telbevo.Tests;

/// <summary>The back office stand-in, in process on a free loopback port, with its own runtime folder.</summary>
public sealed class BackOfficeUnderTest : IDisposable
{
    readonly WebApplication app;
    public Server Server { get; }
    public string ApiUrl { get; }

    public const string Email = "alex.morgan@example.com";
    public const string Password = "service-alex";

    public BackOfficeUnderTest()
    {
        app = Server.Build(["--urls", "http://127.0.0.1:0"], Path.Combine(Path.GetTempPath(), "telbevo-tests", "server-" + Guid.NewGuid().ToString("N")));
        app.StartAsync().GetAwaiter().GetResult();
        Server = app.Services.GetRequiredService<Server>();
        ApiUrl = app.Urls.First().TrimEnd('/') + "/api/";
    }

    public State State => Server.State;

    /// <summary>A token for Alex (engineer 7), valid or already expired.</summary>
    public string Token(bool expired = false) => Server.Issue(7, expired ? DateTime.UtcNow.AddMinutes(-1) : DateTime.UtcNow.AddHours(1));

    public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
}
