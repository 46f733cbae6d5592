/*
 * Derives an account scope: 16 lowercase hex characters from the first 8 bytes of a prefixed
 * SHA-256 digest.
 */
using System.Security.Cryptography;
using System.Text;

namespace SoldaZa.Presentation.LocalAlerts;

public static class LocalAlertScope
{
    public static string Of(string accountId)
    {
        var digest = SHA256.HashData(
            Encoding.UTF8.GetBytes("soldaza.local-alert-scope.v1\0" + accountId));
        return Convert.ToHexStringLower(digest, 0, 8);
    }
}
