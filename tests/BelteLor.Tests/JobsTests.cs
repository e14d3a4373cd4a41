/*
 * Runs two jobs end to end against a web API that StubServer starts with its default seed. The
 * first test builds the HTTP pipeline by hand from AuthApi, TokenProvider, JwtRefreshHandler,
 * HttpRequestsClient and SubsFunctions. It checks that an order fetch with an already expired
 * access token still succeeds. The second copies the test output to a temporary folder and runs it
 * as a separate mono process with command-line switches. It checks the order snapshot files and
 * the SQLite audit rows that run leaves. PdfText turns a generated PDF into text and is shared
 * with OrdersTests.
 */
using System.Data;
using System.Diagnostics;
using BelteLor.Classes;
using BelteLor.Models;
using Microsoft.Extensions.Logging.Abstractions;

namespace BelteLor.Tests;

/// <summary>
/// Jobs run through the program's own classes against a PDV web API stand-in with its default seed.
/// </summary>
public class JobsTests
{
    [Fact]
    public async Task ExpiredAccessToken_IsRefreshedBeforeTheCall()
    {
        using var stub = StubServer.Start();
        var PdvUrl = stub.Url;
        var authApi = new AuthApi(new HttpClient { BaseAddress = PdvUrl }, NullLogger<AuthApi>.Instance);
        // A real login against the seeded admin account gives a valid refresh token, which the
        // expired pair below reuses so that a refresh can succeed.
        var tokens = (await authApi.LoginAsync(new LoginRequest { Username = "admin", Password = "admin123" }))!;

        var provider = new TokenProvider(authApi, new DpapiTokenStore(NullLogger<DpapiTokenStore>.Instance), NullLogger<TokenProvider>.Instance);
        // An expiry one minute in the past makes the stored pair expired, so the first
        // authenticated request has to refresh before it is sent.
        var expired = new TokenPair { AccessToken = tokens.AccessToken, RefreshToken = tokens.RefreshToken, TokenType = "Bearer", ExpiresAtUtc = DateTimeOffset.UtcNow.AddMinutes(-1) };
        await provider.SetTokensAsync(expired);

        var globals = new VarGlobalsService();
        // JwtRefreshHandler sits in front of a plain HttpClientHandler, so every request from the
        // client below passes through it.
        var pipeline = new JwtRefreshHandler(provider, NullLogger<JwtRefreshHandler>.Instance) { InnerHandler = new HttpClientHandler() };
        var client = new HttpRequestsClient(new HttpClient(pipeline) { BaseAddress = PdvUrl }, globals, NullLogger<HttpRequestsClient>.Instance);
        var subs = new SubsFunctions(globals, client);

        var orders = await subs.FetchAssistOrdersAsync("DESAYUNO");

        Assert.True(globals.GlobalIsWebApiHealthy);
        // A different refresh token from the one the login returned shows that a refresh exchanged
        // the pair, rather than the expired token being sent unchanged.
        Assert.NotEqual(tokens.RefreshToken, (await provider.EnsureFreshAsync())!.RefreshToken);
        Assert.NotEmpty(orders.Rows);
    }

