using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvnoVik.Desktop.Core.Cis;

// Stores the favourite bibs on this machine only, under LocalAppData, one
// file per competition.
public sealed class FileFavouriteStore : IFavouriteStore
{
    /// <summary>
    /// Path and set are fixed per instance, so a store serves exactly one competition.
    /// </summary>
    private readonly string _path;
    private readonly HashSet<string> _bibs;

    public FileFavouriteStore(Guid competitionId)
    {
        _path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EvnoVik", "Cis", $"favourites-{competitionId:N}.txt");
        IEnumerable<string> existing = File.Exists(_path)
            ? File.ReadAllLines(_path).Where(x => x.Trim().Length > 0).Select(x => x.Trim())
            : Array.Empty<string>();
        // Bibs compare ignoring case, so "a12" and "A12" are one favourite; blank lines and
        // surrounding spaces in the file are dropped on load.
        _bibs = new HashSet<string>(existing, StringComparer.OrdinalIgnoreCase);
    }

    public bool Contains(string bib) => _bibs.Contains(bib);

    public void Toggle(string bib)
    {
        // Remove returns false when the bib was absent, so this one call flips membership either
        // way.
        if (!_bibs.Remove(bib)) _bibs.Add(bib);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // The whole set is rewritten, sorted, on every toggle; the in-memory change stands
            // even when writing fails.
            File.WriteAllLines(_path, _bibs.OrderBy(x => x));
        }
        catch (IOException)
        {
            // A marker that will not persist is still worth showing for
            // this session.
        }
    }
}
