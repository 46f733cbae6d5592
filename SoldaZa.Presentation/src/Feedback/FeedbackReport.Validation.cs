namespace SoldaZa.Presentation.Feedback;

public sealed partial record FeedbackReport
{
    /// <summary>An automatic report carries an event code; a manual one a category and message.</summary>
    public bool IsAutomatic => EventCode is not null;

    /// <summary>
    /// A manual report needs a known category and 10 to 4000 characters of text and no event
    /// fields; an automatic one a known event and component, no text, and a diagnostic code that
    /// fits them. Anything else is refused before it is stored or sent.
    /// </summary>
    internal void Validate()
    {
        SystemInfo.Validate();
        var valid = ClientEventId != Guid.Empty && OccurredAt != default && (IsAutomatic
            ? Category is null && Message is null && Component is { } component && Enum.IsDefined(component)
              && Enum.IsDefined(EventCode!.Value)
              && (DiagnosticCode is not { } code || FeedbackDiagnosticCodes.Fits(code, EventCode.Value, component))
            : Component is null && DiagnosticCode is null && Category is { } category && Enum.IsDefined(category)
              && Message is { Length: >= 10 and <= 4000 });
        if (!valid) throw new FeedbackException(FeedbackFailure.InvalidInput);
    }
}
