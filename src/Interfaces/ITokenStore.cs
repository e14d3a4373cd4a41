namespace BelteLor.Interfaces;

/// <summary>
/// Almacén persistente del par de tokens del usuario.
/// </summary>
public interface ITokenStore
{
    Task SaveAsync(TokenPair tokens, CancellationToken cancellationToken = default);
    Task<TokenPair?> ReadAsync(CancellationToken cancellationToken = default);
    Task ClearAsync(CancellationToken cancellationToken = default);
}
