namespace SoldaZa.Presentation.Monitoring;

/// <summary>Records the outcome of the latest hidden-game discovery attempt.</summary>
public enum HiddenGameDetectionResult
{
    NotEvaluated,
    // A new window switch superseded the previous attempt.
    Signaled,
    /// <summary>
    /// The bind callback was awaited without throwing; this does not say the bind succeeded.
    /// </summary>
    BindingAttempted,
    NoWork,
    IdentityChanged,
    Rejected,
    Exhausted,
    // Pending discovery was cancelled.
    NoPendingWork,
    Failed,
}
