/*
 * Tracks foreground processes that a policy judges to be neighbors of the game across sampling
 * ticks, and confirms a process once it has been judged a neighbor in enough consecutive ticks.
 * Callers open a tick with BeginTick, feed each sample to Observe, and close it with EndTick,
 * which drops stale streaks and publishes one immutable NeighborSnapshot. Suspend, Disown and
 * Reset change state between ticks, and each of them republishes the snapshot as well. NeighborRow
 * copies a ConfirmedNeighbor's fields and builds localized category, reason and summary text on
 * every read.
 */
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Licensing;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// 一筆已確認鄰居的顯示列：名稱、類別與資源競爭原因的在地化文字。
/// </summary>
public sealed class NeighborRow : ObservableObject
{
    public NeighborRow(ConfirmedNeighbor neighbor)
    {
        Name = neighbor.Name;
        Category = neighbor.Category;
        CpuRival = neighbor.CpuRival;
        MemoryRival = neighbor.MemoryRival;
        GpuRival = neighbor.GpuRival;
    }

    public string Name { get; }

    public SideAppCategory Category { get; }

    public bool CpuRival { get; }

    public bool MemoryRival { get; }

    public bool GpuRival { get; }

    /// <summary>
    /// Looked up through Loc on every read, so the text follows the current language; RaiseDerived
    /// tells bindings to re-read it.
    /// </summary>
    public string CategoryText => Loc.Instance[LocKeys.ForSideAppCategory(Category)];

    /// <summary>非資源競爭時為類別命中原因；否則列出 CPU / 記憶體 / GPU 原因。</summary>
    public string ReasonText
    {
        get
        {
            if (!IsResourceRival)
            {
                return Loc.Instance["Monitor.Neighbor.Reason.Catalog"];
            }

            // Lists reasons in a fixed CPU, memory, GPU order; for example, CPU and GPU flags give
            // the CPU text, then " + ", then the GPU text.
            var reasons = new List<string>(3);
            if (CpuRival)
            {
                reasons.Add(Loc.Instance["Monitor.Neighbor.Reason.Cpu"]);
            }
            if (MemoryRival)
            {
                reasons.Add(Loc.Instance["Monitor.Neighbor.Reason.Memory"]);
            }
            if (GpuRival)
            {
                reasons.Add(Loc.Instance["Monitor.Neighbor.Reason.Gpu"]);
            }
            return string.Join(" + ", reasons);
        }
    }

    public bool IsResourceRival => CpuRival || MemoryRival || GpuRival;

    public string SummaryText =>
        Loc.Instance.Format("Monitor.Neighbor.SummaryFormat", new object[] { Name, CategoryText, ReasonText });

    public override string ToString() => SummaryText;

    /// <summary>通知衍生文字屬性變更（例如語系切換後）。</summary>
    public void RaiseDerived()
    {
        OnPropertyChanged(nameof(CategoryText));
        OnPropertyChanged(nameof(ReasonText));
        OnPropertyChanged(nameof(SummaryText));
    }
}

/// <summary>
/// 確認後的鄰居狀態。
/// </summary>
/// <param name="Name">前景視窗的 exe 檔名。</param>
public sealed record ConfirmedNeighbor(
    string Name,
    SideAppCategory Category,
    bool CpuRival,
    bool MemoryRival,
    bool GpuRival)
{
    /// <summary>命中類別目錄。</summary>
    public bool InCatalog => Category != SideAppCategory.Unknown;

    public bool IsResourceRival => CpuRival || MemoryRival || GpuRival;
}

/// <summary>
/// 一個採樣 tick 的快照，以單一發布點向 UI 端換批，讀取端每次只看到一個完整快照。
/// </summary>
/// <param name="Confirmed">已確認列。</param>
/// <param name="CandidateCount">本 tick 判定為鄰居（含尚未持續滿門檻）的樣本數。</param>
/// <param name="HasEvidence">本批次是否真的完成過一個 tick。</param>
public sealed record NeighborSnapshot(
    IReadOnlyList<ConfirmedNeighbor> Confirmed,
    int CandidateCount,
    bool HasEvidence)
{
    /// <summary>尚未取得任何批次的快照。</summary>
    public static NeighborSnapshot Empty { get; } = new([], 0, false);
}

/// <summary>
/// 同乘期鄰居觀測器。邏輯與狀態機在此，UI 顯示在別處；方法接收值物件。
/// </summary>
public sealed class NeighborTracker
{
    /// <summary>確認名單上限。</summary>
    public const int MaxTrackedNeighbors = 16;

