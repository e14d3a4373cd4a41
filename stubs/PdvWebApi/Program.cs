// Stand-in for the PDV web API, which can't be had here: every endpoint that the program calls
// (src/Classes/HttpRequestsClient.cs, AuthApi.cs), computed from data held in memory and seeded from a JSON file.
// Start: dotnet run --project stubs/PdvWebApi -- --urls http://127.0.0.1:5080 [--sessions FILE] [seed.json]
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using PdvWebApi;

var json = new JsonSerializerOptions { PropertyNamingPolicy = null, DictionaryKeyPolicy = null, PropertyNameCaseInsensitive = true };
var seedPath = args.FirstOrDefault(a => a.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
               ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(seedPath), json) ?? new Store();
const int tokenSeconds = 3600;
var orderNumber = 0;
var gate = new object();

var builder = WebApplication.CreateBuilder(args);
// With --sessions FILE the signing key and the refresh tokens outlive a restart, as a real
// server's sessions do (start.sh names one, so a stored session still holds on the next start).
var sessionsPath = builder.Configuration["sessions"];
var sessions = sessionsPath != null && File.Exists(sessionsPath)
    ? JsonSerializer.Deserialize<Sessions>(File.ReadAllText(sessionsPath))
    : null;
var signingKey = sessions?.Key ?? RandomNumberGenerator.GetBytes(32);
var refreshTokens = sessions?.RefreshTokens ?? new Dictionary<string, string>();
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.DictionaryKeyPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
});
var app = builder.Build();

// ---- tokens ----
string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
byte[] UnB64(string s)
{
    s = s.Replace('-', '+').Replace('_', '/');
    return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
}

AuthTokenResponseDto IssueTokens(UserRecord user)
{
    var exp = DateTimeOffset.UtcNow.AddSeconds(tokenSeconds).ToUnixTimeSeconds();
    var head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
    var body = B64(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object?>
    {
        ["sub"] = user.UserId, ["name"] = user.Username, ["role"] = user.Role, ["exp"] = exp
    }));
    var sig = B64(HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes(head + "." + body)));
    var refresh = B64(RandomNumberGenerator.GetBytes(32));
    refreshTokens[refresh] = user.Username;
    if (sessionsPath != null) File.WriteAllText(sessionsPath, JsonSerializer.Serialize(new Sessions(signingKey, refreshTokens)));
    return new AuthTokenResponseDto($"{head}.{body}.{sig}", refresh, "Bearer", tokenSeconds, user.Username, user.UserId, user.Role);
}

UserRecord? UserFromToken(HttpContext ctx)
{
    var auth = ctx.Request.Headers.Authorization.ToString();
    if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
    var parts = auth.Substring(7).Trim().Split('.');
    if (parts.Length != 3) return null;
    try
    {
        var expected = B64(HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes(parts[0] + "." + parts[1])));
        if (!CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(parts[2]))) return null;
        using var doc = JsonDocument.Parse(UnB64(parts[1]));
        if (doc.RootElement.GetProperty("exp").GetInt64() <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
        var id = doc.RootElement.GetProperty("sub").GetString();
        lock (gate) return store.Users.FirstOrDefault(u => u.UserId == id);
    }
    catch (Exception)
    {
        return null;
    }
}

// Every /api/v1 call but login and refresh needs a valid bearer token.
app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path.Value ?? "";
    var open = path.StartsWith("/api/v1/auth/login", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/api/v1/auth/refresh", StringComparison.OrdinalIgnoreCase);
    if (!open && path.StartsWith("/api/v1", StringComparison.OrdinalIgnoreCase))
    {
        var user = UserFromToken(ctx);
        if (user == null)
        {
            ctx.Response.StatusCode = 401;
            await ctx.Response.WriteAsync("Token ausente, inválido o expirado");
            return;
        }
        ctx.Items["user"] = user;
    }
    await next();
});

UserRecord Me(HttpContext ctx) => (UserRecord)ctx.Items["user"]!;
User Profile(UserRecord u) => new(u.Username, u.Role, u.FirstName, u.LastName, u.Email, u.PhoneNumber);
string Norm(string? s)
{
    var t = (s ?? "").Trim().ToUpperInvariant().Normalize(NormalizationForm.FormD);
    return new string(t.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).Normalize(NormalizationForm.FormC);
}
IResult Locked<T>(Func<T> f) { lock (gate) return Results.Json(f(), json); }

