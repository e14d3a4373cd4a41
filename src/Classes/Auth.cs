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
    /// Cambia la contraseña del usuario; null si la API no respondió con éxito.
    /// </summary>
    public async Task<ChangePasswordResponse?> UserChangePasswordAsync(string currentPassword, string newPassword)
    {
        var result = await _httpRequestsClient.PutChangePasswordAsync(
            new ChangePasswordRequest { CurrentPassword = currentPassword, NewPassword = newPassword });

        if (!result.Success)
        {
            Log.Warning("Cambio de contraseña rechazado: {msg}", result.ErrorMessage);
            return null;
        }

        return result.Data;
    }
}
