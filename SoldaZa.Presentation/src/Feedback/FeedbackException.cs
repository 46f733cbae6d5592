/*
 * An exception carrying the failure category and an optional server-requested retry delay.
 */
namespace SoldaZa.Presentation.Feedback;

public sealed class FeedbackException(FeedbackFailure failure, TimeSpan? retryAfter = null) : Exception
{
    public FeedbackFailure Failure { get; } = failure;
    public TimeSpan? RetryAfter { get; } = retryAfter;
}
