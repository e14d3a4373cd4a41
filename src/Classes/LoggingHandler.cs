/*
 * Logs each outgoing HTTP request and its response through Serilog, under a per-call RequestId
 * pushed to the log context. Health paths produce entries only when the send throws. Headers are
 * logged with Authorization, x-api-key, Cookie and Set-Cookie hidden. Bodies are logged only when
 * VarGlobalsService.GlobalRequestContentLog is set and the path is not a login or refresh
 * endpoint. Reading a body replaces the message content with a byte copy so the send and the
 * caller can still read it. Failed sends are logged and rethrown.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Context;
using System.Diagnostics;
using System.Text;

namespace BelteLor.Classes
{
    public class LoggingHandler : DelegatingHandler
    {
        private readonly VarGlobalsService _varGlobals;

        /// <summary>
        /// Body logs are cut at 131,072 characters, not bytes; a send taking 1500 ms or more
        /// triggers a SlowRequest warning.
        /// </summary>
        private const int BODY_MAX_CHARS = 128 * 1024; // 128 KB aprox
        private const int SLOW_REQUEST_MS = 1500;

        public LoggingHandler(VarGlobalsService varGlobals)
        {
            this._varGlobals = varGlobals;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A 32-hex-digit id without dashes, attached to every event logged inside the using
            // block and repeated in the start and end markers.
            var requestId = Guid.NewGuid().ToString("N");

            var requestUri = request.RequestUri;

            if (requestUri is null)
            {
                // A message without a URI is sent with only this warning and no RequestId context.
                Log.Warning("LoggingHandler: request.RequestUri es null");
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }

            var path = requestUri.PathAndQuery ?? "";
            var isHealth = path.StartsWith("/health", StringComparison.OrdinalIgnoreCase);
            // Login and refresh paths, with or without the v1 segment, still get header logs but
            // never body logs.
            var isAuth = IsAuthBody(requestUri);

            using (LogContext.PushProperty("RequestId", requestId))
            {
                HttpResponseMessage? response = null;
                try
                {
                    if (!isHealth)
                    {
                        Log.Information("Request:  {requestMethod} {requestUri}", request.Method, requestUri);
                    }

                    // Detailed Debug events are tagged with a "requests" property set to true,
                    // separate from the Information summary above.
                    using (LogContext.PushProperty("requests", true))
                    {
                        if (!isHealth)
                        {
                            Log.Debug("///*** New Request {Method} Id: {RequestId} ***\\\\\\", request.Method, requestId);
                            Log.Debug("Request: {request}", BuildSafeRequestLog(request));

                            // Body logging needs content, the flag and a non-auth path, and it
                            // happens before the send, so the send receives the buffered copy.
                            if (request.Content != null && this._varGlobals.GlobalRequestContentLog && !isAuth)
                            {
                                var reqBody = await ReadAndBufferRequestContentAsync(request, cancellationToken).ConfigureAwait(false);
                                if (!string.IsNullOrWhiteSpace(reqBody))
                                {
                                    // Size is the decoded character count, formatted with
                                    // thousands separators.
                                    Log.Debug("RequestBody: {Method} Size: {Size}", request.Method, reqBody.Length.ToString("N0"));
                                    // Truncation runs before compaction, so a cut JSON body fails
                                    // to parse and is logged trimmed, with only newlines replaced.
                                    Log.Debug("RequestBody: {Method} {Body}", request.Method, CompactJsonIfPossible(Truncate(reqBody, BODY_MAX_CHARS)));
                                }
                            }
                        }
                    }

                    // Timing covers only the inner send, not the body reading and logging around
                    // it.
                    var sw = Stopwatch.StartNew();
                    response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    sw.Stop();

                    var code = (int)response.StatusCode;

                    // Log compacto de respuestas con error (no en health)
                    if (!isHealth && code > 399)
                    {
                        // Only status 400 and above get this summary; a 404 after 320 ms ends in
                        // "False 404 NotFound 320ms".
                        Log.Information(
                            "Response: {requestMethod} {requestUri} {IsSuccessStatusCode} {responseCode} {responseCodeMsg} {elapsed}ms",
                            request.Method,
                            requestUri,
                            response.IsSuccessStatusCode,
                            code,
                            response.StatusCode.ToString(),
                            sw.ElapsedMilliseconds.ToString("N0")
                        );
                    }

                    // Slow request warning (no en health)
                    if (!isHealth && sw.ElapsedMilliseconds >= SLOW_REQUEST_MS)
                    {
                        // Independent of status, so a slow 500 logs both the summary and this
                        // warning.
                        Log.Warning("SlowRequest: {requestMethod} {requestUri} {elapsed}ms", request.Method, requestUri, sw.ElapsedMilliseconds.ToString("N0"));
                    }

                    // Detalle de la respuesta en Debug
                    using (LogContext.PushProperty("requests", true))
                    {
                        if (!isHealth)
                        {
                            Log.Debug("Response to Request Id: {RequestId}", requestId);
                            Log.Debug("Response: {Method} {Uri} HTTP/{Version}", request.Method, requestUri, request.Version);

                            // Unlike the request log, sensitive response headers are dropped
                            // rather than masked.
                            Log.Debug("Response: {response}", BuildSafeResponseLog(response, requestUri));

                            if (response.Content != null)
                            {
                                if (this._varGlobals.GlobalRequestContentLog && !isAuth)
                                {
                                    // The body is read after the timer stopped, so download time
                                    // for a large body does not count toward SlowRequest.
                                    var respBody = await ReadAndBufferResponseContentAsync(response, cancellationToken).ConfigureAwait(false);
                                    if (!string.IsNullOrWhiteSpace(respBody))
                                    {
                                        Log.Debug("ResponseBody: {Method} Size: {Size}", request.Method, respBody.Length.ToString("N0"));
                                        var safeBody = CompactJsonIfPossible(Truncate(respBody, BODY_MAX_CHARS));
                                        // Bodies of non-success responses go out at Error level,
                                        // while the surrounding detail is Debug.
                                        if (response.IsSuccessStatusCode)
                                        {
                                            Log.Debug("ResponseBody: {Method} {Body}", request.Method, safeBody);
                                        }
                                        else
                                        {
                                            Log.Error("ResponseBody: {Method} {Body}", request.Method, safeBody);
                                        }
                                    }
                                }
                            }

                            Log.Debug("///*** End Request {Method} Id: {RequestId} ***\\\\\\", request.Method, requestId);
                        }
                    }

                    return response;
                }
                catch (Exception ex)
                {
                    // Logged even for health paths, since the isHealth checks do not apply here.
                    Log.Error(ex, "LoggingHandler - SendAsync {Uri} {Message}", requestUri, ex.Message);
                    // The caller gets the failure itself (cancellation, network or timeout), and a
                    // response already received is released.
                    response?.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds one line such as "POST &lt;uri&gt; HTTP/1.1 | Accept=application/json |
        /// Authorization=***", with message headers before content headers and multiple values
        /// joined by commas.
        /// </summary>
        private static string BuildSafeRequestLog(HttpRequestMessage request)
        {
            static string JoinValues(IEnumerable<string> vals) => string.Join(",", vals);

            var sb = new StringBuilder();
            sb.Append($"{request.Method} {request.RequestUri} HTTP/{request.Version}");

            foreach (var h in request.Headers)
            {
                var v = IsSensitiveHeader(h.Key) ? "***" : JoinValues(h.Value);
                sb.Append($" | {h.Key}={v}");
            }

            if (request.Content != null)
            {
                foreach (var h in request.Content.Headers)
                {
                    var v = IsSensitiveHeader(h.Key) ? "***" : JoinValues(h.Value);
                    sb.Append($" | {h.Key}={v}");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Starts with the numeric status and reason phrase, such as "404 Not Found", followed by
        /// non-sensitive headers in the same " | key=value" form.
        /// </summary>
        private static string BuildSafeResponseLog(HttpResponseMessage response, Uri requestUri)
        {
            static string JoinValues(IEnumerable<string> vals) => string.Join(",", vals);

            var sb = new StringBuilder();
            sb.Append($"{(int)response.StatusCode} {response.ReasonPhrase}");

            foreach (var h in response.Headers)
            {
                if (IsSensitiveHeader(h.Key)) continue;
                sb.Append($" | {h.Key}={JoinValues(h.Value)}");
            }

            if (response.Content != null)
            {
                foreach (var h in response.Content.Headers)
                {
                    if (IsSensitiveHeader(h.Key)) continue;
                    sb.Append($" | {h.Key}={JoinValues(h.Value)}");
                }
            }

            return sb.ToString();
        }

        private static bool IsAuthBody(Uri requestUri)
        {
            var p = (requestUri.PathAndQuery ?? "").ToLowerInvariant();
            return p.StartsWith("/api/v1/auth/login")
                || p.StartsWith("/api/v1/auth/refresh")
                || p.StartsWith("/api/auth/login")
                || p.StartsWith("/api/auth/refresh");
        }

        private static bool IsSensitiveHeader(string headerKey)
        {
            // Header names compare case-insensitively, so "authorization" is masked too.
            return headerKey.Equals("Authorization", StringComparison.OrdinalIgnoreCase)
                || headerKey.Equals("x-api-key", StringComparison.OrdinalIgnoreCase)
                || headerKey.Equals("Cookie", StringComparison.OrdinalIgnoreCase)
                || headerKey.Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase);
        }

        private static string CompactJsonIfPossible(string content)
        {
            if (string.IsNullOrWhiteSpace(content)) return content;

            // Muy importante: esto evita convertir XML/SOAP en "JSON" por error.
            content = content.Trim();
            // Trimming first lets leading whitespace before { or [ still count as JSON; anything
            // else, such as XML, is returned trimmed and otherwise unchanged.
            if (!(content.StartsWith("{") || content.StartsWith("[")))
                return content;

            // Invalid JSON falls to the catch, where only the platform's own newline sequence is
            // replaced with spaces.
            try
            {
                // Valid JSON is re-serialized without indentation, collapsing a pretty-printed
                // body onto one line.
                return JToken.Parse(content).ToString(Newtonsoft.Json.Formatting.None);
            }
            catch
            {
                // No es JSON válido, lo devolvemos tal cual (sin saltos de línea)
                return content.Replace(Environment.NewLine, " ");
            }
        }

        private static string Truncate(string s, int maxChars)
        {
            if (string.IsNullOrEmpty(s)) return s;
            if (maxChars <= 0) return s;
            if (s.Length <= maxChars) return s;
            // A non-positive limit disables truncation; a 200,000-char body with the 131,072 limit
            // keeps the first 131,072 chars plus " ...(truncated, 200000 chars)".
            return s.Substring(0, maxChars) + $" ...(truncated, {s.Length} chars)";
        }

        /// <summary>
        /// Reads the content to bytes, decodes them, and installs a ByteArrayContent with the same
        /// content headers so the later send has a readable body.
        /// </summary>
        private static async Task<string> ReadAndBufferRequestContentAsync(HttpRequestMessage request, CancellationToken ct)
        {
            if (request.Content == null) return "";

            var bytes = await request.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
            var decoded = TryDecode(bytes, request.Content.Headers.ContentType?.CharSet);

            // Reinyectar para que la llamada real pueda leerlo
            var newContent = new ByteArrayContent(bytes);
            foreach (var h in request.Content.Headers)
                newContent.Headers.TryAddWithoutValidation(h.Key, h.Value);

            // Later handlers and the send see this copy, not the caller's original content object.
            request.Content = newContent;
            return decoded;
        }

        /// <summary>
        /// Same steps as for requests, leaving response.Content replaced with an equivalent
        /// buffered copy for the caller.
        /// </summary>
        private static async Task<string> ReadAndBufferResponseContentAsync(HttpResponseMessage response, CancellationToken ct)
        {
            if (response.Content == null) return "";

            var bytes = await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
            var decoded = TryDecode(bytes, response.Content.Headers.ContentType?.CharSet);

            var newContent = new ByteArrayContent(bytes);
            foreach (var h in response.Content.Headers)
                newContent.Headers.TryAddWithoutValidation(h.Key, h.Value);

            response.Content = newContent;
            return decoded;
        }

        /// <summary>
        /// Uses the charset from Content-Type when present; an unknown name makes
        /// Encoding.GetEncoding throw, which falls through to UTF-8, as does a missing charset.
        /// </summary>
        private static string TryDecode(byte[] bytes, string? charset)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(charset))
                    return Encoding.GetEncoding(charset).GetString(bytes);
            }
            catch
            {
                // fallback
            }

            return Encoding.UTF8.GetString(bytes);
        }
    }
}
