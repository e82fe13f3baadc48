/*
 * Holds a men's or women's scoring table under a trimmed, lower-case key, with its events kept as
 * JSON text. Set checks the name, sex, event count, first-day count and every part's formula
 * before assigning anything, so a failed check leaves the earlier values untouched. Parts parses
 * the JSON again on each call, and ToPreset bundles the result with the other fields.
 */
using System.Text.Json;
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results.Combined;

/// <summary>A scoring table — men's or women's — with its events. The lines are kept as JSON.</summary>
public sealed class CombinedTable
{
    /// <summary>
    /// The same web-default options both write and read PartsJson, so the property names
    /// round-trip.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private CombinedTable() { }

    /// <param name="key">The key of the table, kept trimmed and in lower case.</param>
    public CombinedTable(Guid id, string key)
    {
        if (string.IsNullOrWhiteSpace(key))
            throw new DomainException("A scoring table needs a key.");
        Id = id; Key = key.Trim().ToLowerInvariant();
    }

    public Guid Id { get; private set; }
    public string Key { get; private set; } = string.Empty;
    public string Name { get; private set; } = string.Empty;
    public Sex Sex { get; private set; }

    /// <summary>How many of the events are of the opening day.</summary>
    public int FirstDay { get; private set; }

    public string PartsJson { get; private set; } = "[]";

    public void Set(string name, Sex sex, int firstDay, IReadOnlyList<CombinedPart> parts)
    {
        if (string.IsNullOrWhiteSpace(name)) throw new DomainException("Write the name of the scoring table.");
        if (sex == Sex.Mixed) throw new DomainException("A scoring table is for men or for women.");
        if (parts.Count == 0) throw new DomainException("A scoring table needs at least one event.");
        // With 10 events, 0 to 10 are accepted; 10 puts every event on the first day.
        if (firstDay < 0 || firstDay > parts.Count) throw new DomainException("The events of the first day: from 0 to the number of the events.");
        foreach (var p in parts)
        {
            if (string.IsNullOrWhiteSpace(p.EventCode)) throw new DomainException("Every line needs its event.");
            p.Formula.Validate();
        }
        Name = name.Trim(); Sex = sex; FirstDay = firstDay;
        // Event codes are stored trimmed and upper-cased, so " lj " becomes "LJ".
        PartsJson = JsonSerializer.Serialize(parts.Select(p => p with { EventCode = p.EventCode.Trim().ToUpperInvariant() }).ToList(), Json);
    }

    public IReadOnlyList<CombinedPart> Parts()
        => JsonSerializer.Deserialize<List<CombinedPart>>(PartsJson, Json) ?? [];

    public CombinedPreset ToPreset() => new(Key, Name, Sex, Parts(), FirstDay);
}
