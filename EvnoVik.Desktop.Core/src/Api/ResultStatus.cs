using System.Net.Http.Json;
using System.Text.Json;

namespace EvnoVik.Desktop.Core.Api;

/// <summary>
/// Status of a heat's results.
/// </summary>
public enum ResultStatus
{
    /// <summary>Result has been entered but the state is not yet open (Ready/Running).</summary>
    Live,

    /// <summary>Result has been saved (heat closed).</summary>
    Unofficial,

    /// <summary>Checked.</summary>
    Checked,

    /// <summary>Accepted official document.</summary>
    Official
}
