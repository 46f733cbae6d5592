using System;
using System.IO;
using static System.Environment;

namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// Development-only substitute for the signed-in account session.
///
/// Exists so the assistant panel's own UX -- rendering, the tool loop, proposals,
/// confirmation, the applied report -- can be driven without real credentials or a
/// live service. It is used only on a dev build and only when BOTH variables below
/// are set; otherwise the real account is read.
///
/// Two variables because conflating them is how a token reaches the wrong host: the
/// origin alone is a public URL and the token alone is meaningless.
/// </summary>
public static class AssistantDevOverride
{
    public const string OriginVariable = "SOLDAZA_ASSISTANT_API_ORIGIN";
    public const string TokenFileVariable = "SOLDAZA_ASSISTANT_DEV_TOKEN_FILE";

    /// True only on a dev build (<see cref="DevMode.IsDevBuild"/>) that has both
    /// variables set.
    public static bool IsActive
    {
        get
        {
            // Checked first, so outside a dev build the variables are never even read.
            if (!DevMode.IsDevBuild)
            {
                return false;
            }

            // Whitespace-only values count as unset; each variable alone leaves the override off.
            return !string.IsNullOrWhiteSpace(GetEnvironmentVariable(OriginVariable))
                   && !string.IsNullOrWhiteSpace(GetEnvironmentVariable(TokenFileVariable));
        }
    }

    public static AssistantSession? Session()
    {
        if (!IsActive)
        {
            return null;
        }

        // A value that is not an absolute URI disables the override instead of falling back to
        // another origin.
        if (!Uri.TryCreate(GetEnvironmentVariable(OriginVariable), UriKind.Absolute, out var origin))
        {
            return null;
        }

        try
        {
            // The token is read from a file named by the variable, not from the variable itself,
            // and trimmed so a trailing newline does not become part of it.
            var token = File.ReadAllText(GetEnvironmentVariable(TokenFileVariable)!).Trim();
            // An empty token or one longer than 8192 characters gives null. Generation 0 is fixed,
            // since no account coordinator exists to advance it.
            return token.Length is > 0 and <= 8192
                ? new AssistantSession(token, 0, origin)
                : null;
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // Unreadable, missing or invalid paths all yield null, so a broken setup reads as no
            // session instead of throwing.
            return null;
        }
    }
}
