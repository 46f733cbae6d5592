using System.Diagnostics;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.App;

/// <summary>
/// Opens the account sign-in page in the user's default browser. Only web addresses are handed to
/// the shell, so a server-sent address can never start a program or another URI handler.
/// </summary>
internal sealed class SystemAccountBrowser : IAccountBrowser
{
    public void Open(Uri authorizationUri)
    {
        if (!authorizationUri.IsAbsoluteUri || authorizationUri.Scheme != Uri.UriSchemeHttps && authorizationUri.Scheme != Uri.UriSchemeHttp)
            throw new ArgumentException("Only web addresses can be opened.", nameof(authorizationUri));
        using var process = Process.Start(new ProcessStartInfo(authorizationUri.AbsoluteUri) { UseShellExecute = true });
    }
}
