namespace EvnoVik.Domain.Results;

/// <summary>How far a result has come on its way to being official.</summary>
public enum ResultStatus
{
    /// <summary>
    /// Declared from Live to Official; a default ResultStatus is Live.
    /// </summary>
    Live,
    Unofficial,
    Checked,
    Official
}
