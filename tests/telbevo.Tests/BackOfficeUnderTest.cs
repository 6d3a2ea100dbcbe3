using System.Net;
using System.Net.Sockets;
using System.Text;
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

    /// <summary>
    /// A server on a free loopback port that answers one request with 200 and the body given, or
    /// with only the first half of it (the connection drops mid-download); its API address.
    /// </summary>
    public static string AnswersOnce(string body, bool cut = false)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _ = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            listener.Stop();
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
            var bytes = Encoding.UTF8.GetBytes(body);
            await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n"));
            await stream.WriteAsync(bytes.AsMemory(0, cut ? bytes.Length / 2 : bytes.Length));
        });
        return $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/api/";
    }
}
