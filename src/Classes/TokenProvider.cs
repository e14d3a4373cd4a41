using Microsoft.Extensions.Logging;

namespace BelteLor.Classes;

/// <summary>
/// Mantiene el par de tokens vigente (en memoria y en el ITokenStore) y lo renueva con el refresh
/// token antes de que expire el access token, o cuando la API responde 401.
/// </summary>
public class TokenProvider
{
    /// <summary>
    /// Margen antes de la expiración en el que el token ya se renueva.
    /// </summary>
    private static readonly TimeSpan RefreshSkew = TimeSpan.FromSeconds(60);

    private readonly AuthApi _authApi;
    private readonly ITokenStore _tokenStore;
    private readonly ILogger<TokenProvider> _logger;
    private readonly SemaphoreSlim _sync = new(1, 1);
    private TokenPair? _current;
    private bool _loaded;

    public TokenProvider(AuthApi authApi, ITokenStore tokenStore, ILogger<TokenProvider> logger)
    {
        _authApi = authApi;
        _tokenStore = tokenStore;
        _logger = logger;
    }

    /// <summary>
    /// Guarda el par recibido en el login como el vigente.
    /// </summary>
    public async Task SetTokensAsync(TokenPair tokens, CancellationToken cancellationToken = default)
    {
        await _sync.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _current = tokens;
            _loaded = true;
            await _tokenStore.SaveAsync(tokens, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _sync.Release();
        }
    }

    /// <summary>
    /// Devuelve el par vigente, renovándolo si expira dentro del margen. Null si no hay sesión.
    /// </summary>
    public async Task<TokenPair?> EnsureFreshAsync(CancellationToken cancellationToken = default)
    {
        await _sync.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var current = await LoadAsync(cancellationToken).ConfigureAwait(false);
            if (current == null) return null;

            if (current.ExpiresAtUtc - DateTimeOffset.UtcNow > RefreshSkew) return current;

            return await RefreshCoreAsync(current, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _sync.Release();
        }
    }

    /// <summary>
    /// Renueva el par aunque no haya expirado (tras un 401). Null si no se pudo renovar.
    /// </summary>
    public async Task<TokenPair?> ForceRefreshAsync(CancellationToken cancellationToken = default)
    {
        await _sync.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var current = await LoadAsync(cancellationToken).ConfigureAwait(false);
            if (current == null) return null;

            return await RefreshCoreAsync(current, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _sync.Release();
        }
    }

    private async Task<TokenPair?> LoadAsync(CancellationToken cancellationToken)
    {
        if (!_loaded)
        {
            _current = await _tokenStore.ReadAsync(cancellationToken).ConfigureAwait(false);
            _loaded = true;
        }

        return _current;
    }

    private async Task<TokenPair?> RefreshCoreAsync(TokenPair current, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(current.RefreshToken)) return null;

        try
        {
            var (tokens, isUnAuthorized) = await _authApi
                .RefreshAsync(new RefreshTokenRequest { RefreshToken = current.RefreshToken! }, current.RefreshToken!, cancellationToken)
                .ConfigureAwait(false);

            if (tokens != null)
            {
                _current = tokens;
                await _tokenStore.SaveAsync(tokens, cancellationToken).ConfigureAwait(false);
                return tokens;
            }

            // Un refresh token rechazado ya no sirve: se descarta la sesión guardada.
            if (isUnAuthorized)
            {
                _current = null;
                await _tokenStore.ClearAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "No se pudo refrescar el token.");
        }

        return null;
    }
}
