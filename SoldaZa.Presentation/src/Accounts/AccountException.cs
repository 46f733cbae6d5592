using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Accounts;

/// <summary>Thrown by the HTTPS client with fixed failures handled by the view model.</summary>
public sealed class AccountException(AccountFailure failure,
    AccountRejection rejection = AccountRejection.None) : Exception(failure.ToString())
{
    public AccountFailure Failure { get; } = failure;
    public AccountRejection Rejection { get; } = rejection;

    /// <summary>Bounded HTTP 429 Retry-After delay (1..3600 seconds), present only when the
    /// response declared a delta value.</summary>
    public TimeSpan? RetryAfter { get; init; }

}
