using System.Data;
using System.Diagnostics;
using BelteLor.Classes;
using BelteLor.Models;
using Microsoft.Extensions.Logging.Abstractions;

namespace BelteLor.Tests;

/// <summary>
/// Jobs run through the program's own classes against the PDV web API stand-in (stubs/PdvWebApi),
/// which test.sh starts at PDV_URL (default http://127.0.0.1:5080) with its default seed.
/// </summary>
public class JobsTests
{
    private static readonly Uri PdvUrl = new(Environment.GetEnvironmentVariable("PDV_URL") ?? "http://127.0.0.1:5080");

    [Fact]
    public async Task Login_RefusesWrongPassword_RefreshesExpiredToken_AndLoadsAMealsOrders()
    {
        var authApi = new AuthApi(new HttpClient { BaseAddress = PdvUrl }, NullLogger<AuthApi>.Instance);
        Assert.Null(await authApi.LoginAsync(new LoginRequest { Username = "admin", Password = "incorrecta" }));

        var tokens = await authApi.LoginAsync(new LoginRequest { Username = "admin", Password = "admin123" });
        Assert.NotNull(tokens);
        Assert.Equal("1", tokens!.UserId);

        var provider = new TokenProvider(authApi, new DpapiTokenStore(NullLogger<DpapiTokenStore>.Instance), NullLogger<TokenProvider>.Instance);
        var expired = new TokenPair { AccessToken = tokens.AccessToken, RefreshToken = tokens.RefreshToken, TokenType = "Bearer", ExpiresAtUtc = DateTimeOffset.UtcNow.AddMinutes(-1) };
        await provider.SetTokensAsync(expired);

        var globals = new VarGlobalsService();
        var pipeline = new JwtRefreshHandler(provider, NullLogger<JwtRefreshHandler>.Instance) { InnerHandler = new HttpClientHandler() };
        var client = new HttpRequestsClient(new HttpClient(pipeline) { BaseAddress = PdvUrl }, globals, NullLogger<HttpRequestsClient>.Instance);
        var subs = new SubsFunctions(globals, client);

        var orders = await subs.FetchAssistOrdersAsync("DESAYUNO");

        Assert.True(globals.GlobalIsWebApiHealthy);
        Assert.NotEqual(tokens.RefreshToken, (await provider.EnsureFreshAsync())!.RefreshToken);
        Assert.NotEmpty(orders.Rows);
        Assert.All(orders.AsEnumerable(), r => Assert.Equal("DESAYUNO", r["TipoAlimento"]));
    }

    [Fact]
    public void DietSheetPdf_HoldsEachOrder_RepeatsHeaderAndNumbersPages()
    {
        var rows = Enumerable.Range(1, 40)
            .Select(i => new DietSheetPdfRow($"{100 + i}", $"PACIENTE {i}", "1950-03-12", "76", "BLANDA", "SIN SAL", "NINGUNA", "ENF. ROSA"))
            .ToList();
        var path = Path.Combine(Path.GetTempPath(), $"dietas-{Guid.NewGuid():N}.pdf");

        new DietSheetPdfExporter().Generate(path, new DietSheetPdfReport(new DateTime(2026, 12, 14), "COMIDA", rows));

        var text = PdfText(path);
        Assert.Contains("Servicio: COMIDA", text);
        Assert.Contains("PACIENTE 1", text);
        Assert.Contains("PACIENTE 40", text);
        Assert.Contains("Registros: 40", text);
        Assert.Contains("Página 3 de 3", text);
        Assert.Equal(3, text.Split(new[] { "NOMBRE DEL PACIENTE" }, StringSplitOptions.None).Length - 1);
    }

    internal static string PdfText(string path)
    {
        var psi = new ProcessStartInfo("pdftotext", $"\"{path}\" -") { RedirectStandardOutput = true, UseShellExecute = false };
        using var process = Process.Start(psi)!;
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }
}
