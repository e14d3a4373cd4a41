/*
 * Persists a TokenPair to a single file in the current user's local application data folder.
 * Saving serializes the pair to JSON with Newtonsoft and encrypts the UTF-8 bytes with Windows
 * DPAPI under the CurrentUser scope; reading reverses those steps. The three operations share only
 * the file path fixed in the constructor. They log and swallow every exception, so a failure shows
 * up as a no-op on save and clear, or as null on read.
 */
using System.Security.Cryptography;
using System.Text;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

namespace BelteLor.Classes;

/// <summary>
/// Guarda los tokens en %LOCALAPPDATA%\Sierra\tokens.dat, protegidos con DPAPI
/// (scope CurrentUser: solo el mismo usuario de Windows puede descifrarlo).
/// </summary>
public class DpapiTokenStore : ITokenStore
{
    private readonly string _storagePath;
    private readonly ILogger<DpapiTokenStore> _logger;

    public DpapiTokenStore(ILogger<DpapiTokenStore> logger)
    {
        _logger = logger;

        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalsanix");
        // Creating the directory here lets SaveAsync write the file without checking for the
        // folder.
        Directory.CreateDirectory(dir);
        _storagePath = Path.Combine(dir, "tokens.dat");
    }

    public async Task SaveAsync(TokenPair tokens, CancellationToken cancellationToken = default)
    {
        try
        {
            var json = JsonConvert.SerializeObject(tokens);
            // No extra entropy is passed, so Unprotect in ReadAsync must also pass null for the
            // blob to decrypt.
            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
            // Overwrites any existing file with the new blob.
            await File.WriteAllBytesAsync(_storagePath, bytes, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al guardar tokens protegidos.");
        }
    }

    public async Task<TokenPair?> ReadAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing file and a failed read both return null, so callers cannot tell them
            // apart.
            if (!File.Exists(_storagePath))
                return null;

            var encrypted = await File.ReadAllBytesAsync(_storagePath, cancellationToken).ConfigureAwait(false);
            // Unprotect throws if the blob was written by another Windows user or is damaged; the
            // catch below turns that into null.
            var decrypted = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser);
            return JsonConvert.DeserializeObject<TokenPair>(Encoding.UTF8.GetString(decrypted));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al leer tokens protegidos.");
            return null;
        }
    }

    /// <summary>
    /// The delete runs synchronously, so the method returns an already completed task.
    /// </summary>
    public Task ClearAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            if (File.Exists(_storagePath))
                File.Delete(_storagePath);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error al borrar tokens protegidos.");
        }

        return Task.CompletedTask;
    }
}