    /// <summary>確認後的鄰居清單（最近發現者在前）。</summary>
    private readonly List<ConfirmedNeighbor> _confirmed = new();

    /// <summary>
    /// (Pid, StartTime) → (連續次數, 最近 tick)。本 tick 未再觀測到的項目在 <see cref="EndTick"/> 移除。
    /// </summary>
    private readonly Dictionary<(uint Pid, long StartTime), StreakEntry> _streaks = new();

    /// <summary>
    /// 唯一的發布快照。讀取端只讀這個值；增量狀態只活在 tick 主迴圈上。
    /// </summary>
    public NeighborSnapshot Snapshot { get; private set; } = NeighborSnapshot.Empty;

    /// <summary>
    /// 進行中 tick 的資料。<c>BeginTick</c>/<c>Observe</c>/<c>EndTick</c> 之間共用，
    /// 結束時收斂為一次 <see cref="Snapshot"/> 發布。
    /// </summary>
    private SoldaZa.Presentation.Licensing.SessionAnalysisParameters? _policy;
    private double? _cpuRivalPercent;
    private long? _memoryRivalBytes;
    private long _tick;
    private int _candidateCount;
    private bool _tickOpen;

    /// <summary>確認後鄰居名稱。</summary>
    public IReadOnlyList<string> ConfirmedNames =>
        _confirmed.Select(neighbor => neighbor.Name).ToArray();

    /// <summary>
    /// 開啟一個 tick。尚未量測或量測失敗時傳 <c>null</c>。
    /// <para>
    /// 政策與前次不同時先完整重置；`policy` 傳 null ⇒ 本 tick 不計算。
    /// </para>
    /// </summary>
    public void BeginTick(double? cpuRivalPercent, long? memoryRivalBytes, SessionAnalysisParameters? policy = null)
    {
        // A changed policy runs Reset, which also empties the confirmed list and returns Snapshot
        // to Empty; passing null after a non-null policy counts as a change.
        if (_policy != policy)
        {
            Reset();
        }
        _policy = policy;
        _cpuRivalPercent = cpuRivalPercent;
        _memoryRivalBytes = memoryRivalBytes;
        _candidateCount = 0;
        // The tick number advances even when policy is null. Streak entries stamped with an
        // earlier tick then look stale to the next EndTick that runs.
        _tick++;
        // Observe and EndTick do nothing while this is false, so a null policy makes the whole
        // tick a no-op.
        _tickOpen = policy is not null;
    }

    /// <summary>
    /// 觀測一個前景樣本。`Pid == 0` 或沒有進行中 tick 時不計。
    /// 連續次數達政策門檻即確認。
    /// </summary>
    public bool Observe(NeighborObservation observation, bool isTheGame)
    {
        if (!_tickOpen || observation.Pid == 0)
        {
            return false;
        }

        NeighborVerdict verdict = SessionNeighborPolicy.Judge(
            observation,
            isTheGame,
            _cpuRivalPercent,
            _memoryRivalBytes,
            _policy);
        if (!verdict.IsNeighbor)
        {
            return false;
        }

        _candidateCount++;

        // Keying on StartTime as well as Pid means a new process that reuses a Pid starts its own
        // streak.
        var identity = (observation.Pid, observation.StartTime);
        // Each call adds one, so two samples of the same process within one tick count twice. With
        // NeighborSustainSamples = 3, samples in ticks 1, 2 and 3 give streaks 1, 2 and 3, and the
        // third promotes.
        int streak = _streaks.TryGetValue(identity, out StreakEntry entry) ? entry.Streak + 1 : 1;
        _streaks[identity] = new StreakEntry(streak, _tick);
        // _tickOpen is only true after BeginTick received a non-null policy, so _policy is set
        // here.
        if (streak >= _policy!.NeighborSustainSamples)
        {
            Promote(observation.Name, verdict);
        }

        return true;
    }

