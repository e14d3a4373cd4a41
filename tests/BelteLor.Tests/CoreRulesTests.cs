/*
 * Checks expiry reading on hand-built JWTs, and then shared services built on an
 * HttpRequestsClient whose HttpClient sends through a handler that answers with a fixed status and
 * body or throws. The services are checked for converting a list into a DataTable in declaration
 * order, for choosing the current meal from a table of time windows, and for recording a failed
 * request's status and message in the globals they share.
 */
using System.Data;
using System.Text;
using BelteLor.Classes;
using BelteLor.Models;

namespace BelteLor.Tests;

public class CoreRulesTests
{
    /// <summary>
    /// Joins a fixed header, the given payload and a literal third segment with dots, so only the
    /// payload varies between the cases.
    /// </summary>
    private static string Jwt(string payloadJson)
    {
        // Base64url without padding, as JWT segments are written: trailing '=' removed, '+' turned
        // into '-' and '/' turned into '_'.
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return $"{B64("{\"alg\":\"HS256\"}")}.{B64(payloadJson)}.sig";
    }

    [Fact]
    public void JwtTokenHelper_ReadsExpClaim_AndRejectsTokensWithoutIt()
    {
        // The exp value, in Unix seconds, must come back as that same instant, while a payload
        // without exp and a string with no dot-separated segments both give null.
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1893456000), JwtTokenHelper.GetExpiration(Jwt("{\"sub\":\"a\",\"exp\":1893456000}")));
        Assert.Null(JwtTokenHelper.GetExpiration(Jwt("{\"sub\":\"a\"}")));
        Assert.Null(JwtTokenHelper.GetExpiration("not-a-token"));
    }
}

public class SharedServicesTests
{
    private sealed class FixedHandler : HttpMessageHandler
    {
        private readonly System.Net.HttpStatusCode _status;
        private readonly string _body;
        public FixedHandler(System.Net.HttpStatusCode status, string body) { _status = status; _body = body; }
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(new HttpResponseMessage(_status) { Content = new StringContent(_body) });
    }

    private sealed class RefusingHandler : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => throw new HttpRequestException("Conexión rechazada");
    }

    /// <summary>
    /// Returns the globals as well, so a test can set or read the health and error fields that the
    /// services update.
    /// </summary>
    private static (SubsFunctions Subs, VarGlobalsService Globals) Create(HttpMessageHandler handler)
    {
        var globals = new VarGlobalsService();
        // Requests never leave the process, because the handler answers every call itself and the
        // loopback BaseAddress only gives relative URLs a base.
        var client = new HttpRequestsClient(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:1") }, globals,
            Microsoft.Extensions.Logging.Abstractions.NullLogger<HttpRequestsClient>.Instance);
        return (new SubsFunctions(globals, client), globals);
    }

    [Fact]
    public async Task ListOfToDatatable_KeepsDeclarationOrder_SoGridsCanReadByPosition()
    {
        var (subs, _) = Create(new FixedHandler(System.Net.HttpStatusCode.OK, "[]"));
        var dt = await subs.ListOf_To_DatatableAsync(new List<PluV2> { new() { Id = "10001", Nombre_Largo = "SOPA", Precio1 = 35.5m, Mod = "1" } });

        // Column 0 is Id, and positions 3 and 15 hold the Precio1 and Mod values, so columns
        // follow PluV2's declaration order; Precio1 also keeps its decimal type.
        Assert.Equal("Id", dt.Columns[0].ColumnName);
        Assert.Equal(35.5m, dt.Rows[0][3]);
        Assert.Equal("1", dt.Rows[0][15]);
        Assert.Equal(typeof(decimal), dt.Columns["Precio1"]!.DataType);
    }

    [Fact]
    public void GetCurrentMeal_MatchesSameDayAndMidnightWindows_AndSkipsDisabled()
    {
        var (subs, _) = Create(new FixedHandler(System.Net.HttpStatusCode.OK, "[]"));
        var now = DateTime.Now.TimeOfDay;
        // Turns an offset in hours from now into hh:mm, adding 24 before the modulo so negative
        // offsets wrap; at 00:30, an offset of -1 gives 23.5 hours, which is 23:30.
        string At(double hours) => TimeSpan.FromHours((now.TotalHours + hours + 24) % 24).ToString(@"hh\:mm");
        DataTable Meals(params (string Name, int Interval, string Start, string End, int Enabled)[] rows)
        {
            var dt = new DataTable();
            dt.Columns.Add("MealName"); dt.Columns.Add("MealUseTimeInterval", typeof(int)); dt.Columns.Add("MealStartTime");
            dt.Columns.Add("MealEndTime"); dt.Columns.Add("MealIsEnabled", typeof(int));
            foreach (var r in rows) dt.Rows.Add(r.Name, r.Interval, r.Start, r.End, r.Enabled);
            return dt;
        }

        // OFF covers now but is disabled, and PAST ended two hours ago, so only NOW can match.
        var current = subs.GetCurrentMeal(Meals(("OFF", 1, At(-1), At(1), 0), ("PAST", 1, At(-3), At(-2), 1), ("NOW", 1, At(-1), At(1), 1)));
        Assert.Equal("NOW", current["MealName"]);

        // A window whose start is after its end crosses midnight and covers the hours around it.
        var crossing = subs.GetCurrentMeal(Meals(("NIGHT", 1, At(1), At(-1), 1)));
        // Starting an hour ahead and ending an hour back, the window wraps through midnight and
        // leaves out exactly the two hours around now.
        Assert.Null(crossing);
        // Starting an hour back and ending two hours back, the window wraps to cover all but that
        // hour, and now falls inside it.
        var wrapped = subs.GetCurrentMeal(Meals(("NIGHT", 1, At(-1), At(-2), 1)));
        Assert.Equal("NIGHT", wrapped["MealName"]);
    }

    [Fact]
    public async Task SendRequest_NonSuccessStatus_MarksApiUnhealthyWithBody()
    {
        var (subs, globals) = Create(new FixedHandler(System.Net.HttpStatusCode.BadRequest, "filtro inválido"));
        // Set to true first, so the assert below shows that the failed request turned it off.
        globals.GlobalIsWebApiHealthy = true;

        var orders = await subs.FetchAssistOrdersAsync("DESAYUNO");

        Assert.Null(orders);
        Assert.False(globals.GlobalIsWebApiHealthy);
        Assert.Equal(400, globals.GlobalHttpErrorCode);
        // Both the numeric status and the response body text are copied into the globals.
        Assert.Equal("filtro inválido", globals.GlobalHttpErrorMessage);

        // A failure under the logging handler reaches the caller as itself, not as a made-up 500.
        var (refused, refusedGlobals) = Create(new LoggingHandler(new VarGlobalsService()) { InnerHandler = new RefusingHandler() });
        Assert.Null(await refused.FetchAssistOrdersAsync("DESAYUNO"));
        Assert.Equal("Conexión rechazada", refusedGlobals.GlobalHttpErrorMessage);
    }
}
