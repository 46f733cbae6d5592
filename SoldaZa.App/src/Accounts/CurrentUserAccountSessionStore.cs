using System.IO;
using System.Text.Json;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.App;

/// <summary>
/// Remembers the desktop session of the signed-in Windows user in %LOCALAPPDATA%\SoldaZa,
/// encrypted for that user. Ownership is an exclusive lock file, so a second program instance
/// (another desktop session of the same user) cannot use the same refresh token at once.
/// </summary>
internal sealed class CurrentUserAccountSessionStore : IAccountSessionStore
{
    public static CurrentUserAccountSessionStore Default { get; } = new(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoldaZa", "account"),
        CurrentUserProtection.Protect, CurrentUserProtection.Unprotect);

    private readonly string _directory;
    private readonly Func<byte[], byte[]> _protect;
    private readonly Func<byte[], byte[]> _unprotect;

    internal CurrentUserAccountSessionStore(string directory, Func<byte[], byte[]> protect, Func<byte[], byte[]> unprotect)
    {
        _directory = directory;
        _protect = protect;
        _unprotect = unprotect;
    }

    private string SessionPath => Path.Combine(_directory, "session.bin");

    /// <summary>Throws SessionInUse while another process holds the lock.</summary>
    public Task<IDisposable> AcquireOwnershipAsync(CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        Directory.CreateDirectory(_directory);
        try
        {
            IDisposable handle = new FileStream(Path.Combine(_directory, "session.lock"), FileMode.OpenOrCreate,
                FileAccess.ReadWrite, FileShare.None);
            return Task.FromResult(handle);
        }
        catch (IOException)
        {
            throw new AccountException(AccountFailure.SessionInUse);
        }
    }

    /// <summary>A file that cannot be decrypted or parsed (another user's, damaged) counts as no session.</summary>
    public async Task<RememberedSession?> LoadAsync(CancellationToken token)
    {
        byte[] content;
        try { content = await File.ReadAllBytesAsync(SessionPath, token).ConfigureAwait(false); }
        catch (FileNotFoundException) { return null; }
        catch (DirectoryNotFoundException) { return null; }
        try
        {
            return JsonSerializer.Deserialize<RememberedSession>(_unprotect(content));
        }
        catch (Exception error) when (error is JsonException or System.ComponentModel.Win32Exception
            or System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }

    public async Task SaveAsync(RememberedSession session, CancellationToken token)
    {
        Directory.CreateDirectory(_directory);
        var temporary = SessionPath + ".tmp";
        await File.WriteAllBytesAsync(temporary, _protect(JsonSerializer.SerializeToUtf8Bytes(session)), token)
            .ConfigureAwait(false);
        // The replace is atomic, so a crash mid-write leaves the previous session readable.
        File.Move(temporary, SessionPath, overwrite: true);
    }

    public Task ClearAsync(CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        File.Delete(SessionPath);
        return Task.CompletedTask;
    }
}