// ---- auth ----
app.MapPost("/api/v1/auth/login", (LoginRequest req) =>
{
    lock (gate)
    {
        var user = store.Users.FirstOrDefault(u => string.Equals(u.Username, req.Username, StringComparison.OrdinalIgnoreCase));
        if (user == null || user.Password != req.Password) return Results.Unauthorized();
        return Results.Json(IssueTokens(user), json);
    }
});
app.MapPost("/api/v1/auth/refresh", (RefreshTokenRequest req) =>
{
    lock (gate)
    {
        if (req.RefreshToken == null || !refreshTokens.Remove(req.RefreshToken, out var username)) return Results.Unauthorized();
        var user = store.Users.FirstOrDefault(u => u.Username == username);
        return user == null ? Results.Unauthorized() : Results.Json(IssueTokens(user), json);
    }
});
app.MapGet("/api/v1/auth/users/me", (HttpContext ctx) => Locked(() => Profile(Me(ctx))));
app.MapMethods("/api/v1/auth/users/me", new[] { "PATCH" }, (HttpContext ctx, UpdateUserProfileRequest req) => Locked(() =>
{
    var u = Me(ctx);
    u.PhoneNumber = req.PhoneNumber;
    u.FirstName = req.FirstName;
    u.LastName = req.LastName;
    u.Email = req.Email;
    return Profile(u);
}));
app.MapPut("/api/v1/auth/users/me/password", (HttpContext ctx, ChangePasswordRequest req) => Locked(() =>
{
    var u = Me(ctx);
    if (u.Password != req.CurrentPassword || string.IsNullOrWhiteSpace(req.NewPassword)) return new { Changed = false };
    u.Password = req.NewPassword!;
    return new { Changed = true };
}));
app.MapMethods("/api/v1/maintenance/assistdb", new[] { "PATCH" }, () => Locked(() =>
    new MsgResponse($"BD Assist lista: {store.DietMenus.Count} menús, {store.DietMenuSchedules.Count} programas, {store.Orders.Count} órdenes")));

// ---- catalogs ----
app.MapGet("/api/v1/tables/salestype", () => Locked(() => store.SalesTypes));
app.MapGet("/api/v1/tables/terminals", () => Locked(() => store.Terminals));
app.MapGet("/api/v1/employees", () => Locked(() => store.Employees));
app.MapGet("/api/v1/plus", () => Locked(() => store.Plus));
app.MapGet("/api/v1/assist/parameters", () => Locked(() => new[] { store.Parameters }));
app.MapPost("/api/v1/assist/parameters", (AssistParameters p) => Locked(() => new[] { store.Parameters = p }));

// Diets and meals share their rules: Id 0 creates, a blank name is 400, a name taken is 409.
void MapCatalog<T>(string path, Func<List<T>> list, Func<T, int> id, Action<T, int> setId, Func<T, string?> name) where T : class
{
    app.MapGet(path, () => Locked(list));
    (int Status, string Message) Save(T item)
    {
        var items = list();
        if (string.IsNullOrWhiteSpace(name(item))) return (400, "Nombre vacío");
        if (items.Any(x => id(x) != id(item) && Norm(name(x)) == Norm(name(item)))) return (409, "Nombre duplicado");
        if (id(item) == 0)
        {
            setId(item, items.Select(id).DefaultIfEmpty(0).Max() + 1);
            items.Add(item);
            return (201, "Creado");
        }
        var index = items.FindIndex(x => id(x) == id(item));
        if (index < 0) return (404, "No existe");
        items[index] = item;
        return (200, "Actualizado");
    }
    app.MapPost(path, (T item) =>
    {
        lock (gate)
        {
            var (status, message) = Save(item);
            return status < 300 ? Results.Json(new[] { item }, json) : status == 404 ? Results.Json(Array.Empty<T>(), json) : Results.Text(message, statusCode: status);
        }
    });
    app.MapPost(path + "/bulk", (List<T> items) => Locked(() =>
    {
        var results = items.Select((item, i) =>
        {
            setId(item, 0);
            var (status, message) = Save(item);
            return new BulkResultItem<T>(i, status == 201 ? id(item) : null, status, message, item);
        }).ToList();
        return new BulkResponse<T>(results.Count(r => r.Status == 201), results.Count(r => r.Status != 201), results);
    }));
    app.MapDelete(path + "/{key:int}", (int key) => Locked(() =>
    {
        var items = list();
        var removed = items.Where(x => id(x) == key).ToList();
        items.RemoveAll(x => id(x) == key);
        return removed;
    }));
}
MapCatalog("/api/v1/assist/diets", () => store.Diets, d => d.DietId, (d, v) => d.DietId = v, d => d.DietName);
MapCatalog("/api/v1/assist/meals", () => store.Meals, m => m.MealId, (m, v) => m.MealId = v, m => m.MealName);

