/*
 * Persistence seam for local alerts: loading yields a result with its own status, and saving
 * returns false along with a reason.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.LocalAlerts;

public enum LocalAlertStoreStatus
{
    Ok,
    Corrupt,
    WriteFailed
}

public interface ILocalAlertStore
{
    LocalAlertStoreLoad Load();

    bool TrySave(LocalAlertDocument document, out string reason);
}
