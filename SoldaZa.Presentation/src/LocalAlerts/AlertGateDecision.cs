/*
 * Gate result: a state plus a short reason code.
 */
namespace SoldaZa.Presentation.LocalAlerts;

public readonly record struct AlertGateDecision(AlertGateState State, string Reason);
