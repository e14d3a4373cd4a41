/*
 * Attaches an access token to outgoing HTTP requests and retries once after a 401. Requests with
 * no URI, or for login, refresh and health paths, pass straight through. Other requests are copied
 * first. TokenProvider is then asked for a fresh token before the send. On a 401 a forced refresh
 * puts the new token on the copy, and the copy's response replaces the failed one.
 */
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http.Headers;

namespace BelteLor.Classes
{
    public class JwtRefreshHandler : DelegatingHandler
    {
        private readonly TokenProvider _tokenProvider;
        private readonly ILogger<JwtRefreshHandler> _logger;

        public JwtRefreshHandler(
            TokenProvider tokenProvider,
            ILogger<JwtRefreshHandler> logger)
        {
            _tokenProvider = tokenProvider;
            _logger = logger;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // Nunca tocar login/refresh/health
            if (ShouldSkipAuth(request.RequestUri))
            {
                // Auth and health requests get no token lookup and no retry.
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }

            // Clonar ANTES de usar el request (request.Content será consumido al primer envío)
            var requestClone = await CloneHttpRequestMessageAsync(request, cancellationToken).ConfigureAwait(false);

            // Preflight: si falta menos de skew, refresca antes de enviar
            var fresh = await _tokenProvider.EnsureFreshAsync(cancellationToken).ConfigureAwait(false);
            // A null result leaves the request's existing Authorization header as it is; TokenType
            // falls back to Bearer when absent.
            if (fresh != null)
            {
                request.Headers.Authorization =
                    new AuthenticationHeaderValue(fresh.TokenType ?? "Bearer", fresh.AccessToken);
            }

            // 1) Primer intento con el token que haya (ya verificado/renovado preventivamente)
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // 2) Si 401 -> refrescar una sola vez y reintentar (clon SIN token viejo)
            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            // Only one forced refresh happens per call; if the retry also gets a 401, that
            // response is returned as is.
            var forced = await _tokenProvider.ForceRefreshAsync(cancellationToken).ConfigureAwait(false);
            if (forced == null)
            {
                return response; // no se pudo refrescar -> devolver el 401
            }

            // The copy was taken before the preflight token was set, so its Authorization holds
            // only the caller's original value until it is replaced here.
            requestClone.Headers.Authorization =
                new AuthenticationHeaderValue(forced.TokenType ?? "Bearer", forced.AccessToken);

            // The first 401 is disposed because only the retry's response reaches the caller.
            response.Dispose();
            return await base.SendAsync(requestClone, cancellationToken).ConfigureAwait(false);
        }

        private static bool ShouldSkipAuth(Uri? uri)
        {
            if (uri == null) return true;

            // Lower-cased prefix matching, so "/Health/ready" and "/api/v1/auth/login?x=1" are
            // both skipped.
            var p = uri.PathAndQuery.ToLowerInvariant();
            return p.StartsWith("/api/v1/auth/login")
                || p.StartsWith("/api/v1/auth/refresh")
                || p.StartsWith("/health");
        }

        private static async Task<HttpRequestMessage> CloneHttpRequestMessageAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri);

            foreach (var h in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }

            if (request.Content != null)
            {
                // The body is read into bytes so the copy has its own content for the retry;
                // content headers such as Content-Type are copied onto it.
                var bytes = await request.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
                clone.Content = new ByteArrayContent(bytes);
                foreach (var h in request.Content.Headers)
                {
                    clone.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }

            clone.Version = request.Version;

            return clone;
        }
    }
}
