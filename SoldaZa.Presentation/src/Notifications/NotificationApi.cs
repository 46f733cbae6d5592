/*
 * Account notification API in which every call takes an access token. Listing is paged and
 * filtered by read state, one item or all items can be marked read, and the in-app delivery
 * preference can be read and set. NotificationFailure names the ways a call can end, from network
 * trouble to an expired session.
 */
namespace SoldaZa.Presentation.Notifications;

public enum NotificationFailure
{
    None,
    Network,
    Unavailable,
    SessionExpired,
    InvalidResponse,
    Rejected,
    NotFound,
    LinkUnavailable
}

public enum NotificationFilter
{
    All,
    Unread,
    Read
}

public interface INotificationApi : IDisposable
{
    Task<NotificationPage> ListAsync(string accessToken, int page, NotificationFilter filter, CancellationToken token);

    Task<int> UnreadCountAsync(string accessToken, CancellationToken token);

    Task<AppNotification> MarkReadAsync(string accessToken, Guid id, CancellationToken token);

    Task MarkAllReadAsync(string accessToken, CancellationToken token);

    Task<NotificationPreferences> PreferencesAsync(string accessToken, CancellationToken token);

    Task<NotificationPreferences> SetInAppAsync(string accessToken, bool enabled, CancellationToken token);
}
