using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// A backend advisory as the Workbench sidebar presents one inside a tab. Only <see cref="Code"/>
/// and <see cref="Severity"/> cross the boundary; the wording is rendered here, per the active
/// language, so the audience page and the in-Workbench view share one localization path and a
/// language switch repaints it once rather than once per tab.
///
/// Deliberately not <see cref="IRecipient{TMessage}"/> on
/// <see cref="PresentationMessages.CultureChanged"/>: a RelayCommand's WeakReferenceMessenger
/// registration is strong enough to pin it for the VM's lifetime, and the rows are rebuilt per
/// run, unbounded. The owning view model hears the change once, through
/// <see cref="MessengerExtensions.SafeRegister{TMessage}(CommunityToolkit.Mvvm.Messaging.IMessenger, object, System.Action{object, TMessage})"/>,
/// and calls <see cref="RaiseDerived"/> on its own (weak-registered) recipient.
/// </summary>
public sealed class AdvisoryRow : ObservableObject
{
    /// <summary>
    /// Only the code and the severity are copied from the advisory, so the wording can be rebuilt
    /// in whatever language is active.
    /// </summary>
    public AdvisoryRow(Advisory advisory)
    {
        Code = advisory.Code;
        Severity = advisory.Severity;
    }

    public AdvisoryCode Code { get; }

    public AdvisorySeverity Severity { get; }

    public bool IsWarning => Severity == AdvisorySeverity.Warning;

    /// <summary>The explanation, in the tape's current language.</summary>
    public string MessageText => Loc.Instance[LocKeys.ForAdvisory(Code)];

    public string SeverityText => Loc.Instance[LocKeys.ForAdvisorySeverity(Severity)];

    /// <summary>
    /// The wording comes from the current language, so this text changes when the culture changes.
    /// </summary>
    public override string ToString()
    {
        return $"{SeverityText} · {MessageText}";
    }

    /// <summary>Called by the owning view model when <see cref="PresentationMessages.CultureChanged"/>
    /// arrives; one indexer read per derived property.</summary>
    public void RaiseDerived()
    {
        // Both derived properties are raised because each reads the localizer again; the code and
        // severity never change.
        OnPropertyChanged(nameof(MessageText));
        OnPropertyChanged(nameof(SeverityText));
    }
}
