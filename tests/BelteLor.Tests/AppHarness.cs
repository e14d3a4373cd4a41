using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BelteLor.Classes;
using BelteLor.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelteLor.Tests;

/// <summary>
/// A fresh PDV web API stand-in (stubs/PdvWebApi, built by test.sh) on a free loopback port,
/// seeded with its default seed, for one test.
/// </summary>
internal sealed class StubServer : IDisposable
{
    private readonly Process _process;
    public Uri Url { get; }

    private StubServer(Process process, Uri url)
    {
        _process = process;
        Url = url;
    }

    public static StubServer Start(string? seed = null)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent!;
        var dll = Path.Combine(dir.FullName, "stubs", "PdvWebApi", "bin", "Debug", "net10.0", "PdvWebApi.dll");
        var url = new Uri($"http://127.0.0.1:{port}");
        var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url.ToString().TrimEnd('/')} {(seed == null ? "" : $"\"{seed}\"")}")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        using var probe = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try
            {
                if (Task.Run(() => probe.GetAsync(new Uri(url, "/api/v1/plus"))).Result.StatusCode == HttpStatusCode.Unauthorized)
                    return new StubServer(process, url);
            }
            catch (AggregateException)
            {
            }
            Thread.Sleep(200);
        }
        throw new InvalidOperationException("The PDV web API stand-in did not start");
    }

    public void Dispose()
    {
        try { _process.Kill(); } catch (InvalidOperationException) { }
        _process.Dispose();
    }
}

/// <summary>
/// The program's services composed as Program.Main composes them (without the Polly policies),
/// against a stand-in, with the user logged in and the data folder in a temporary root.
/// </summary>
internal sealed class AppHarness : IDisposable
{
    public StubServer Stub { get; }
    public ServiceProvider Services { get; }
    public VarGlobalsService Globals { get; }
    public string Root { get; }

    private AppHarness(StubServer stub, ServiceProvider services, string root)
    {
        Stub = stub;
        Services = services;
        Root = root;
        Globals = services.GetRequiredService<VarGlobalsService>();
    }

    public static async Task<AppHarness> StartAsync(bool login = true, string? seed = null)
    {
        var stub = StubServer.Start(seed);
        var root = Path.Combine(Path.GetTempPath(), "beltelor-app-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "data"));
        var settings = Path.Combine(root, "data", "settings.json");
        File.WriteAllText(settings, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json"))
            .Replace("http://127.0.0.1:5080", stub.Url.ToString().TrimEnd('/')));

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton(sp => (IConfiguration)typeof(FrmMain).Assembly.GetType("BelteLor.Program")!
            .GetProperty("Configuration", BindingFlags.Static | BindingFlags.Public)!.GetValue(null)!);
        services.AddSingleton<VarGlobalsService>();
        services.AddSingleton<SubsFunctions>();
        services.AddSingleton<IOrderAuditStore, SqliteOrderAuditStore>();
        services.AddTransient<FrmMain>();
        services.AddTransient<FrmAuditDb>();
        services.AddTransient<FrmDiets_v1>();
        services.AddTransient<FrmData>();
        services.AddTransient<FrmCatalogs>();
        services.AddSingleton<ITokenStore, DpapiTokenStore>();
        services.AddSingleton<TokenProvider>();
        services.AddTransient<Auth>();
        services.AddTransient<JwtRefreshHandler>();
        services.AddTransient<LoggingHandler>();
        services.AddHttpClient("AuthApi", c => c.BaseAddress = stub.Url).AddHttpMessageHandler<LoggingHandler>();
        services.AddSingleton(sp => new AuthApi(sp.GetRequiredService<IHttpClientFactory>().CreateClient("AuthApi"),
            sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<AuthApi>>()));
        services.AddHttpClient<HttpRequestsClient>(c => c.BaseAddress = stub.Url)
            .AddHttpMessageHandler<JwtRefreshHandler>()
            .AddHttpMessageHandler<LoggingHandler>();

        var harness = new AppHarness(stub, services.BuildServiceProvider(), root);
        harness.ReloadConfiguration();
        harness.Globals.GlobalRootDocsPath = root + "/";
        harness.Globals.GlobalSettingsFile = true;
        // Started minimized, the program keeps its informative message boxes to itself.
        harness.Globals.GlobalStartMinimized = true;
        if (login)
            Assert.NotNull(await harness.Services.GetRequiredService<Auth>().LoginAsync("admin", "admin123"));
        else
            await harness.Services.GetRequiredService<ITokenStore>().ClearAsync();
        return harness;
    }

    /// <summary>
    /// The main window, shown as the program shows it: FrmMain_Load resumes the stored session,
    /// loads the catalogs and the active meal's orders.
    /// </summary>
    public async Task<FrmMain> MainFormAsync()
    {
        var form = Services.GetRequiredService<FrmMain>();
        form.Show();
        var meal = Ui.Field<Label>(form, "lblMeal");
        for (var i = 0; i < 600 && meal.Text.Length == 0; i++) await Task.Delay(100);
        Assert.NotEqual("", meal.Text);
        return form;
    }

    public HttpRequestsClient Api => Services.GetRequiredService<HttpRequestsClient>();

    /// <summary>What a restart reads: the configuration built again from data/settings.json.</summary>
    public void ReloadConfiguration()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["RootDataPath"] = Root + "/" })
            .AddJsonFile(Path.Combine(Root, "data", "settings.json"), optional: false, reloadOnChange: false)
            .Build();
        typeof(FrmMain).Assembly.GetType("BelteLor.Program")!
            .GetProperty("Configuration", BindingFlags.Static | BindingFlags.Public)!.SetValue(null, configuration);
    }

    public void Dispose()
    {
        Services.Dispose();
        Stub.Dispose();
    }
}

