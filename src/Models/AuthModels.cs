/*
 * Carries the bodies of login, token refresh, profile update and password change, plus TokenPair,
 * the form in which a token response is kept. AuthTokenResponseDto gives the lifetime as an int,
 * ExpiresIn, while TokenPair stores a point in time, ExpiresAtUtc.
 */
namespace BelteLor.Models;

public class LoginRequest
{
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}

public class RefreshTokenRequest
{
    public string RefreshToken { get; set; } = string.Empty;
}

public class AuthTokenResponseDto
{
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public string? TokenType { get; set; }
    public int ExpiresIn { get; set; }
    public string? UserName { get; set; }
    public string? UserId { get; set; }
    public string? Role { get; set; }
}

/// <summary>
/// Par de tokens guardado localmente, con la expiración del access token en UTC.
/// </summary>
public class TokenPair
{
    public string AccessToken { get; set; } = string.Empty;
    public string? RefreshToken { get; set; }
    public string? TokenType { get; set; }
    public DateTimeOffset ExpiresAtUtc { get; set; }
    public string? UserName { get; set; }
    public string? UserId { get; set; }
    public string? Role { get; set; }
}

public class User
{
    public string? Username { get; set; }
    public string? Role { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
}

public class UpdateUserProfileRequest
{
    /// <summary>
    /// Every field is nullable, so a request may leave any of them unset.
    /// </summary>
    public string? PhoneNumber { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
}

public class ChangePasswordRequest
{
    public string CurrentPassword { get; set; } = string.Empty;
    public string NewPassword { get; set; } = string.Empty;
}

public class ChangePasswordResponse
{
    public bool Changed { get; set; }
}
