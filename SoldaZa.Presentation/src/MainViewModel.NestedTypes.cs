/*
 * Private helper types for the view model: records holding game identity and status-message data,
 * plus a scope that sets IsBusy on creation and clears it on Dispose.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel
{
    private sealed record HiddenBindingProbe(SelectedGame Previous, SelectedGame Candidate);
    private sealed record ResolvedGameImage(uint Pid, long StartTime, string Name, string Path);
    private sealed class BusyScope : IDisposable
    {
        private readonly MainViewModel _owner;
        public BusyScope(MainViewModel owner) { _owner = owner; _owner.IsBusy = true; }
        /// <summary>
        /// IsBusy is a single flag, not a counter, so the first Dispose clears it even while
        /// another BusyScope is still open.
        /// </summary>
        public void Dispose() => _owner.IsBusy = false;
    }

    private sealed record StatusMessage(
        string Key,
        object?[] Args,
        ErrorCode? Code,
        ShellActionStatus? ShellStatus,
        string? Detail);
}
