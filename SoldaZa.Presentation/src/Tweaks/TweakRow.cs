/*
 * Holds the UI state of one catalogue tweak and derives bindable, localized texts from it. A new
 * row starts locked and shows only its declared target values. Its state is then replaced from one
 * of three sources: a service scan, a service apply (BeginApply followed by one outcome method),
 * or user-side readings and writes. Each private setter raises notifications for the computed
 * properties that depend on it. Selection is gated by IsSelectable, and each change of the stored
 * selection is reported to the optional callback.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>
/// Katalogdaki tek bir tweak'in arayüz durumu: görünür metinler, okuma
/// kararı, seçim ve son komut sonucu.
/// </summary>
public sealed class TweakRow : ObservableObject
{
    /// <summary>
    /// Invoked with this row whenever the stored selection actually changes, whether through the
    /// IsSelected setter or a forced Unselect.
    /// </summary>
    private readonly Action<TweakRow>? _selectionChanged;
    private TweakStatus _status;
    private TweakEffect _effect;
    private TweakReason _reason;
    private uint _win32Code;
    private bool _requiresReboot;
    private bool _isRevertible;
    private ErrorCode _lastError;
    private bool _isWorking;
    private string _detail = string.Empty;
    private bool _isSelected;
    private IReadOnlyList<TweakValueLine> _values = Array.Empty<TweakValueLine>();
    /// <summary>
    /// A new row starts locked with this key, so it cannot be selected until a reading or result
    /// clears the lock; HasRowLockText excludes this key, so the initial lock adds no subtitle.
    /// </summary>
    private string _lockKey = "Tweaks.Lock.NotScanned";
    private bool _isVisible = true;

    public TweakRow(TweakDefinition definition, Action<TweakRow>? selectionChanged = null)
    {
        Definition = definition;
        _selectionChanged = selectionChanged;
        // Before any reading, only the catalogue's desired values are known: one line per declared
        // value, with empty current text.
        Values = BuildDeclaredValues(definition);
    }

    public TweakDefinition Definition { get; }

    public TweakId Id => Definition.Id;

    public TweakGroupKind Group => Definition.Group;

    public TweakProvider Provider => Definition.Provider;

    public TweakPriority Priority => Definition.Priority;

    public TweakRisk Risk => Definition.Risk;

    public string Title => Loc.Instance[LocKeys.ForTweakTitle(Id)];

    public string Description => Loc.Instance[LocKeys.ForTweakDescription(Id)];

    public string RiskText => Loc.Instance[LocKeys.ForTweakRisk(Risk)];

    public string PriorityText => Loc.Instance[LocKeys.ForTweakPriority(Priority)];

    public string StatusText => Loc.Instance[LocKeys.ForTweakState(Status)];

    /// <summary>Neden yoksa boş metin.</summary>
    public string ReasonText =>
        Reason == TweakReason.Unspecified
            ? string.Empty
            : Loc.Instance[LocKeys.ForTweakReason(Reason)];

    public string WarningText =>
        Definition.WarningKey is { } warning ? Loc.Instance[warning] : string.Empty;

    public bool HasWarning => Definition.WarningKey is not null;

    /// <summary>
    /// The key is null once a reading or result has cleared the lock, which yields empty text.
    /// </summary>
    public string LockText => LockKey is null ? string.Empty : Loc.Instance[LockKey];

    public TweakStatus Status
    {
        get => _status;
        private set
        {
            // SetProperty returns true only on an actual change, so dependent properties are
            // re-announced only then.
            if (SetProperty(ref _status, value))
            {
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(IsSelectable));
                OnPropertyChanged(nameof(NeedsAttention));
            }
        }
    }

    public TweakEffect Effect
    {
        get => _effect;
        private set
        {
            if (SetProperty(ref _effect, value))
                OnPropertyChanged(nameof(IsPendingReboot));
        }
    }

    /// <summary>Durumun sebebi.</summary>
    public TweakReason Reason
    {
        get => _reason;
        private set
        {
            if (SetProperty(ref _reason, value))
            {
                OnPropertyChanged(nameof(ReasonText));
                OnPropertyChanged(nameof(HasReason));
                OnPropertyChanged(nameof(SubtitleText));
                OnPropertyChanged(nameof(HasSubtitle));
            }
        }
    }

    public bool HasReason => Reason != TweakReason.Unspecified;

    /// <summary>Değişiklik yeniden başlatma bekliyor.</summary>
    public bool IsPendingReboot => Effect == TweakEffect.PendingReboot;

    /// <summary>Ham Win32 kodu; sıfır kod yok demektir.</summary>
    public uint Win32Code
    {
        get => _win32Code;
        private set
        {
            if (SetProperty(ref _win32Code, value))
            {
                OnPropertyChanged(nameof(HasWin32Code));
                OnPropertyChanged(nameof(Win32Text));
            }
        }
    }

    public bool RequiresReboot
    {
        get => _requiresReboot;
        private set => SetProperty(ref _requiresReboot, value);
    }

    public bool HasWin32Code => Win32Code != 0;

    /// <summary>
    /// Zero means no code, giving empty text; any other value goes through a localized format key.
    /// </summary>
    public string Win32Text => Win32Code == 0
        ? string.Empty
        : Loc.Instance.Format("Tweaks.Win32CodeFormat", Win32Code);

    public bool IsRevertible
    {
        get => _isRevertible;
        private set => SetProperty(ref _isRevertible, value);
    }

    public ErrorCode LastError
    {
        get => _lastError;
        private set
        {
            if (SetProperty(ref _lastError, value))
            {
                OnPropertyChanged(nameof(HasError));
                OnPropertyChanged(nameof(ErrorText));
                OnPropertyChanged(nameof(SubtitleText));
                OnPropertyChanged(nameof(HasSubtitle));
            }
        }
    }

    public bool HasError => LastError != ErrorCode.Unspecified;

    public string ErrorText => HasError
        ? Loc.Instance[LocKeys.ForErrorCode(LastError)]
        : string.Empty;

    public string Detail
    {
        get => _detail;
        private set
        {
            if (SetProperty(ref _detail, value))
                OnPropertyChanged(nameof(HasDetail));
        }
    }

    public bool HasDetail => Detail.Length > 0;

    public bool IsWorking
    {
        get => _isWorking;
        private set
        {
            if (SetProperty(ref _isWorking, value))
                OnPropertyChanged(nameof(IsSelectable));
        }
    }

    public IReadOnlyList<TweakValueLine> Values
    {
        get => _values;
        private set
        {
            // Lists compare by reference here, so assigning a new list with identical content
            // still counts as a change and refreshes the preview properties.
            if (SetProperty(ref _values, value))
            {
                OnPropertyChanged(nameof(HasValuePreview));
                OnPropertyChanged(nameof(PreviewCurrent));
                OnPropertyChanged(nameof(PreviewDesired));
            }
        }
    }

    /// <summary>Tek değerli katalog kurallarında geçerli okuma özeti.</summary>
    public bool HasValuePreview => Values.Count == 1;

    /// <summary>
    /// A preview exists only for exactly one value line; rows with zero, two or more lines get
    /// empty preview texts.
    /// </summary>
    public string PreviewCurrent => HasValuePreview ? Values[0].CurrentText : string.Empty;

    public string PreviewDesired => HasValuePreview ? Values[0].DesiredText : string.Empty;

    public string LockKey
    {
        get => _lockKey;
        private set
        {
            if (SetProperty(ref _lockKey, value))
            {
                OnPropertyChanged(nameof(LockText));
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(IsSelectable));
                OnPropertyChanged(nameof(SubtitleText));
                OnPropertyChanged(nameof(HasSubtitle));
                OnPropertyChanged(nameof(HasRowLockText));
            }
        }
    }

    public bool IsLocked => LockKey is not null;

    /// <summary>Satır altında gösterilen kilit metni; taranmamış satırın
    /// kilidi burada gösterilmez.</summary>
    public bool HasRowLockText => IsLocked && LockKey != "Tweaks.Lock.NotScanned";

    /// <summary>Sonuç, karar ve kilit için var olan tek ikincil metin sırası.</summary>
    public string SubtitleText => HasError
        ? ErrorText
        : HasReason
            ? ReasonText
            : HasRowLockText
                ? LockText
                : string.Empty;

    /// <summary>
    /// SubtitleText takes the first non-empty of error, reason and row lock text. For example, a
    /// row with LastError set and Reason ValueAbsent shows only the error text.
    /// </summary>
    public bool HasSubtitle => SubtitleText.Length > 0;

    /// <summary>
    /// A row can be selected only when it is unlocked, not working and reads NotOptimized;
    /// Optimized, Error, Unspecified and unscanned rows cannot be.
    /// </summary>
    public bool IsSelectable => !IsLocked && !IsWorking && Status == TweakStatus.NotOptimized;

    public bool NeedsAttention => Status == TweakStatus.NotOptimized;

    /// <summary>Doğrulanmamış veya işlem gören satır seçilemez.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // A request to select an unselectable row stores false instead; the callback fires
            // only when the stored value changes.
            var effective = value && IsSelectable;
            if (SetProperty(ref _isSelected, effective))
                _selectionChanged?.Invoke(this);
        }
    }

    /// <summary>Katalogda arama filtresiyle konur.</summary>
    public bool IsVisible
    {
        get => _isVisible;
        internal set => SetProperty(ref _isVisible, value);
    }

    /// <summary>
    /// Dil değiştiğinde mevcut satır nesnesi korunarak değer satırları ve
    /// tüm bağlı metinler yeniden bildirilir.
    /// </summary>
    public void RefreshLocalization()
    {
        // A fresh list makes the Values setter raise its preview notifications; the empty property
        // name then signals that every property changed, so bindings re-read all localized texts.
        Values = Values.ToList();
        OnPropertyChanged(string.Empty);
    }

    /// <summary>Kesin okumanın dönüş değerini yansıtır.</summary>
    public void ApplyServiceState(TweakState state)
    {
        // Value lines are rebuilt from the service state: Dword values as invariant decimal text,
        // text values as-is.
        Values = state.Values.Select(value => new TweakValueLine(value.Target, value.Presence, Format(value.Current), Format(value.Desired))).ToList();
        RequiresReboot = state.RequiresReboot;
        IsRevertible = state.Revertible;
        Win32Code = state.Win32Code;
        Reason = state.Reason;
        Status = state.Status;
        Effect = state.Effect;
        // Kesin okuma önceki sonucun hatasını ve ayrıntısını temizler.
        LastError = ErrorCode.Unspecified;
        Detail = string.Empty;
        IsWorking = false;
        // A definite reading removes any lock, including the initial not-scanned one. It also
        // drops the selection, so selection is never carried over to the new state.
        LockKey = null;
        Unselect();
    }

    public void BeginApply()
    {
        // IsSelected is not re-evaluated here, so a selected row stays selected while IsWorking
        // makes it unselectable.
        LastError = ErrorCode.Unspecified;
        Detail = string.Empty;
        IsWorking = true;
    }

    public void ApplyOperationResult(TweakOperationResult result)
    {
        IsRevertible = result.Revertible;
        Win32Code = result.Win32Code;
        Reason = result.Reason;
        Status = result.Status;
        Effect = result.Effect;
        LastError = result.Error;
        Detail = result.Detail;
        // The lock and working flag are cleared before the selection check, because IsSelectable
        // depends on both.
        LockKey = null;
        IsWorking = false;
        ReleaseSelectionAfterApply(result.Error);
    }

    /// <summary>İstem reddedildi; hata ve ayrıntı satıra yazılır.</summary>
    public void MarkApplyRejected(ErrorCode error, string detail)
    {
        // Status, Reason, Effect and values stay as they were; only the code, error and detail
        // change.
        Win32Code = 0;
        LastError = error;
        Detail = detail;
        IsWorking = false;
        // Hata varken hâlâ seçilebilir olan satır seçili kalır.
        ReleaseSelectionAfterApply(error);
    }

    /// <summary>İstem gönderilmedi; satır yalnız işlem durumundan çıkarılır.</summary>
    public void AbandonApply()
    {
        // Error and detail keep the state BeginApply left them in, and the selection is untouched.
        IsWorking = false;
    }

    /// <summary>Bağlantı çağrı sırasında kapandı; istemin daemon'a gidip
    /// gitmediği bilinmiyor. Satır başarı göstergesi taşımaz.</summary>
    public void MarkApplyUnanswered(string detail)
    {
        // Status Unspecified makes the row unselectable and clears NeedsAttention, since no
        // outcome is known.
        Win32Code = 0;
        Reason = TweakReason.Unspecified;
        Status = TweakStatus.Unspecified;
        Effect = TweakEffect.Unspecified;
        LastError = ErrorCode.Internal;
        Detail = detail;
        IsWorking = false;
        Unselect();
    }

    /// <summary>Satırı bilinmeyen duruma getirir; katalogdaki hedef değerler
    /// gösterilir ve satır verilen kilit anahtarıyla kilitlenir.</summary>
    public void MarkUnavailable(string lockKey, TweakReason reason = TweakReason.Unspecified)
    {
        // Values and the reboot flag return to the catalogue declarations, as in a freshly built
        // row.
        Values = BuildDeclaredValues(Definition);
        RequiresReboot = Definition.RequiresReboot;
        IsRevertible = false;
        Win32Code = 0;
        Reason = reason;
        Status = TweakStatus.Unspecified;
        Effect = TweakEffect.Unspecified;
        LastError = ErrorCode.Unspecified;
        Detail = string.Empty;
        IsWorking = false;
        // Any non-null key locks the row; passing the not-scanned key keeps the lock out of the
        // subtitle.
        LockKey = lockKey;
        Unselect();
    }

    /// <summary>Kullanıcı tarafında yapılan okumaları satıra yansıtır; önceki
    /// hata ve ayrıntı temizlenir.</summary>
    public void ApplyUserReadings(IReadOnlyList<TweakValueReading> readings, bool revertible = false)
    {
        // Throws ArgumentException if the number of readings differs from the catalogue's value
        // count.
        WriteUserState(readings, revertible);
        LastError = ErrorCode.Unspecified;
        Detail = string.Empty;
        IsWorking = false;
        Unselect();
    }

    /// <summary>Kullanıcı tarafındaki yazmanın sonucunu okumalarla birlikte
    /// yansıtır; verilen neden yalnız boş değilse okunan nedenin yerine geçer.</summary>
    public void ApplyUserWriteResult(
        IReadOnlyList<TweakValueReading> readings,
        ErrorCode error,
        TweakReason reason,
        uint win32Code,
        string detail,
        bool revertible)
    {
        // Win32Code is set after WriteUserState, which zeroes it. The reason computed from the
        // readings is replaced only by a non-Unspecified reason; for example, a write reporting
        // Unspecified keeps a ValueTypeMismatch derived from the readings.
        WriteUserState(readings, revertible);
        LastError = error;
        Detail = detail;
        Win32Code = win32Code;
        if (reason != TweakReason.Unspecified)
            Reason = reason;
        IsWorking = false;
        // With no error, the selection is dropped; with an error, it stays only if the new
        // readings still leave the row unlocked and NotOptimized.
        ReleaseSelectionAfterApply(error);
    }

    /// <summary>
    /// Pairs readings with Definition.Values by index and derives status, reason and effect from
    /// three flags. The first error reason wins, then a pending difference, then an unreadable
    /// value; otherwise the row is optimized.
    /// </summary>
    private void WriteUserState(IReadOnlyList<TweakValueReading> readings, bool revertible)
    {
        if (readings.Count != Definition.Values.Count)
            throw new ArgumentException("okuma sayısı katalog satırıyla eşleşmeli", nameof(readings));

        var lines = new List<TweakValueLine>(readings.Count);
        var escalation = TweakReason.Unspecified;
        var pending = false;
        var protectedValue = false;
        for (var index = 0; index < readings.Count; index++)
        {
            var operation = Definition.Values[index];
            var reading = readings[index];
            var presence = reading.Outcome switch
            {
                TweakReadOutcome.Present => TweakValuePresence.Present,
                TweakReadOutcome.Absent or TweakReadOutcome.KeyMissing => TweakValuePresence.Absent,
                _ => TweakValuePresence.Unspecified,
            };
            // Current text is empty when the reading carries no value; desired text always comes
            // from the catalogue.
            lines.Add(new TweakValueLine(operation.Target, presence, reading.Value?.Display ?? string.Empty, operation.Desired.Display));

            switch (reading.Outcome)
            {
                case TweakReadOutcome.Present:
                    // A value of a different kind is an error, an equal-kind but unequal value is
                    // pending, and an equal value adds nothing; a Present outcome without a value
                    // counts as unreadable.
                    if (reading.Value is { } current)
                    {
                        if (!current.SameKind(operation.Desired))
                            escalation = Escalate(escalation, TweakReason.ValueTypeMismatch);
                        else if (current != operation.Desired)
                            pending = true;
                    }
                    else
                        protectedValue = true;
                    break;
                case TweakReadOutcome.TypeMismatch:
                    escalation = Escalate(escalation, TweakReason.ValueTypeMismatch);
                    break;
                case TweakReadOutcome.Absent or TweakReadOutcome.KeyMissing
                    when operation.Absence == TweakAbsence.NotDesired:
                    // Yokluk istenmiyorsa değerin yazılması gerekir.
                    pending = true;
                    break;
                // An absence treated as a stated value counts as optimized when that value equals
                // Desired. If AbsentValue is null, this case does not match and the next case
                // applies.
                case TweakReadOutcome.Absent or TweakReadOutcome.KeyMissing
                    when operation.Absence == TweakAbsence.Equals &&
                         operation.AbsentValue is { } absentDesired:
                    if (absentDesired != operation.Desired)
                        pending = true;
                    break;
                // Under any other absence rule, a missing value is an error, with KeyMissing
                // giving KeyAbsent and Absent giving ValueAbsent.
                case TweakReadOutcome.Absent or TweakReadOutcome.KeyMissing:
                    escalation = Escalate(escalation, reading.Outcome == TweakReadOutcome.KeyMissing
                        ? TweakReason.KeyAbsent
                        : TweakReason.ValueAbsent);
                    break;
                default:
                    // Failed and any unknown outcome count as unreadable.
                    protectedValue = true;
                    break;
            }
        }

        Values = lines;
        RequiresReboot = Definition.RequiresReboot;
        IsRevertible = revertible;
        Win32Code = 0;
        // Example: if the first line has a type mismatch and the second is pending, the result is
        // Error with ValueTypeMismatch. If every line equals its desired value, the result is
        // Optimized with SavedToDisk.
        if (escalation != TweakReason.Unspecified)
        {
            Reason = escalation;
            Status = TweakStatus.Error;
            Effect = TweakEffect.Unspecified;
        }
        else if (pending)
        {
            Reason = TweakReason.Unspecified;
            Status = TweakStatus.NotOptimized;
            Effect = TweakEffect.SavedToDisk;
        }
        else if (protectedValue)
        {
            Reason = TweakReason.ReadFailed;
            Status = TweakStatus.Unspecified;
            Effect = TweakEffect.Unspecified;
        }
        else
        {
            Reason = TweakReason.Unspecified;
            Status = TweakStatus.Optimized;
            Effect = TweakEffect.SavedToDisk;
        }
        LockKey = null;
    }

    private void ReleaseSelectionAfterApply(ErrorCode error)
    {
        // Success always drops the selection; a failure keeps it only while the row remains
        // selectable.
        if (error == ErrorCode.Unspecified || !IsSelectable)
            Unselect();
    }

    private void Unselect()
    {
        if (_isSelected)
        {
            // The field is written directly, so clearing does not pass through the IsSelectable
            // gate of the setter.
            _isSelected = false;
            OnPropertyChanged(nameof(IsSelected));
            _selectionChanged?.Invoke(this);
        }
    }

    /// <summary>Okuma öncesi satırlar: mevcut değer bilinmez, yalnız
    /// katalogdaki hedef değer gösterilir.</summary>
    private static IReadOnlyList<TweakValueLine> BuildDeclaredValues(TweakDefinition definition) =>
        definition.Values.Select(op => new TweakValueLine(op.Target, TweakValuePresence.Unspecified, string.Empty, op.Desired.Display)).ToList();

    /// <summary>
    /// Keeps the first non-Unspecified reason: Escalate(KeyAbsent, ValueTypeMismatch) returns
    /// KeyAbsent.
    /// </summary>
    private static TweakReason Escalate(TweakReason current, TweakReason candidate) =>
        current == TweakReason.Unspecified ? candidate : current;

    /// <summary>
    /// A null value or any case other than Dword and Text yields empty text.
    /// </summary>
    private static string Format(TweakValue? value) => value?.ValueCase switch
    {
        TweakValue.ValueOneofCase.Dword => value.Dword.ToString("D", System.Globalization.CultureInfo.InvariantCulture),
        TweakValue.ValueOneofCase.Text => value.Text,
        _ => string.Empty,
    };
}
