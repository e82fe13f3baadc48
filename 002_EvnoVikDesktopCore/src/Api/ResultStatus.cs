using System.Net.Http.Json;
using System.Text.Json;

namespace EvnoVik.Desktop.Core.Api;

/// <summary>
/// Status of a heat's results (ICT.md §8.1).
/// </summary>
public enum ResultStatus
{
    /// <summary>Result has been entered but the state is not yet open (Ready/Running).</summary>
    Live,

    /// <summary>Result has been saved (heat closed).</summary>
    Unofficial,

    /// <summary>Checked (Phase 7).</summary>
    Checked,

    /// <summary>Accepted official document (Phase 7).</summary>
    Official
}
