/*
 * Keeps favourite bibs in a set in memory only, matching them without regard to case; Toggle
 * removes a present bib and adds an absent one.
 */
namespace EvnoVik.Desktop.Core.Cis;

/// <summary>Favourites without the disc, for tests.</summary>
public sealed class InMemoryFavouriteStore : IFavouriteStore
{
    private readonly HashSet<string> _bibs = new(StringComparer.OrdinalIgnoreCase);
    public bool Contains(string bib) => _bibs.Contains(bib);
    public void Toggle(string bib) { if (!_bibs.Remove(bib)) _bibs.Add(bib); }
}