// ---- diet menus ----
app.MapGet("/api/v1/assist/dietmenus", () => Locked(() => store.DietMenus));
app.MapGet("/api/v1/assist/dietmenus/{id:int}", (int id) => Locked(() => store.DietMenus.Where(m => m.DietMenuId == id).ToList()));
app.MapPost("/api/v1/assist/dietmenus", (AssistDietMenu menu) => Locked(() =>
{
    if (menu.DietMenuId == 0)
    {
        menu.DietMenuId = store.DietMenus.Select(m => m.DietMenuId).DefaultIfEmpty(0).Max() + 1;
        store.DietMenus.Add(menu);
        return new[] { menu };
    }
    var index = store.DietMenus.FindIndex(m => m.DietMenuId == menu.DietMenuId);
    if (index < 0) return Array.Empty<AssistDietMenu>();
    store.DietMenus[index] = menu;
    return new[] { menu };
}));
app.MapDelete("/api/v1/assist/dietmenus/{id:int}", (int id) => Locked(() =>
{
    var removed = store.DietMenus.Where(m => m.DietMenuId == id).ToList();
    store.DietMenus.RemoveAll(m => m.DietMenuId == id);
    store.DietMenuDetails.RemoveAll(d => d.DietMenuId == id);
    store.DietMenuSchedules.RemoveAll(s => s.DietMenuId == id);
    return removed;
}));

// One detail per menu; Diets and PlusByDay never null.
AssistDietMenuDetail DetailOf(AssistDietMenu menu)
{
    var detail = store.DietMenuDetails.FirstOrDefault(d => d.DietMenuId == menu.DietMenuId);
    if (detail == null)
    {
        detail = new AssistDietMenuDetail { DietMenuId = menu.DietMenuId };
        store.DietMenuDetails.Add(detail);
    }
    detail.DietMenuIdName = menu.DietMenuName;
    foreach (var diet in detail.Diets)
        foreach (var day in new[] { "sun", "mon", "tue", "wed", "thu", "fri", "sat" })
            if (!diet.PlusByDay.TryGetValue(day, out var l) || l == null) diet.PlusByDay[day] = new();
    return detail;
}
app.MapGet("/api/v1/assist/dietmenudetails", () => Locked(() => store.DietMenus.Select(DetailOf).ToList()));
app.MapGet("/api/v1/assist/dietmenudetails/{id:int}", (int id) => Locked(() =>
    store.DietMenus.Where(m => m.DietMenuId == id).Select(DetailOf).ToList()));
app.MapPost("/api/v1/assist/dietmenudetails", (AssistDietMenuDetail posted) => Locked(() =>
{
    var menu = store.DietMenus.FirstOrDefault(m => m.DietMenuId == posted.DietMenuId);
    if (menu == null) return new List<AssistDietMenuDetail>();
    var detail = DetailOf(menu);
    var nextId = store.DietMenuDetails.SelectMany(d => d.Diets).Select(d => d.Id).DefaultIfEmpty(0).Max();
    var nextLine = store.DietMenuDetails.SelectMany(d => d.Diets).SelectMany(d => d.PlusByDay.Values).SelectMany(l => l).Select(p => p.Id ?? 0).DefaultIfEmpty(0).Max();
    foreach (var diet in posted.Diets ?? new())
    {
        var plusByDay = (diet.PlusByDay ?? new()).ToDictionary(kv => kv.Key.ToLowerInvariant(), kv => kv.Value ?? new());
        foreach (var p in plusByDay.Values.SelectMany(l => l).Where(p => p.Id is null or 0)) p.Id = ++nextLine;
        var existing = detail.Diets.FirstOrDefault(d => d.DietId == diet.DietId && d.MealId == diet.MealId);
        if (existing == null)
        {
            diet.Id = ++nextId;
            diet.PlusByDay = plusByDay;
            detail.Diets.Add(diet);
        }
        else
        {
            existing.DietIdName = diet.DietIdName ?? existing.DietIdName;
            existing.MealIdName = diet.MealIdName ?? existing.MealIdName;
            existing.PlusByDay = plusByDay;
        }
    }
    return new List<AssistDietMenuDetail> { DetailOf(menu) };
}));
app.MapDelete("/api/v1/assist/dietmenudetails/{menu:int}/{diet:int}/{meal:int}", (int menu, int diet, int meal) => Locked(() =>
{
    var m = store.DietMenus.FirstOrDefault(x => x.DietMenuId == menu);
    if (m == null) return new List<AssistDietMenuDetail>();
    var detail = DetailOf(m);
    return detail.Diets.RemoveAll(d => d.DietId == diet && d.MealId == meal) > 0
        ? new List<AssistDietMenuDetail> { detail }
        : new List<AssistDietMenuDetail>();
}));

