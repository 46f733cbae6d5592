namespace SoldaZa.Presentation.Feedback;

/// <summary>
/// The report context a diagnostic belongs to, captured when a command starts. Compared by
/// reference: a new context is a new instance, so failures seen later still go to the context
/// that was current when their command began.
/// </summary>
public sealed class FeedbackDiagnosticScope
{
}
