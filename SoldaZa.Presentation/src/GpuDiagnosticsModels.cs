/*
 * Immutable records: a titled detail row, and a failure report's scope and codes.
 */
using SoldaZa.Presentation.Feedback;

namespace SoldaZa.Presentation;

public sealed record UltraBoostDetailRow(string Title, string Detail);

public sealed record GpuFailureReport(
    FeedbackDiagnosticScope Scope,
    IReadOnlyList<FeedbackDiagnosticCode> Codes);
