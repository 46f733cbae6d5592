/*
 * Records a failed boost step with its time, game, target, step and error.
 */
namespace SoldaZa.Presentation.Boost;

using SoldaZa.Contracts.V1;

public sealed record BoostFailure(
    DateTime AtUtc, BoostTarget Game, BoostTarget? Target, BoostStepKind? Step,
    ErrorCode Code, string Detail, ulong AccessRevision);
