using System.Collections.Generic;

namespace EvnoVik.Desktop.Core.Timing;

/// <summary>
/// One heat of a Lynx start list: event, round and heat numbers, an optional
/// name and the athletes entered in it.
/// </summary>
/// <param name="Athletes">Entries of the heat.</param>
public sealed record LynxHeat(int EventNumber, int RoundNumber, int HeatNumber, string? Name, IReadOnlyList<LynxAthlete> Athletes);

/// <summary>One athlete of a Lynx start list, as FinishLynx shows them.</summary>
public sealed record LynxAthlete(string Bib, int? Lane, string LastName, string FirstName, string Club);

/// <summary>One row in a result file. Fields the result doesn't carry stay
/// null. <para>
/// <c>Time</c> and <c>Reaction</c> are kept as text (e.g.
/// <c>"10.792"</c>, <c>"0.192"</c>) — no parsing, no rounding.</para>
/// </summary>
public sealed record LynxResultRow(
    int? Place,
    string? Flag,
    string? Bib,
    int? Lane,
    string? LastName,
    string? FirstName,
    string? Club,
    string? Time,
    string? Reaction = null);

/// <summary>One race's full result file with its rows.</summary>
public sealed record LynxResultFile(
    int EventNumber,
    int RoundNumber,
    int HeatNumber,
    string? Name,
    decimal? Wind,
    string? WindUnit,
    IReadOnlyList<LynxResultRow> Rows);
