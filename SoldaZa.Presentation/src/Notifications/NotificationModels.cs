using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Notifications;

/// <summary>One notification as the account service lists it; Link is a site-relative path or empty.</summary>
public sealed record AppNotification(
    [property: JsonPropertyName("id"), JsonRequired] Guid Id,
    [property: JsonPropertyName("title"), JsonRequired] string Title,
    [property: JsonPropertyName("body")] string? Body,
    [property: JsonPropertyName("link")] string? Link,
    [property: JsonPropertyName("created_at"), JsonRequired] DateTimeOffset CreatedAt,
    [property: JsonPropertyName("is_read"), JsonRequired] bool IsRead);

/// <summary>One page of the list; pages count from 1.</summary>
public sealed record NotificationPage(IReadOnlyList<AppNotification> Items, int Page, int LastPage);

public sealed record NotificationPreferences(
    [property: JsonPropertyName("in_app"), JsonRequired] bool InApp);

/// <summary>The signed-in desktop session the centre reads with; ToString never prints the token.</summary>
public sealed record NotificationSession(string DesktopSessionId, long Generation,
    string AccessToken, DateTimeOffset ExpiresAt, Uri ApiOrigin, Uri SiteOrigin)
{
    public override string ToString() => nameof(NotificationSession);
}

public sealed class NotificationException(NotificationFailure failure) : Exception
{
    public NotificationFailure Failure { get; } = failure;
}