// ---- schedules ----
List<AssistDietMenuSchedule> Named(IEnumerable<AssistDietMenuSchedule> list) => list.Select(s =>
{
    s.DietMenuName = store.DietMenus.FirstOrDefault(m => m.DietMenuId == s.DietMenuId)?.DietMenuName;
    return s;
}).ToList();
app.MapGet("/api/v1/assist/dietmenuschedules", (string? date) => Locked(() =>
{
    if (string.IsNullOrWhiteSpace(date)) return Named(store.DietMenuSchedules);
    if (!DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)) return new();
    return Named(store.DietMenuSchedules.Where(s => s.DietMenuScheduleIsEnabled == 1 && s.StartDate.Date <= day && day <= s.EndDate.Date));
}));
app.MapPost("/api/v1/assist/dietmenuschedules", (AssistDietMenuSchedule s) => Locked(() =>
{
    if (s.DietMenuScheduleId == 0)
    {
        s.DietMenuScheduleId = store.DietMenuSchedules.Select(x => x.DietMenuScheduleId).DefaultIfEmpty(0).Max() + 1;
        store.DietMenuSchedules.Add(s);
        return Named(new[] { s });
    }
    var index = store.DietMenuSchedules.FindIndex(x => x.DietMenuScheduleId == s.DietMenuScheduleId);
    if (index < 0) return new List<AssistDietMenuSchedule>();
    store.DietMenuSchedules[index] = s;
    return Named(new[] { s });
}));
app.MapDelete("/api/v1/assist/dietmenuschedules/{id:int}", (int id) => Locked(() =>
{
    var removed = store.DietMenuSchedules.Where(s => s.DietMenuScheduleId == id).ToList();
    store.DietMenuSchedules.RemoveAll(s => s.DietMenuScheduleId == id);
    return removed;
}));
app.MapDelete("/api/v1/assist/deletealldietmenus", (string? p) => Locked(() =>
{
    if (string.IsNullOrWhiteSpace(p)) return false;
    store.DietMenus.Clear();
    store.DietMenuDetails.Clear();
    store.DietMenuSchedules.Clear();
    return true;
}));

// ---- orders ----
app.MapGet("/api/v1/assist/orders", (string? filter) => Locked(() =>
    string.IsNullOrWhiteSpace(filter) || Norm(filter) == "TODOS"
        ? store.Orders
        : store.Orders.Where(o => Norm(o.TipoAlimento) == Norm(filter)).ToList()));

(int Status, string Message) Check(OrderTicket t)
{
    if (t.Plus == null || t.Plus.Count == 0) return (400, "La orden no tiene PLUs");
    var codes = t.Plus.Select(p => p.Plu).Concat(t.Plus.SelectMany(p => p.SubPlus ?? new()).Select(s => s.Plu)).Where(c => c != null);
    var unknown = codes.FirstOrDefault(c => store.Plus.All(p => p.Id != c));
    if (unknown != null) return (404, $"PLU {unknown} no existe en el catálogo");
    if (store.Terminals.All(x => x.Id != t.Terminal)) return (422, $"Terminal {t.Terminal} no existe");
    if (store.Employees.All(x => x.Id != t.Server)) return (422, $"Mesero {t.Server} no existe");
    return (200, $"Orden {++orderNumber} registrada");
}

void Print(OrderTicket t, (int Status, string Message) r)
{
    var sb = new StringBuilder();
    sb.AppendLine($"==== TICKET cuarto {t.Order} - {t.OrderName} ({t.OrderType}, venta {t.SalesType}, terminal {t.Terminal}, mesero {t.Server}) -> {r.Status} {r.Message}");
    foreach (var p in t.Plus ?? new())
    {
        sb.AppendLine($"  {p.Plu} {p.Description} x{p.Quantity} @ {p.UnitPrice} = {p.SubTotal}");
        foreach (var s in p.SubPlus ?? new())
            sb.AppendLine(s.Plu == null ? $"      * {s.Description}" : $"    + {s.Plu} {s.Description} x{s.Quantity}");
    }
    Console.Write(sb.ToString());
}

app.MapPost("/api/v1/orders/bulk", (List<OrderTicket> tickets) => Locked(() =>
{
    var results = tickets.Select((t, i) =>
    {
        var r = Check(t);
        Print(t, r);
        return new BulkResultItem<OrderTicket>(i, r.Status == 200 ? orderNumber : null, r.Status, r.Message, t);
    }).ToList();
    return new BulkResponse<OrderTicket>(results.Count(r => r.Status == 200), results.Count(r => r.Status != 200), results);
}));
app.MapPost("/api/v1/orders/batch", (List<OrderTicket> tickets) => Locked(() => tickets.Select(t =>
{
    var r = Check(t);
    Print(t, r);
    return new OrderResponse(t.Order, r.Status, r.Message);
}).ToList()));

app.Run();
