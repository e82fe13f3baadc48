using EvnoVik.Desktop.Core.Offline;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// The error text shown in the Results window. A lost connection gets one explanation: changes to results are
/// kept and sent when the connection is back. Any other failure shows its own message.
/// </summary>
public static class ErrorText
{
    public static string For(Exception ex)
    {
        // Only failures that OfflineQueue.IsTransient accepts get the shared connection text;
        // every other failure keeps its own message.
        if (!OfflineQueue.IsTransient(ex)) return ex.Message;
        return Localization.Loc.T("Cannot reach the server. Changes to results are saved and sent when the connection is back; other actions need a connection.");
    }
}