    /// <summary>
    /// 收尾當前 tick：移除本 tick 未觀測到的連續計數後發布快照。
    /// 回傳 <c>true</c> 表示確認名單較前次發布有變動。
    /// </summary>
    public bool EndTick()
    {
        if (!_tickOpen)
        {
            return false;
        }

        _tickOpen = false;
        if (_streaks.Count > 0)
        {
            // The keys are copied with ToArray before removal because a Dictionary cannot be
            // modified while it is being enumerated. If a process is missed for one tick, its
            // entry goes and its next sample restarts at 1.
            foreach ((uint Pid, long StartTime) key in _streaks
                .Where(entry => entry.Value.Tick != _tick)
                .Select(entry => entry.Key)
                .ToArray())
            {
                _streaks.Remove(key);
            }
        }

        // 單一發布點：只有這一處構造快照並換批。
        Snapshot = new NeighborSnapshot(_confirmed.ToArray(), _candidateCount, HasEvidence: true);

        // This reports true when names were added or removed since the last EndTick, including by
        // Disown or Reset between ticks.
        bool namesChanged = _namesVersion != _publishedVersion;
        _publishedVersion = _namesVersion;
        return namesChanged;
    }

    /// <summary>
    /// 清空連續計數並終止進行中 tick，但保留已確認名單。
    /// </summary>
    public void Suspend()
    {
        // The confirmed names and _namesVersion stay unchanged, and HasEvidence is false because
        // no tick completed.
        _streaks.Clear();
        _tickOpen = false;
        _candidateCount = 0;
        Snapshot = new NeighborSnapshot(_confirmed.ToArray(), CandidateCount: 0, HasEvidence: false);
    }

    /// <summary>
    /// 使用者手動移除單一確認鄰居：依名稱（忽略大小寫）移除，不清空連續計數。
    /// 回傳 <c>true</c> = 找到並移除，<c>false</c> = 不存在。
    /// </summary>
    public bool Disown(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        // Matches on name only, not Pid; streaks stay, so the same process can be promoted again
        // once its streak reaches the threshold.
        int index = _confirmed.FindIndex(
            row => string.Equals(row.Name, name, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
        {
            return false;
        }

        _confirmed.RemoveAt(index);
        _namesVersion++;
        // Republishes at once and keeps the previous CandidateCount and HasEvidence; the version
        // bump makes the next EndTick return true.
        Snapshot = Snapshot with { Confirmed = _confirmed.ToArray() };
        return true;
    }

    /// <summary>
    /// 完整重置：清空連續計數與確認名單，快照回到空值。
    /// </summary>
    public void Reset()
    {
        _streaks.Clear();
        _confirmed.Clear();
        _tickOpen = false;
        _candidateCount = 0;
        _namesVersion++;
        Snapshot = NeighborSnapshot.Empty;
    }

    private void Promote(string name, NeighborVerdict verdict)
    {
        // Samples with an empty name still build streaks but never enter the list.
        if (name.Length == 0)
        {
            return;  // 缺名稱不入列
        }

        int existing = _confirmed.FindIndex(
            row => string.Equals(row.Name, name, StringComparison.OrdinalIgnoreCase));
        if (existing >= 0)
        {
            // 已在清單內：只補類別與資源標記，不重新排序。
            ConfirmedNeighbor row = _confirmed[existing];
            // Resource flags are OR-ed, so once set they stay set. The category is replaced only
            // when the new verdict hits the catalog, and the version is not bumped because no name
            // changed.
            _confirmed[existing] = row with
            {
                Category = verdict.InCatalog ? verdict.Category : row.Category,
                CpuRival = row.CpuRival || verdict.CpuRival,
                MemoryRival = row.MemoryRival || verdict.MemoryRival,
                GpuRival = row.GpuRival || verdict.GpuRival,
            };
            return;
        }

        // Inserting at the front keeps the newest names first, so any overflow trims the oldest
        // ones from the end.
        _confirmed.Insert(0, new ConfirmedNeighbor(
            name, verdict.Category, verdict.CpuRival, verdict.MemoryRival, verdict.GpuRival));
        _namesVersion++;

        // For example, inserting into a full list of 16 gives 17 entries, and RemoveRange(16, 1)
        // drops the last one.
        if (_confirmed.Count > MaxTrackedNeighbors)
        {
            _confirmed.RemoveRange(MaxTrackedNeighbors, _confirmed.Count - MaxTrackedNeighbors);
        }
    }

    /// <summary>
    /// 單調序號：確認名單新增或移除時 +1。供 <see cref="EndTick"/> 判定名單是否
    /// 相對上次發布不同。
    /// </summary>
    private int _namesVersion;

    /// <summary>最後一次 <see cref="EndTick"/> 發布時的 <see cref="_namesVersion"/> 值。</summary>
    private int _publishedVersion;

    /// <summary>連續計數項。</summary>
    private readonly record struct StreakEntry(int Streak, long Tick);
}
