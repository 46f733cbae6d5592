/*
 * Describes the result of a tweak write and provides a placeholder store for when no user hive
 * provider is attached. The placeholder reports itself as unavailable and fails every read, write
 * and delete, using Win32 code 0.
 */
namespace SoldaZa.Presentation.Tweaks;

/// <summary>
/// Soyutlanmış yazıcı için Win32 sonucu.
/// </summary>
public sealed record TweakWriteResult(TweakWriteOutcome Outcome, uint Win32Code, string Detail)
{
    /// <summary>
    /// Shared success value with code 0 and an empty detail string.
    /// </summary>
    public static readonly TweakWriteResult Written = new(TweakWriteOutcome.Written, 0, string.Empty);

    public static TweakWriteResult Denied(uint win32Code, string detail) =>
        new(TweakWriteOutcome.AccessDenied, win32Code, detail);

    public static TweakWriteResult Failed(uint win32Code, string detail) =>
        new(TweakWriteOutcome.Failed, win32Code, detail);

    /// <summary>
    /// Only Written counts as success; AccessDenied and Failed both return false.
    /// </summary>
    public bool IsWritten => Outcome == TweakWriteOutcome.Written;
}

/// <summary>
/// Kullanıcı kovanı sağlayıcısı bağlı olmadığında kullanılan uygulama;
/// okuma ve yazma işlemleri başarısız sonuç döner.
/// </summary>
public sealed class NullTweakStore : ITweakStore
{
    public static NullTweakStore Instance { get; } = new();

    /// <summary>
    /// The private constructor leaves Instance as the only object of this class.
    /// </summary>
    private NullTweakStore()
    {
    }

    public bool IsAvailable => false;

    public TweakValueReading Read(string subkey, string name) => TweakValueReading.Failed;

    /// <summary>
    /// A Win32 code of 0 here does not mean success; callers should check IsWritten or Outcome.
    /// </summary>
    public TweakWriteResult Write(string subkey, string name, TweakSetting value) =>
        TweakWriteResult.Failed(0, "kullanıcı kovanı sağlayıcısı bağlı değil");

    public TweakWriteResult Delete(string subkey, string name) =>
        TweakWriteResult.Failed(0, "kullanıcı kovanı sağlayıcısı bağlı değil");
}
