/*
 * Logs in against an HTTP auth service and refreshes tokens, turning each JSON reply into a
 * TokenPair. Both public methods serialize their request with BuildJsonContent and post it to a
 * relative path on the injected HttpClient. They treat 401 and 403 as a rejection and pass the
 * parsed AuthTokenResponseDto to BuildTokenPair, which works out the expiry and can keep an
 * earlier refresh token. LoginAsync catches every failure and answers null. RefreshAsync lets
 * exceptions reach the caller and reports a rejection through a separate flag.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace BelteLor.Classes;

public class AuthApi
{
    /// <summary>
    /// The endpoint paths used below are relative, so they only resolve when this client has a
    /// BaseAddress.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<AuthApi> _logger;

    public AuthApi(HttpClient httpClient, ILogger<AuthApi> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// Returns a TokenPair on success and null on every failure path. These are rejected
    /// credentials, any other non-success status, an empty or unparseable body, a reply
    /// BuildTokenPair refuses, cancellation or timeout, and any other exception. Each is logged as
    /// a warning with the username.
    /// </summary>
    public async Task<TokenPair?> LoginAsync(LoginRequest loginRequest, CancellationToken cancellationToken = default)
    {
        try
        {
            using var requestContent = BuildJsonContent(loginRequest);

            using var response = await _httpClient
                .PostAsync("/api/v1/auth/login", requestContent, cancellationToken)
                .ConfigureAwait(false);

            // 401 and 403 are tested before the generic success check, so rejected credentials are
            // logged without reading the body.
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                _logger.LogWarning("Login rechazado para usuario {Username}. Status={Status}", loginRequest.Username, response.StatusCode);
                return null;
            }

            if (response.IsSuccessStatusCode == false)
            {
                // The error body is read only to put it in the log.
                var errorBody = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                _logger.LogWarning(
                    "Fallo login para {Username}. Status={Status}. Body={Body}",
                    loginRequest.Username, response.StatusCode, errorBody);
                return null;
            }

            var body = await response.Content
                .ReadAsStringAsync(cancellationToken)
                .ConfigureAwait(false);

            // A success status with a blank body still counts as a failed login.
            if (string.IsNullOrWhiteSpace(body))
            {
                _logger.LogWarning("Login OK pero respuesta vacía para {Username}.", loginRequest.Username);
                return null;
            }

            AuthTokenResponseDto? tokenResponse;
            // The inner catch exists so that a parse failure is logged together with the raw body,
            // which the outer catch does not log.
            try
            {
                tokenResponse = JsonConvert.DeserializeObject<AuthTokenResponseDto>(body);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "No se pudo deserializar respuesta de login. Usuario={Username}. Body={Body}",
                    loginRequest.Username, body);
                return null;
            }

            if (tokenResponse == null)
            {
                _logger.LogWarning("Login OK pero tokenResponse null para {Username}. Body={Body}", loginRequest.Username, body);
                return null;
            }

            // At login there is no earlier refresh token, so the pair carries only the one the
            // server returns, or null.
            var tokenPair = BuildTokenPair(tokenResponse, existingRefreshToken: null);

            if (tokenPair == null)
            {
                _logger.LogWarning("Login OK pero TokenPair no se pudo construir para {Username}.", loginRequest.Username);
                return null;
            }

            _logger.LogInformation("Login usuario: {Username} exitoso!", loginRequest.Username);
            return tokenPair;
        }
        catch (OperationCanceledException)
        {
            // Covers an explicitly cancelled token and also HttpClient timeouts, which surface as
            // TaskCanceledException, a subclass of OperationCanceledException.
            _logger.LogWarning("Login cancelado/timeout para {Username}.", loginRequest.Username);
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error inesperado en LoginAsync para {Username}.", loginRequest.Username);
            return null;
        }
    }

    /// <summary>
    /// Network errors, cancellation and malformed JSON propagate to the caller. IsUnAuthorized is
    /// true only for 401 or 403, which separates a rejected refresh from other failures; those
    /// return (null, false).
    /// </summary>
    public async Task<(TokenPair? TokenPair, bool IsUnAuthorized)> RefreshAsync(
        RefreshTokenRequest refreshTokenRequest,
        string existingRefreshToken,
        CancellationToken cancellationToken = default)
    {
        using var requestContent = BuildJsonContent(refreshTokenRequest);
        var response = await _httpClient.PostAsync("/api/v1/auth/refresh", requestContent, cancellationToken).ConfigureAwait(false);

        if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
        {
            _logger.LogWarning("Refresh no autorizado: {Status}", response.StatusCode);
            return (null, true);
        }

        if (response.IsSuccessStatusCode == false)
        {
            _logger.LogWarning("Error al refrescar token: {Status}", response.StatusCode);
            return (null, false);
        }

        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        // A body of the JSON literal null deserializes to null, and BuildTokenPair then yields
        // null, giving (null, false).
        var tokenResponse = JsonConvert.DeserializeObject<AuthTokenResponseDto>(body);
        if (tokenResponse != null)
            _logger.LogWarning("Refresh completado!! usuario autorizado: {Username}", tokenResponse.UserName);
        // If the reply omits a refresh token, existingRefreshToken is carried over, so the caller
        // still ends up with one.
        return (BuildTokenPair(tokenResponse, existingRefreshToken), false);
    }

    /// <summary>
    /// The explicit ContentType replaces the one StringContent derives from its arguments, so the
    /// header carries no charset parameter while the body is still encoded as UTF-8.
    /// </summary>
    private static HttpContent BuildJsonContent(object payload)
    {
        return new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json")
        {
            Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
        };
    }

    /// <summary>
    /// Returns null when the reply has no access token or when no expiry can be found from either
    /// source.
    /// </summary>
    private static TokenPair? BuildTokenPair(AuthTokenResponseDto? tokenResponse, string? existingRefreshToken)
    {
        if (tokenResponse == null || string.IsNullOrWhiteSpace(tokenResponse.AccessToken))
            return null;

        DateTimeOffset? expiresAtUtc = null;
        // ExpiresIn is taken as seconds from now: 3600 gives UtcNow plus one hour. Zero or a
        // negative value leaves the expiry unset for the JWT fallback.
        if (tokenResponse.ExpiresIn > 0)
            expiresAtUtc = DateTimeOffset.UtcNow.AddSeconds(tokenResponse.ExpiresIn);

        // Only used when ExpiresIn gave nothing. If the token yields no expiry either, the whole
        // pair is refused.
        expiresAtUtc ??= JwtTokenHelper.GetExpiration(tokenResponse.AccessToken);
        if (expiresAtUtc == null)
            return null;

        var refreshToken = string.IsNullOrWhiteSpace(tokenResponse.RefreshToken)
            ? existingRefreshToken
            : tokenResponse.RefreshToken;

        // A missing or blank token type defaults to Bearer.
        var tokenType = string.IsNullOrWhiteSpace(tokenResponse.TokenType) ? "Bearer" : tokenResponse.TokenType;

        return new TokenPair
        {
            AccessToken = tokenResponse.AccessToken,
            RefreshToken = refreshToken,
            TokenType = tokenType,
            ExpiresAtUtc = expiresAtUtc.Value,
            UserName = tokenResponse.UserName,
            UserId = tokenResponse.UserId,
            Role = tokenResponse.Role
        };
    }
}
