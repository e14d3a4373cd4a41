/*
 * Starts a Windows Forms app and runs its main form until it closes. It refuses a second process
 * with the same name, builds configuration from appsettings.json in the executable folder plus an
 * optional settings.json under a data root, and registers services, forms and two HTTP clients in
 * a dependency-injection container. It then routes Serilog to console and three rolling files
 * split by a "requests" property, and logs start and close around the form. The configuration must
 * be built before the registrations read the timeout and URL. Logging and
 * ApplicationConfiguration.Initialize must both run before the form is resolved and run.
 */
using System.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;
using Serilog;
using Serilog.Exceptions;
using BelteLor.Classes;

namespace BelteLor;

/// <summary>
/// Punto de entrada de la aplicación SierraHub.
/// Responsabilidades: garantizar instancia única, cargar configuración y
/// crear la ventana principal.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Assigned once in Main before the container is built; until then it holds null despite its
    /// non-nullable type.
    /// </summary>
    public static IConfiguration Configuration { get; private set; } = null!;

    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread for dialogs, clipboard and
    /// other COM-based features.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // GetCommandLineArgs puts the executable path at index 0, which is why the parser starts
        // at index 1.
        var cliOptions = ParseCommandLineArgs(Environment.GetCommandLineArgs());
        // The count includes this process, so more than one means any other process with the same
        // name exists, wherever it was launched from; with the minimized switch the second copy
        // exits without a dialog.
        if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
        {
            if (!cliOptions.StartMinimized)
            {
                MessageBox.Show("Application already running!!", "Error!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return;
        }

        // Records whether settings.json was added as a source; it is stored in GlobalSettingsFile
        // once the globals exist.
        var bConfigSettings = false;
        // The executable's folder, not the current directory, so a launch from a shortcut or
        // scheduler with another working directory still finds appsettings.json.
        var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var appSettingsPath = Path.Combine(baseDirectory, "appsettings.json");

        if (!File.Exists(appSettingsPath))
        {
            if (!cliOptions.StartMinimized)
            {
                MessageBox.Show("Appsettings.json not found!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return;
        }

        // appsettings.json is mandatory here (optional: false), so a file deleted between the
        // check and the build would throw.
        var builder = new ConfigurationBuilder()
            .SetBasePath(baseDirectory)
            .AddJsonFile(appSettingsPath, optional: false, reloadOnChange: true);

        // Leer la ruta de datos antes de cargar settings.json
        var rootPath = builder.Build()["RootDataPath"] ?? @"C:\SierraDocs\WebApi_Solvelin_Orders\";
        // The builder is built once early with only appsettings.json, just to read RootDataPath; a
        // root of "D:\Docs" gives "D:\Docs\data\settings.json".
        var settingsPath = Path.Combine(rootPath, "data", "settings.json");

        if (File.Exists(settingsPath))
        {
            bConfigSettings = true;
            // optional: true keeps later builds from failing if the file is removed after this
            // check.
            builder.AddJsonFile(settingsPath, optional: true, reloadOnChange: true);
        }
        else
        {
            // Intentar copiar settings.json desde la raíz de la aplicación
            try
            {
                // The data folder is created first, so the copy works on a first start; any
                // failure leaves bConfigSettings false and the app runs on appsettings.json alone.
                Directory.CreateDirectory(Path.GetDirectoryName(settingsPath)!);
                // File.Copy does not overwrite and throws if settings.json is absent from the
                // executable folder, which lands in the catch below.
                File.Copy(Path.Combine(baseDirectory, "settings.json"), settingsPath);
                bConfigSettings = true;
                builder.AddJsonFile(settingsPath, optional: true, reloadOnChange: true);
            }
            catch (Exception)
            {
                if (!cliOptions.StartMinimized)
                {
                    MessageBox.Show("settings.json not found, but continuing...", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        // Sources added later win on equal keys, so values in settings.json override those in
        // appsettings.json.
        Configuration = builder.Build();

        var services = new ServiceCollection();
        // Registered under IConfiguration, the property's static type, so consumers inject the
        // same built instance.
        services.AddSingleton(Configuration);

        //-------------------- Services ------------------

        // Servicio global de solo lectura (inyectado donde se necesite)
        services.AddSingleton<VarGlobalsService>();
        services.AddSingleton<SubsFunctions>();

        // Lee la URL del HttpClient desde appsettings.json
        // A value that is not a number keeps the default of 15 seconds.
        if (!int.TryParse(Configuration["HttpClientTimeOut"] ?? "15", out var timeOut)) timeOut = 15;
        // A missing key falls back here, while a present but blank value is caught by the check
        // below.
        var baseUrl = Configuration["PdvWebApiUrl"] ?? "https://api-pdv.orders.example";

        // Fallback if empty
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            baseUrl = "https://api-pdv.orders.example";
        }

        // Ensure it has a scheme
        if (!(baseUrl.StartsWith("http://") || baseUrl.StartsWith("https://")))
        {
            baseUrl = "http://" + baseUrl;
        }

        // Fin de lectura URL

        services.AddTransient<IDbOrdersOperations, DbOrdersOperations>();
        // DbOrdersOperations is created anew on every resolve, while the audit store is one shared
        // instance for the container's lifetime.
        services.AddSingleton<IOrderAuditStore, SqliteOrderAuditStore>();

        // Token providers
        services.AddTransient<FrmMain>();
        // Forms are transient, so each resolve yields a new form; FrmMain is resolved once, at
        // Application.Run.
        services.AddTransient<FrmAuditDb>();
        services.AddTransient<FrmDiets_v1>();
        services.AddTransient<FrmData>();
        services.AddTransient<FrmCatalogs>();
        // The token store and provider are singletons, so every consumer shares one cached token
        // state.
        services.AddSingleton<ITokenStore, DpapiTokenStore>();
        services.AddSingleton<TokenProvider>();
        services.AddTransient<Auth>();

        // AuthApi: HttpClient sin JwtRefreshHandler, solo con LoggingHandler
        services
            .AddHttpClient("AuthApi", client =>
            {
                // Applied each time the factory creates the "AuthApi" client; this client has no
                // JwtRefreshHandler.
                client.BaseAddress = new Uri(baseUrl);
                client.Timeout = TimeSpan.FromSeconds(timeOut);
            })
            .AddHttpMessageHandler<LoggingHandler>();

        // Handlers are resolved when a client pipeline is built, after BuildServiceProvider, so
        // registering them after AddHttpClient still works.
        services.AddTransient<JwtRefreshHandler>();
        services.AddTransient<LoggingHandler>();
        // AuthApi is built once and keeps the single HttpClient it receives here for the rest of
        // the run.
        services.AddSingleton<AuthApi>(sp =>
        {
            var factory = sp.GetRequiredService<IHttpClientFactory>();
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<AuthApi>>();
            return new AuthApi(factory.CreateClient("AuthApi"), logger);
        });
        // NOTA: CreateClient("AuthApi") usa la configuración AddHttpClient("AuthApi") + handler (Logging).

        // Resilience policies: 3 retries (exponential backoff) for transient errors + circuit breaker
        services.AddHttpClient<HttpRequestsClient>(client =>
        {
            // HttpClient.Timeout covers the whole handler chain, retries and their waits included,
            // so the default 15 s bounds all attempts plus the 2 + 4 + 8 s delays together. The
            // first handler added is outermost: JwtRefreshHandler, then LoggingHandler, then
            // retry, with the circuit breaker innermost, so every retry attempt passes through the
            // breaker and LoggingHandler sees only the final outcome.
            client.BaseAddress = new Uri(baseUrl);
            client.Timeout = TimeSpan.FromSeconds(timeOut);
        })
        // NOTA: HttpRequestsClient usa DelegatingHandlers en pipeline: JwtRefreshHandler + LoggingHandler + Polly.
        .AddHttpMessageHandler<JwtRefreshHandler>()
        .AddHttpMessageHandler<LoggingHandler>()
        // 3 retries with exponential backoff (2s, 4s, 8s) for transient HTTP errors + 429
        .AddPolicyHandler(GetRetryPolicy())
        // Circuit breaker: pause requests after 5 consecutive failures
        .AddPolicyHandler(GetCircuitBreakerPolicy());

        // Disposing the provider at the end of the using block also disposes the singletons it
        // created.
        var serviceProvider = services.BuildServiceProvider();

        using (serviceProvider)
        {
            var varGlobals = serviceProvider.GetRequiredService<VarGlobalsService>();
            // VarGlobalsService is a singleton, so values set here are seen by every service and
            // form that resolves it.
            varGlobals.GlobalRootDocsPath = rootPath;

            // Crear carpetas data y logs si no existen
            var dataPath = Path.Combine(varGlobals.GlobalRootDocsPath, "data");
            // CreateDirectory does nothing when the folder already exists, so this is safe on
            // every start.
            Directory.CreateDirectory(dataPath);

            var logsPath = Path.Combine(varGlobals.GlobalRootDocsPath, "logs");
            Directory.CreateDirectory(logsPath);

            // The trailing backslash makes GlobalPathLog a folder prefix for callers that
            // concatenate file names onto it.
            varGlobals.GlobalPathLog = Path.Combine(varGlobals.GlobalRootDocsPath, "logs" + @"\");
            // Unlike the timeout above, a non-numeric value here throws and stops startup before
            // any logger exists.
            varGlobals.GlobalLogDaysHistory = int.Parse(Configuration["LogDaysHistory"] ?? "21");
            varGlobals.GlobalRequestContentLog = bool.Parse(Configuration["RequestContentLog"] ?? "false");

            // The trailing underscore separates the name from the date that Serilog's daily
            // rolling inserts before the extension.
            var logPath = Path.Combine(varGlobals.GlobalPathLog, varGlobals.GlobalFileName + "_.log");
            var logPathRequests = Path.Combine(varGlobals.GlobalPathLog, varGlobals.GlobalFileName + "_requests_.log");
            var logPathError = Path.Combine(varGlobals.GlobalPathLog, varGlobals.GlobalFileName + "_error_.log");

            // Command-line choices are copied into the globals so forms can read them without
            // re-parsing.
            varGlobals.GlobalStartupMeal = cliOptions.Meal;
            varGlobals.GlobalSendOrders = cliOptions.SendOrders;
            varGlobals.GlobalStartMinimized = cliOptions.StartMinimized;
            varGlobals.GlobalDevMode = cliOptions.DevMode;

            // Inicializar Serilog como primer logger del sistema
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .Enrich.WithProperty("AppGuid", varGlobals.GlobalAppGuid.Split("-").LastOrDefault()!)
                .Enrich.WithExceptionDetails(new Serilog.Exceptions.Core.DestructuringOptionsBuilder())
                .Enrich.FromLogContext()
                .MinimumLevel.Verbose()
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")

                // Logs excluding request-flagged events → main log file
                .WriteTo.Logger(l => l
                    .WriteTo.File(logPath,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss,fff} {Level:u3} {AppGuid} - {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: 10485760, // -> 10 MB
                        rollingInterval: Serilog.RollingInterval.Day,
                        rollOnFileSizeLimit: true,
                        shared: true,
                        retainedFileCountLimit: 28,
                        retainedFileTimeLimit: TimeSpan.FromDays(varGlobals.GlobalLogDaysHistory))
                    .Filter.ByExcluding(e => e.Properties.ContainsKey("requests"))
                    .Filter.ByExcluding("RequestPath like '/health%' and StatusCode < 400"))

                // Warning and error logs excluding request-flagged events → error file
                .WriteTo.Logger(l => l
                    .WriteTo.File(logPathError,
                        restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Warning,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss,fff} {Level:u3} {AppGuid} - {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: 10485760, // -> 10 MB
                        rollingInterval: Serilog.RollingInterval.Day,
                        rollOnFileSizeLimit: true,
                        shared: true,
                        retainedFileCountLimit: 28,
                        retainedFileTimeLimit: TimeSpan.FromDays(varGlobals.GlobalLogDaysHistory))
                    .Filter.ByExcluding(e => e.Properties.ContainsKey("requests"))
                    .Filter.ByExcluding("RequestPath like '/health%' and StatusCode < 400"))

                // Request log only (events with {requests: true} flag) → requests file
                .WriteTo.Logger(l => l
                    .WriteTo.File(logPathRequests,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss,fff} {Level:u3} {AppGuid} - {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: 10485760, // -> 10 MB
                        rollingInterval: Serilog.RollingInterval.Day,
                        rollOnFileSizeLimit: true,
                        shared: true,
                        retainedFileCountLimit: 28,
                        retainedFileTimeLimit: TimeSpan.FromDays(varGlobals.GlobalLogDaysHistory))
                    .Filter.ByIncludingOnly(e => e.Properties.ContainsKey("requests"))
                    .Filter.ByExcluding("RequestPath like '/health%' and StatusCode < 400"))

                .CreateLogger();

            // The empty handler discards Serilog's own diagnostic messages, such as sink failures.
            // In the logger built above, every event goes to the console. Events without a
            // "requests" property go to the main file, and Warning and above also to the error
            // file. Events carrying that property go only to the requests file. All three files
            // drop events whose RequestPath starts with /health and whose StatusCode is below 400.
            // Each file rolls daily or at 10 MB and keeps at most 28 files, none older than
            // LogDaysHistory days.
            Serilog.Debugging.SelfLog.Enable(msg =>
            {
            });

            // Written once without the property for the main log, then again inside the pushed
            // scope so the requests log gets it; the console shows both.
            Serilog.Log.Information("*** Starting {app} ***", varGlobals.GlobalFileName);

            // Tag this log with requests: true so it goes to the requests log
            using (Serilog.Context.LogContext.PushProperty("requests", true))
            {
                Serilog.Log.Information("*** Starting {app} ***", varGlobals.GlobalFileName);
            }

            // Set before the form is created so forms reading it see the final value.
            varGlobals.GlobalSettingsFile = bConfigSettings;

            // Applies the Windows Forms startup settings; it must run before any form is
            // constructed, which is why FrmMain is resolved only on the next line.
            ApplicationConfiguration.Initialize();

            // Run blocks until the main form closes; everything below is shutdown.
            Application.Run(serviceProvider.GetRequiredService<FrmMain>());

            // Serilog: logging de cierre
            Serilog.Log.Information("*** Closing {app} ***", varGlobals.GlobalFileName);

            // Tag this log with requests: true so it goes to the requests log
            using (Serilog.Context.LogContext.PushProperty("requests", true))
            {
                Serilog.Log.Information("*** Closing {app} ***", varGlobals.GlobalFileName);
            }
            // Flushes and closes the file sinks so the closing lines reach disk before exit.
            Serilog.Log.CloseAndFlush();

            Application.ExitThread();
            Application.Exit();
        }
    }

    /// <summary>
    /// Each argument may start with any number of '/' or '-' and uses ':' or '=' between key and
    /// value; keys are case-insensitive and unknown ones are ignored. "--Meal=cena" becomes key
    /// "meal" with value "cena" and ends as "CENA". Flag switches ignore any value, so "/s:false"
    /// still turns sending on.
    /// </summary>
    private static CommandLineOptions ParseCommandLineArgs(string[] args)
    {
        string? meal = null;
        var sendOrders = false;
        var startMinimized = false;
        var devMode = false;

        for (var index = 1; index < args.Length; index++)
        {
            var rawArg = args[index];
            if (string.IsNullOrWhiteSpace(rawArg))
            {
                continue;
            }

            var normalized = rawArg.Trim();
            var dashPrefix = 0;
            while (dashPrefix < normalized.Length && (normalized[dashPrefix] is '/' or '-'))
            {
                dashPrefix++;
            }

            if (dashPrefix > 0)
            {
                normalized = normalized[dashPrefix..];
            }

            // An argument made only of dashes or slashes, such as "--", is skipped.
            if (normalized.Length == 0)
            {
                continue;
            }

            // Only the first ':' splits, so "meal=a=b" becomes "meal:a:b" with the value "a:b".
            normalized = normalized.Replace('=', ':');
            string key;
            string? value = null;

            var separatorIndex = normalized.IndexOf(':');
            if (separatorIndex >= 0)
            {
                key = normalized[..separatorIndex];
                value = normalized[(separatorIndex + 1)..];
            }
            else
            {
                key = normalized;
            }

            switch (key.ToLowerInvariant())
            {
                case "meal":
                case "m":
                    // For "/m comida" the value comes from the next argument, and index is
                    // advanced so that argument is not parsed again as a key; a next argument
                    // starting with '/' or '-' is left as its own switch.
                    if (string.IsNullOrWhiteSpace(value) && index + 1 < args.Length)
                    {
                        var candidate = args[index + 1].Trim();
                        if (!string.IsNullOrWhiteSpace(candidate) &&
                            !candidate.StartsWith("/", StringComparison.Ordinal) &&
                            !candidate.StartsWith("-", StringComparison.Ordinal))
                        {
                            value = candidate;
                            index++;
                        }
                    }

                    // An unrecognised meal gives an empty string rather than null, and a later
                    // meal switch overwrites an earlier one.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        meal = NormalizeMeal(value);
                    }
                    break;
                case "sendorder":
                case "sendorders":
                case "s":
                    sendOrders = true;
                    break;
                case "minimized":
                case "min":
                    startMinimized = true;
                    break;
                case "dev":
                case "debug":
                    devMode = true;
                    break;
            }
        }

        return new CommandLineOptions(meal, sendOrders, startMinimized, devMode);
    }

    /// <summary>
    /// Matching ignores case and surrounding spaces: " desayuno " gives "DESAYUNO", while "lunch"
    /// gives an empty string.
    /// </summary>
    private static string NormalizeMeal(string meal)
    {
        var normalized = meal.Trim().ToUpperInvariant();
        return normalized switch
        {
            "DESAYUNO" => "DESAYUNO",
            "COMIDA" => "COMIDA",
            "CENA" => "CENA",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Polly resilience: 3 retries with exponential backoff for transient HTTP errors and HTTP 429.
    /// Uses the built-in WaitAndRetryAsync extension for HttpResponseMessage policies.
    /// </summary>
    internal static IAsyncPolicy<System.Net.Http.HttpResponseMessage> GetRetryPolicy()
    {
        // Handles HttpRequestException, 5xx and 408, plus 429. Attempt n waits 2^n seconds: 2, 4,
        // then 8 s, for up to four sends in all. Each retry is logged with the exception message
        // or, failing that, the status code.
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .OrResult(msg => msg.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryAttempt, context) =>
                {
                    Serilog.Log.Warning("Polly Retry #{RetryAttempt} after {Delay}s. Error: {Outcome}.",
                        retryAttempt, timespan.TotalSeconds, outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString());
                });
    }

    /// <summary>
    /// Polly circuit breaker: pauses HTTP requests after 5 consecutive failures for 10 seconds.
    /// In Half-Open state it allows only one test request to verify recovery.
    /// </summary>
    internal static IAsyncPolicy<System.Net.Http.HttpResponseMessage> GetCircuitBreakerPolicy()
    {
        // Called once at registration, so one breaker instance and its state are shared by every
        // request of HttpRequestsClient. It counts only transient errors, not 429, and five in a
        // row open it for 10 s. While it is open, calls fail without being sent, and the retry
        // policy outside does not retry that rejection.
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .CircuitBreakerAsync(
                handledEventsAllowedBeforeBreaking: 5,
                durationOfBreak: TimeSpan.FromSeconds(10),
                onBreak: (outcome, breakDelay) =>
                {
                    Serilog.Log.Error("Polly Circuit Breaker OPEN: Stopping requests for {BreakDelay}s. Last error: {Error}",
                        breakDelay.TotalSeconds, outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString());
                },
                onReset: () => Serilog.Log.Information("Polly Circuit Breaker CLOSED: Requests are resuming."),
                onHalfOpen: () => Serilog.Log.Warning("Polly Circuit Breaker HALF-OPEN: One test request is allowed."));
    }

    /// <summary>
    /// Holds the parsed switches; Meal is null when no meal switch had a value and empty when the
    /// value was unrecognised.
    /// </summary>
    private sealed record CommandLineOptions(string? Meal, bool SendOrders, bool StartMinimized, bool DevMode);
}