/// <summary>
/// Runs a test body on a thread with a Windows Forms message loop, as the program's forms expect,
/// reaches their private members, and answers the dialogs that they open.
/// </summary>
internal static class Ui
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    private static readonly Queue<Func<Form, bool>> Answers = new();

    private static readonly Lazy<SynchronizationContext> UiThread = new(() =>
    {
        // One thread with a message loop serves every test: Mono's Windows Forms does not take a
        // second UI thread once the first one has ended its loop.
        SynchronizationContext? context = null;
        Exception? failure = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            try
            {
                context = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(context);
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (_, _) => AnswerOpenDialog();
                timer.Start();
            }
            catch (Exception ex) { failure = ex; }
            ready.Set();
            if (failure == null) Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        // Lazy keeps this exception, so every UI test fails at once with it.
        if (failure != null) throw new InvalidOperationException("The tests' UI thread did not start", failure);
        return context!;
    });

    public static void Run(Func<Task> body)
    {
        Exception? failure = null;
        var finished = false;
        using var done = new ManualResetEventSlim();
        UiThread.Value.Post(async _ =>
        {
            try { await body(); finished = true; }
            catch (Exception ex) { failure = ex; }
            finally
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
                Answers.Clear();
                done.Set();
            }
        }, null);
        if (!done.Wait(TimeSpan.FromMinutes(3))) throw new TimeoutException("UI test did not finish");
        if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        Assert.True(finished, "UI test body did not run to its end");
    }

    /// <summary>Answers the next modal dialog by clicking its button with this text ("Yes", "OK", ...).</summary>
    public static void Answer(string button) => Answers.Enqueue(form => Click(form, button));

    /// <summary>Answers the next message box with "OK" and hands its text to the test.</summary>
    public static void AnswerMessage(Action<string> said) => Answers.Enqueue(dialog =>
    {
        // Mono's message box draws its text itself and keeps it in a field.
        said(dialog.GetType().GetField("msgbox_text", Members)?.GetValue(dialog) as string ?? "");
        return Click(dialog, "OK");
    });

    /// <summary>Answers the next modal dialog with an action of the test's own.</summary>
    public static void Answer(Func<Form, bool> handler) => Answers.Enqueue(handler);

    private static void AnswerOpenDialog()
    {
        if (Answers.Count == 0) return;
        var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
        if (dialog != null && Answers.Peek()(dialog)) Answers.Dequeue();
    }

    public static bool Click(Control parent, string text)
    {
        var button = All(parent).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == text);
        button?.PerformClick();
        return button != null;
    }

    public static IEnumerable<Control> All(Control parent)
        => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    public static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, Members)!.GetValue(target)!;

    public static object? Call(object target, string name, params object?[] args)
        => target.GetType().GetMethods(Members).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);

    public static Task CallAsync(object target, string name, params object?[] args) => (Task)Call(target, name, args)!;

    /// <summary>Raises a control's event handler as a click does, and waits for its async work to settle.</summary>
    public static async Task Handler(object target, string name, int settleMs = 1500)
    {
        Call(target, name, target, EventArgs.Empty);
        await Task.Delay(settleMs);
    }
}
