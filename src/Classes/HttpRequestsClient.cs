/*
 * Wraps a JSON web API in typed async methods, one per endpoint, each a one-line call into
 * SendRequestAsync with an HTTP method, a relative path and an optional body. SendRequestAsync
 * resolves the base URL, builds the request, serializes the body, sends it and turns the reply or
 * any exception into an ApiResult instead of throwing. Along the way it writes the last status
 * code, error message and a health flag into the shared VarGlobalsService, so every call
 * overwrites what the previous call left there. The constructor fixes the User-Agent header and
 * the JSON settings once, before any request is sent.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;

namespace BelteLor.Classes
{
    /// <summary>
    /// Holds no per-request state of its own; everything that outlives a call lives in the injected
    /// HttpClient or VarGlobalsService.
    /// </summary>
    public class HttpRequestsClient
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Shared mutable state: supplies the base URL and JSON settings, and receives status,
        /// error text and health after each request.
        /// </summary>
        private readonly VarGlobalsService _varGlobals;
        private readonly Microsoft.Extensions.Logging.ILogger<HttpRequestsClient> _logger;

        /// <summary>
        /// Used both to serialize request bodies and to deserialize responses, so both directions
        /// share one set of null and member-handling rules.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSettings;

        public HttpRequestsClient(
            HttpClient httpClient,
            VarGlobalsService varGlobals,
            Microsoft.Extensions.Logging.ILogger<HttpRequestsClient> logger)
        {
            _httpClient = httpClient;
            _varGlobals = varGlobals;
            _logger = logger;

            // Adds the header only when none is present, so a client already configured elsewhere,
            // or handed to several instances, does not collect duplicate User-Agent entries.
            if (!_httpClient.DefaultRequestHeaders.UserAgent.Any())
            {
                _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(GetUserAgentString());
            }

            // Global settings win when present; the fallback omits null properties when writing
            // and skips unknown JSON members when reading.
            _jsonSettings = _varGlobals.GlobalJsonSerializerSettings ?? new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
        }

        /// <summary>
        /// Builds "framework product/fileversion (+Win64)" from the running assembly's metadata.
        /// </summary>
        private static string GetUserAgentString()
        {
            var productName = Assembly.GetExecutingAssembly().GetName().Name;

            var fileVersionName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            var assembly = Assembly.LoadFrom(Assembly.GetExecutingAssembly().Location);
            // The target framework comes from the assembly attribute; if it is absent the fallback
            // string keeps the same shape, so the parsing below still finds two parts.
            var targetFramework = assembly.GetCustomAttribute<TargetFrameworkAttribute>()
                                           ?.FrameworkName
                                           ?? "UnknownFramework/v0.0";

            // A value of the form "Name,Version=vX.Y" becomes "Name/vX.Y", which splits into
            // ["Name", "vX.Y"] and is joined back as "Name/vX.Y"; a value with no slash after the
            // replace yields "Unknown".
            var normalizedFramework = targetFramework.Replace(",Version=", "/")
                                                     .Split('/');
            var frameworkParts = normalizedFramework.Length >= 2
                                     ? $"{normalizedFramework[0]}/{normalizedFramework[1]}"
                                     : "Unknown";

            return $"{frameworkParts} {productName}/{fileVersionName} (+Win64)";
        }

        /// <summary>
        /// Every failure path, including cancellation, a bad URL, a network error and malformed
        /// JSON, ends in an ApiResult error rather than an exception reaching the caller.
        /// </summary>
        private async Task<ApiResult<T>> SendRequestAsync<T>(
            HttpMethod method,
            string endpoint,
            object? data = null,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // RESOLVE BASE URL
                var baseUrl = _varGlobals.GlobalPdvWebApiUrl
                               ?? _httpClient.BaseAddress?.ToString()
                               ?? throw new InvalidOperationException("No base URL set");

                // Needed because an empty or blank global URL is not null, so the ?? chain above
                // would accept it.
                if (string.IsNullOrWhiteSpace(baseUrl))
                {
                    throw new InvalidOperationException("Base URL is empty or null");
                }

                var url = new Uri(new Uri(baseUrl), endpoint);

                using var httpRequest = new HttpRequestMessage(method, url);
                httpRequest.Headers.Accept.Clear();
                httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // Attach JSON body if provided and method is POST/PUT/PATCH
                if (data != null && (method == HttpMethod.Post || method == HttpMethod.Put || method.Method == "PATCH"))
                {
                    var json = JsonConvert.SerializeObject(data, _jsonSettings);
                    httpRequest.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                var response = await _httpClient.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);

                // Recorded for every response, success or not, before the body is read.
                _varGlobals.GlobalHttpErrorCode = (int)response.StatusCode;
                // The body is read in both branches: parsed on success, used as the error text on
                // failure.
                var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    // A successful call clears the last error message and marks the API healthy.
                    _varGlobals.GlobalIsWebApiHealthy = true;
                    _varGlobals.GlobalHttpErrorMessage = null;

                    // Invalid JSON throws here and lands in the catch, which turns the healthy
                    // flag set above back to false.
                    var result = JsonConvert.DeserializeObject<T>(content, _jsonSettings);
                    // A 2xx reply whose body deserializes to null, such as the JSON literal null,
                    // is reported as an error. For a value type such as bool this check never
                    // fires.
                    if (result is null)
                    {
                        _logger.LogWarning("Empty content for {Method} {Endpoint}", method, endpoint);
                        return ApiResult<T>.FromError("Empty response content", response.StatusCode);
                    }

                    return ApiResult<T>.FromSuccess(result, response.StatusCode);
                }
                else
                {
                    _varGlobals.GlobalIsWebApiHealthy = false;
                    // Prefers the server's body as the error text and falls back to the HTTP
                    // reason phrase when the body is blank.
                    var errorMessage = string.IsNullOrWhiteSpace(content)
                                       ? response.ReasonPhrase
                                       : content;
                    _varGlobals.GlobalHttpErrorMessage = errorMessage;

                    // Logs the raw body, which may be empty, even when the reason phrase was used
                    // as the message.
                    _logger.LogWarning("{Method} {Endpoint} - {StatusCode} {Response}",
                                        method, endpoint, (int)response.StatusCode, content);
                    return ApiResult<T>.FromError(errorMessage, response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                _varGlobals.GlobalIsWebApiHealthy = false;
                // Stores the exception's HResult where an HTTP status code is normally kept, and
                // passes the same number on as the result's status code.
                _varGlobals.GlobalHttpErrorCode = ex.HResult;
                _varGlobals.GlobalHttpErrorMessage = ex.Message;
                _logger.LogError(ex, "{Method} {Endpoint} failed", method, endpoint);
                return ApiResult<T>.FromError(ex.Message, (HttpStatusCode)ex.HResult);
            }
        }

        /// <summary>
        /// The filter is appended with no separator, so the caller must supply any leading "?" or
        /// "/"; for example "?x=1" gives "/api/v1/assist/orders?x=1".
        /// </summary>
        public Task<ApiResult<List<OrderDto>>> GetAssistOrdersAsync(string filter, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<OrderDto>>(HttpMethod.Get, $"/api/v1/assist/orders{filter}", null, cancellationToken);

        public Task<ApiResult<List<PluV2>>> GetPlusCatalogAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<PluV2>>(HttpMethod.Get, "/api/v1/plus", null, cancellationToken);

        public Task<ApiResult<List<AssistDiet>>> GetDietsCatalogAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDiet>>(HttpMethod.Get, "/api/v1/assist/diets", null, cancellationToken);

        public Task<ApiResult<List<AssistMeal>>> GetMealsCatalogAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistMeal>>(HttpMethod.Get, "/api/v1/assist/meals", null, cancellationToken);

        public Task<ApiResult<List<AssistDietMenu>>> GetDietMenuAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenu>>(HttpMethod.Get, "/api/v1/assist/dietmenus", null, cancellationToken);

        /// <summary>
        /// The id is interpolated into the path as given, with no escaping.
        /// </summary>
        public Task<ApiResult<List<AssistDietMenu>>> GetDietMenuAsync(string id, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenu>>(HttpMethod.Get, $"/api/v1/assist/dietmenus/{id}", null, cancellationToken);
        public Task<ApiResult<List<AssistDietMenuDetail>>> GetDietMenuDetailsAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenuDetail>>(HttpMethod.Get, "/api/v1/assist/dietmenudetails", null, cancellationToken);

        public Task<ApiResult<List<AssistDietMenuDetail>>> GetDietMenuDetailsAsync(string id, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenuDetail>>(HttpMethod.Get, $"/api/v1/assist/dietmenudetails/{id}", null, cancellationToken);

        public Task<ApiResult<List<AssistDiet>>> PostDietCatalogAsync(AssistDiet assistDiet, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDiet>>(HttpMethod.Post, "/api/v1/assist/diets", assistDiet, cancellationToken);

        public Task<ApiResult<List<AssistMeal>>> PostMealCatalogAsync(AssistMeal assistMeal, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistMeal>>(HttpMethod.Post, "/api/v1/assist/meals", assistMeal, cancellationToken);

        public Task<ApiResult<List<AssistDietMenu>>> PostDietMenuAsync(AssistDietMenu assistDietMenu, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenu>>(HttpMethod.Post, "/api/v1/assist/dietmenus", assistDietMenu, cancellationToken);

        /// <summary>
        /// Unlike the other POSTs, the body is a reshaped copy built by PrepareDietMenuPayload
        /// instead of the object itself.
        /// </summary>
        public Task<ApiResult<List<AssistDietMenuDetail>>> PostDietMenuDetailAsync(AssistDietMenuDetail assistDietMenuDetail, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenuDetail>>(HttpMethod.Post, "/api/v1/assist/dietmenudetails", PrepareDietMenuPayload(assistDietMenuDetail), cancellationToken);

        public Task<ApiResult<List<AssistDietMenu>>> DeleteDietMenuAsync(string id, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenu>>(HttpMethod.Delete, $"/api/v1/assist/dietmenus/{id}", null, cancellationToken);

        /// <summary>
        /// The three ids form three path segments in this order: diet menu, diet, meal.
        /// </summary>
        public Task<ApiResult<List<AssistDietMenuDetail>>> DeleteDietMenuDetailAsync(string dietmenuid, string dietid, string mealid, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenuDetail>>(HttpMethod.Delete, $"/api/v1/assist/dietmenudetails/{dietmenuid}/{dietid}/{mealid}", null, cancellationToken);

        public Task<ApiResult<List<AssistDietMenuSchedule>>> GetDietMenuSchedulesCatalogAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenuSchedule>>(HttpMethod.Get, "/api/v1/assist/dietmenuschedules", null, cancellationToken);

        public Task<ApiResult<List<AssistDietMenuSchedule>>> PostDietMenuSchedulesCatalogAsync(AssistDietMenuSchedule assistDietMenuSchedule, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenuSchedule>>(HttpMethod.Post, "/api/v1/assist/dietmenuschedules", assistDietMenuSchedule, cancellationToken);

        public Task<ApiResult<List<AssistDietMenuSchedule>>> DeleteDietMenuSchedulesCatalogAsync(string id, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenuSchedule>>(HttpMethod.Delete, $"/api/v1/assist/dietmenuschedules/{id}", null, cancellationToken);

        /// <summary>
        /// The query string is sent exactly as written here, and the reply must deserialize to a
        /// JSON boolean.
        /// </summary>
        public Task<ApiResult<bool>> DeleteAllDietMenuAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<bool>(HttpMethod.Delete, "/api/v1/assist/deletealldietmenus?p=YOUR_MAINTENANCE_KEY", null, cancellationToken);

        /// <summary>
        /// The date string is appended directly to the path, like the filter in
        /// GetAssistOrdersAsync, so it must carry its own separator.
        /// </summary>
        public Task<ApiResult<List<AssistDietMenuSchedule>>> GetActiveDietMenuSchedulesAsync(string date, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDietMenuSchedule>>(HttpMethod.Get, $"/api/v1/assist/dietmenuschedules{date}", null, cancellationToken);

        /// <summary>
        /// Posts to the batch route and expects a list of per-order responses, while
        /// PostOrdersBulkAsync posts to the bulk route and expects a BulkResponse.
        /// </summary>
        public Task<ApiResult<List<OrderResponse>>> PostOrdersAsync(List<OrderTicket> listOrders, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<OrderResponse>>(HttpMethod.Post, "/api/v1/orders/batch", listOrders, cancellationToken);

        public Task<ApiResult<List<AssistDiet>>> DeleteDietsCatalogAsync(string id, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistDiet>>(HttpMethod.Delete, $"/api/v1/assist/diets/{id}", null, cancellationToken);

        public Task<ApiResult<List<AssistMeal>>> DeleteMealsCatalogAsync(string id, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistMeal>>(HttpMethod.Delete, $"/api/v1/assist/meals/{id}", null, cancellationToken);

        public Task<ApiResult<BulkResponse<AssistDiet>>> PostDietCatalogBulkAsync(List<AssistDiet> assistDiets, CancellationToken cancellationToken = default)
            => SendRequestAsync<BulkResponse<AssistDiet>>(HttpMethod.Post, "/api/v1/assist/diets/bulk", assistDiets, cancellationToken);

        public Task<ApiResult<BulkResponse<AssistMeal>>> PostMealCatalogBulkAsync(List<AssistMeal> assistMeals, CancellationToken cancellationToken = default)
            => SendRequestAsync<BulkResponse<AssistMeal>>(HttpMethod.Post, "/api/v1/assist/meals/bulk", assistMeals, cancellationToken);

        public Task<ApiResult<BulkResponse<OrderTicket>>> PostOrdersBulkAsync(List<OrderTicket> ordersList, CancellationToken cancellationToken = default)
            => SendRequestAsync<BulkResponse<OrderTicket>>(HttpMethod.Post, "/api/v1/orders/bulk", ordersList, cancellationToken);

        /// <summary>
        /// Sends PATCH with no data, so the request carries no content.
        /// </summary>
        public Task<ApiResult<MsgResponse>> PatchBdPrepAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<MsgResponse>(HttpMethod.Patch, "/api/v1/maintenance/assistdb", null, cancellationToken);

        public Task<ApiResult<List<SalesType>>> GetSalesTypeCatalogAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<SalesType>>(HttpMethod.Get, "/api/v1/tables/salestype", null, cancellationToken);

        public Task<ApiResult<List<Terminal>>> GetTerminalsCatalogAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<Terminal>>(HttpMethod.Get, "/api/v1/tables/terminals", null, cancellationToken);

        public Task<ApiResult<List<Employee>>> GetEmployeesCatalogAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<Employee>>(HttpMethod.Get, "/api/v1/employees", null, cancellationToken);

        public Task<ApiResult<List<AssistParameters>>> GetAssistParametersAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistParameters>>(HttpMethod.Get, "/api/v1/assist/parameters", null, cancellationToken);

        public Task<ApiResult<List<AssistParameters>>> PostAssistParametersAsync(AssistParameters assistParameters, CancellationToken cancellationToken = default)
            => SendRequestAsync<List<AssistParameters>>(HttpMethod.Post, "/api/v1/assist/parameters", assistParameters, cancellationToken);

        /// <summary>
        /// GET and PATCH share this path: one reads the current user and the other updates it.
        /// </summary>
        public Task<ApiResult<User>> GetUserMeDataAsync(CancellationToken cancellationToken = default)
            => SendRequestAsync<User>(HttpMethod.Get, "/api/v1/auth/users/me", null, cancellationToken);

        public Task<ApiResult<User>> PatchUserDataAsync(UpdateUserProfileRequest updateUserProfileRequest, CancellationToken cancellationToken = default)
            => SendRequestAsync<User>(HttpMethod.Patch, "/api/v1/auth/users/me", updateUserProfileRequest, cancellationToken);

        public Task<ApiResult<ChangePasswordResponse>> PutChangePasswordAsync(ChangePasswordRequest changePasswordRequest, CancellationToken cancellationToken = default)
            => SendRequestAsync<ChangePasswordResponse>(HttpMethod.Put, "/api/v1/auth/users/me/password", changePasswordRequest, cancellationToken);

        /// <summary>
        /// Prepara el payload para POST /api/v1/assist/dietmenudetails.
        /// </summary>
        private static Object PrepareDietMenuPayload(AssistDietMenuDetail assistDietMenuDetail)
        {
            // Projects into an anonymous object so only these properties are serialized. A null
            // Diets stays null, and under the fallback settings it is omitted from the JSON.
            return new
            {
                DietMenuId = assistDietMenuDetail.DietMenuId,
                DietMenuIdName = assistDietMenuDetail.DietMenuIdName,
                Diets = assistDietMenuDetail.Diets?.Select(d => new
                {
                    Id = d.Id,
                    DietId = d.DietId,
                    DietIdName = d.DietIdName,
                    MealId = d.MealId,
                    MealIdName = d.MealIdName,
                    PlusByDay = d.PlusByDay
                }).ToList()
            };
        }

        /// <summary>
        /// One entry per item in a bulk reply. Newtonsoft fills this positional record through its
        /// constructor by matching JSON names to the parameter names.
        /// </summary>
        public record BulkResultItem<T>(
            int Index,
            int? Id,
            int Status,
            string Message,
            T? Payload
        );

        /// <summary>
        /// Nested inside HttpRequestsClient, so code elsewhere refers to it as
        /// HttpRequestsClient.BulkResponse&lt;T&gt;; the counts and Results come from the server as
        /// sent and are not checked against each other.
        /// </summary>
        public record BulkResponse<T>(
            int Succeeded,
            int Failed,
            IReadOnlyList<BulkResultItem<T>> Results
        );
    }
}
