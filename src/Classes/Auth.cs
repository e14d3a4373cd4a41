using Serilog;

namespace BelteLor.Classes;

/// <summary>
/// Cuenta del usuario: inicio de sesión, sesión guardada y cambio de contraseña.
/// </summary>
public class Auth
{
    private readonly AuthApi _authApi;
    private readonly TokenProvider _tokenProvider;
    private readonly HttpRequestsClient _httpRequestsClient;

    public Auth(AuthApi authApi, TokenProvider tokenProvider, HttpRequestsClient httpRequestsClient)
    {
        _authApi = authApi;
        _tokenProvider = tokenProvider;
        _httpRequestsClient = httpRequestsClient;
    }

    /// <summary>
    /// Inicia sesión y guarda los tokens; null si la API rechaza las credenciales o no responde.
    /// </summary>
    public async Task<TokenPair?> LoginAsync(string username, string password)
    {
        var tokens = await _authApi.LoginAsync(new LoginRequest { Username = username, Password = password });
        if (tokens != null)
            await _tokenProvider.SetTokensAsync(tokens);
        return tokens;
    }

    /// <summary>
    /// Los tokens de la sesión guardada si sigue vigente (o se pudo renovar); si no, null.
    /// </summary>
    public Task<TokenPair?> ResumeSessionAsync() => _tokenProvider.EnsureFreshAsync();

    /// <summary>
    /// Cambia la contraseña del usuario. Si la API la rechaza (o no responde con éxito) lo anota
    /// en la bitácora y lanza InvalidOperationException.
    /// </summary>
    public async Task<ChangePasswordResponse?> UserChangePasswordAsync(string currentPassword, string newPassword)
    {
        var result = await _httpRequestsClient.PutChangePasswordAsync(
            new ChangePasswordRequest { CurrentPassword = currentPassword, NewPassword = newPassword });

        if (!result.Success || result.Data is not { Changed: true })
        {
            var reason = result.Success ? "la contraseña actual no coincide" : result.ErrorMessage;
            Log.Warning("Cambio de contraseña rechazado: {msg}", reason);
            throw new InvalidOperationException($"Cambio de contraseña rechazado: {reason}");
        }

        return result.Data;
    }
}