    [Fact]
    public async Task UnattendedRun_EndsCleanlyWithoutASession_AndWithOneSendsTheMealsOrdersWithKnownPlus()
    {
        using var stub = StubServer.Start();
        var PdvUrl = stub.Url;
        var authApi = new AuthApi(new HttpClient { BaseAddress = PdvUrl }, NullLogger<AuthApi>.Instance);
        var tokenStore = new DpapiTokenStore(NullLogger<DpapiTokenStore>.Instance);
        // Clearing the store makes the first run start without a session, whatever earlier runs
        // left behind.
        await tokenStore.ClearAsync();

        // The program is installed in a folder of its own and started from another one, as a
        // scheduled task does: it reads appsettings.json beside itself.
        var root = Path.Combine(Path.GetTempPath(), "beltelor-run-" + Guid.NewGuid().ToString("N"));
        var exeDir = AppDomain.CurrentDomain.BaseDirectory;
        var exe = Path.Combine(root, "BelteLor.exe");
        foreach (var file in Directory.GetFiles(exeDir, "*", SearchOption.AllDirectories))
        {
            // Makes the path relative to exeDir; TrimEnd plus one skips exactly one separator, so
            // "/x/bin/" and "/x/bin/a/b.dll" give "a/b.dll" whether or not exeDir ends in a slash.
            var copy = Path.Combine(root, file.Substring(exeDir.TrimEnd('/').Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        // Puts the data root (with its trailing slash) inside the temporary folder, so the run
        // writes data/orders and data/orders_audit.db there, and points the API URL at the test
        // server.
        File.WriteAllText(Path.Combine(root, "appsettings.json"),
            $"{{ \"RootDataPath\": \"{root}/\", \"PdvWebApiUrl\": \"{PdvUrl}\" }}");
        // The fixed local address in the shipped settings.json is replaced by the server's URL,
        // without a trailing slash to match the form used in the file.
        File.WriteAllText(Path.Combine(root, "settings.json"),
            File.ReadAllText(Path.Combine(exeDir, "settings.json")).Replace("http://127.0.0.1:5080", PdvUrl.ToString().TrimEnd('/')));

        void Run()
        {
            // The working directory is the temp folder, not root, so the program has to find its
            // configuration beside the executable rather than in the current directory.
            var psi = new ProcessStartInfo("mono", $"\"{exe}\" /meal:COMIDA /sendorders /minimized") { WorkingDirectory = Path.GetTempPath(), UseShellExecute = false };
            // MONO_IOMAP=all makes mono tolerate differences in path case and separators.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using var process = Process.Start(psi)!;
            // A run that waits on a dialog or hangs fails after two minutes instead of blocking
            // the suite.
            Assert.True(process.WaitForExit(120_000), "the unattended run did not close by itself");
            Assert.Equal(0, process.ExitCode);
        }

        // With no stored session the run ends cleanly, sending nothing.
        Run();
        // Passes both when the orders folder was never created and when it exists but is empty.
        Assert.False(Directory.Exists(Path.Combine(root, "data", "orders")) && Directory.GetFiles(Path.Combine(root, "data", "orders")).Length > 0);

        // A fresh login saved into the same store gives the second run a session.
        await tokenStore.SaveAsync((await authApi.LoginAsync(new LoginRequest { Username = "admin", Password = "admin123" }))!);
        Run();

        Assert.Single(Directory.GetFiles(Path.Combine(root, "data", "orders"), "order_*_COMIDA.json"));
        using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={Path.Combine(root, "data", "orders_audit.db")}");
        connection.Open();
        using var command = connection.CreateCommand();
        // Returns one row per audited send, with a correlated count of that send's detail rows as
        // the fifth column.
        command.CommandText = "SELECT a.send_mode, a.orders_count, a.succeeded, a.failed, (SELECT COUNT(*) FROM order_send_audit_detail d WHERE d.audit_id = a.id) FROM order_send_audit a";
        using var reader = command.ExecuteReader();
        Assert.True(reader.Read());
        // Of the four lunch orders, two have a diet that today's menu lacks and are not sent.
        Assert.Equal("silent", reader.GetString(0));
        // Only the two lunch orders that have PLUs are counted: two sent, two succeeded, none
        // failed, and two detail rows.
        Assert.Equal(2, reader.GetInt32(1));
        Assert.Equal(2, reader.GetInt32(2));
        Assert.Equal(0, reader.GetInt32(3));
        Assert.Equal(2, reader.GetInt32(4));
        // A single audit row also shows that the run without a session wrote no audit.
        Assert.False(reader.Read());
    }

    internal static string PdfText(string path)
    {
        // "-" makes pdftotext write to standard output, which is redirected here.
        var psi = new ProcessStartInfo("pdftotext", $"\"{path}\" -") { RedirectStandardOutput = true, UseShellExecute = false };
        using var process = Process.Start(psi)!;
        // Reading all the output before WaitForExit keeps the child from blocking on a full pipe.
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }
}
