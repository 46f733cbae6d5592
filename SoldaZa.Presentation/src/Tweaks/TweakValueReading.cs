/*
 * Pairs a read outcome for one catalogue target with the value read, which only the Present
 * factory supplies. The other outcomes are shared static instances with a null value. TweakRow
 * matches these readings to its declared values by index.
 */
namespace SoldaZa.Presentation.Tweaks;

/// <summary>Bir hedefin okuma sonucu.</summary>
public sealed record TweakValueReading(TweakReadOutcome Outcome, TweakSetting? Value)
{
    public static TweakValueReading Present(TweakSetting value) => new(TweakReadOutcome.Present, value);

    public static readonly TweakValueReading Absent = new(TweakReadOutcome.Absent, null);
    public static readonly TweakValueReading KeyMissing = new(TweakReadOutcome.KeyMissing, null);
    public static readonly TweakValueReading TypeMismatch = new(TweakReadOutcome.TypeMismatch, null);
    public static readonly TweakValueReading Failed = new(TweakReadOutcome.Failed, null);
}
