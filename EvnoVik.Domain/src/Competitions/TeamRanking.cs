using EvnoVik.Domain.Common;
using EvnoVik.Domain.Results.Teams;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// A club ranking the meeting is computed by.
///
/// The meeting keeps any number of them, and each of them is a meeting's own
/// thing. The rules are the ones of <see cref="TeamRankingRules"/>.
///
/// Which events count towards it are its own <see cref="TeamRankingEvent"/>s.
/// </summary>
public sealed class TeamRanking : Entity
{
    public Guid CompetitionId { get; private set; }
    public string Name { get; private set; } = string.Empty;
    public TeamRankingType Type { get; private set; }
    public int BestPerClub { get; private set; }
    /// <summary>
    /// One is the least Update accepts.
    /// </summary>
    public int ResultsCount { get; private set; } = 1;
    public string PointsByPlaceText { get; private set; } = string.Empty;

    /// <summary>The points of the places - the places not given score none.</summary>
    public IReadOnlyList<decimal> PointsByPlace => PointsByPlaceText
        .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(x => decimal.Parse(x.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture))
        .ToList();

    /// <summary>How many results of a club count towards this ranking.</summary>
    public int MaxResultsPerClub { get; private set; }

    /// <summary>
    /// This is built fresh on every read, and PointsByPlace parses the stored text again each time.
    /// </summary>
    public TeamRankingRules Rules =>
        new(Type, BestPerClub, ResultsCount, PointsByPlace, MaxResultsPerClub);

    private TeamRanking() { }

    /// <summary>
    /// The constructor does not take a per-club maximum, so it starts at 0 through Update's
    /// default.
    /// </summary>
    public TeamRanking(Guid id, Guid competitionId, string name, TeamRankingType type,
        int bestPerClub, int resultsCount, string pointsByPlace)
    {
        Id = id;
        CompetitionId = competitionId;
        Update(name, type, bestPerClub, resultsCount, pointsByPlace);
    }

    /// <summary>
    /// Every check runs before any field is set, so a rejected update leaves the ranking as it was.
    /// </summary>
    public void Update(string name, TeamRankingType type, int bestPerClub, int resultsCount,
        string pointsByPlace, int maxResultsPerClub = 0)
    {
        if (maxResultsPerClub < 0)
            throw new DomainException("The number of results of a club cannot be negative.");
        if (string.IsNullOrWhiteSpace(name))
            throw new DomainException("The team ranking needs a name.");
        if (bestPerClub < 0)
            throw new DomainException("The number of athletes per club cannot be negative.");
        if (resultsCount < 1)
            throw new DomainException("At least one result counts.");

        // A null text is taken as empty.
        var points = (pointsByPlace ?? string.Empty).Trim();
        // A comma separates places, so "7,5" reads as two places worth 7 and 5. Half points are
        // written "7.5".
        foreach (var token in points.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (!decimal.TryParse(token,
                System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out _))
                throw new DomainException($"'{token}' is not a number of points.");
        }

        // Only ByPlace needs points. The other types may keep an empty text.
        if (type == TeamRankingType.ByPlace && points.Length == 0)
            throw new DomainException("Write the points for the places, for example 9, 7, 6, 5, 4, 3, 2, 1.");

        Name = name.Trim();
        Type = type;
        BestPerClub = bestPerClub;
        ResultsCount = resultsCount;
        PointsByPlaceText = points;
        MaxResultsPerClub = maxResultsPerClub;
    }
}
