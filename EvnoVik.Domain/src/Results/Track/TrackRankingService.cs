using System;
using System.Collections.Generic;
using System.Linq;

namespace EvnoVik.Domain.Results.Track
{
    public sealed class TrackRankingService
    {
        /// <summary>
        /// Ranks one heat by display time. Only Active athletes who are not out of
        /// competition are ranked. Any other athlete receives no rank and is listed
        /// after the ranked ones.
        ///
        /// Ordering and ties:
        ///   - primary key: DISPLAY time ascending
        ///   - equal display times: the timekeeper's manual FINISH ORDER decides
        ///   - if that too is equal, RAW time decides
        ///   - rank = position; athletes who finish in a real tie share the LOWER rank
        ///     (1,1,3 — the next is {position}, never {count + 1})
        /// </summary>
        public IReadOnlyList<TrackRankingResult> RankHeat(
            IReadOnlyList<TrackRankingInput> athletes)
        {
            // Null finish orders sort after every recorded one, so an athlete without a manual
            // order loses a display-time tie to one who has one.
            var ordered = athletes
                .Where(IsRanked)
                .OrderBy(x => x.DisplayTimeMilliseconds)
                .ThenBy(x => x.FinishOrder ?? int.MaxValue)
                .ThenBy(RawMicroseconds)
                .ToList();

            var results = new List<TrackRankingResult>();

            // Only ranked athletes have been added so far, so results[i - 1] is the entry for
            // ordered[i - 1]. A tie copies that rank, and the next athlete takes i + 1, giving
            // 1,1,3.
            for (var i = 0; i < ordered.Count; i++)
            {
                var current = ordered[i];

                // Nothing separates two athletes when display time, finish order and
                // raw (microsecond) time are all equal — a genuine tie.
                var tiedWithPrevious = i > 0 && NothingSeparates(ordered[i - 1], current);

                results.Add(new TrackRankingResult(
                    current.HeatAthleteId,
                    tiedWithPrevious ? results[i - 1].Rank : i + 1));
            }

            // Unranked athletes follow the ranked ones in input order, with a null rank.
            foreach (var unranked in athletes.Where(x => !IsRanked(x)))
            {
                results.Add(new TrackRankingResult(unranked.HeatAthleteId, Rank: null));
            }

            return results;
        }

        private static bool IsRanked(TrackRankingInput x) =>
            x.ParticipationStatus == EvnoVik.Domain.Athletes.ParticipationStatus.Active
            && x.OutOfCompetition == false;

        /// <summary>
        /// The raw time in microseconds used for comparison. Falls back to the display time
        /// when no raw time is known. Only used as a tie-break after display time and
        /// the manual sequence.
        /// </summary>
        private static long RawMicroseconds(TrackRankingInput x) =>
            x.RawTimeMicroseconds ?? x.DisplayTimeMilliseconds * 1000L;

        /// <summary>
        /// Two null finish orders count as equal here.
        /// </summary>
        private static bool NothingSeparates(TrackRankingInput a, TrackRankingInput b) =>
            a.DisplayTimeMilliseconds == b.DisplayTimeMilliseconds
            && a.FinishOrder == b.FinishOrder
            && RawMicroseconds(a) == RawMicroseconds(b);

        // -----------------------------------------------------------------
        // Multi-heat sport: heats are ranked by TIME first, then HEAT RANK.
        // -----------------------------------------------------------------
        /// <summary>
        /// Mixed heats: every ranked athlete is ordered by display time across the
        /// whole set that is handed in. The caller is responsible for passing the whole
        /// event-age-category series.
        ///
        /// Within one display time, the athletes of each heat are ordered by heat rank,
        /// then finish order, then raw time, and take consecutive ranks starting at the
        /// first free position; every heat in that display time starts at the same position.
        /// </summary>
        public IReadOnlyList<TrackRankingResult> RankAcrossHeats(IReadOnlyList<TrackRankingInput> athletes)
        {
            var ranked = athletes
                .Where(IsRanked)
                .OrderBy(x => x.DisplayTimeMilliseconds)
                .ToList();

            var results = new List<TrackRankingResult>();

            foreach (var timeGroup in ranked
                         .GroupBy(x => x.DisplayTimeMilliseconds)
                         .OrderBy(g => g.Key))
            {
                // The first free position is shared by every heat in this display time. With 3
                // athletes already ranked and two heats of two athletes each at this time, both
                // heats take 4 and 5, and the next display time starts at 8.
                var position = results.Count + 1;

                // Athletes sharing a display time are split by heat. Inside each heat:
                // heat rank, then finish order, then raw time decide.
                foreach (var tie in timeGroup
                             .GroupBy(x => x.HeatId ?? x.HeatAthleteId)
                             .Select(g => g.ToList())
                             .ToList())
                {
                    var inOrder = tie
                        .OrderBy(x => x.HeatRank ?? int.MaxValue)
                        .ThenBy(x => x.FinishOrder ?? int.MaxValue)
                        .ThenBy(RawMicroseconds)
                        .ToList();

                    for (var i = 0; i < inOrder.Count; i++)
                    {
                        results.Add(new TrackRankingResult(inOrder[i].HeatAthleteId, position + i));
                    }
                }
            }

            foreach (var unranked in athletes.Where(x => !IsRanked(x)))
            {
                results.Add(new TrackRankingResult(unranked.HeatAthleteId, Rank: null));
            }

            return results;
        }
    }
}

namespace EvnoVik.Domain.Results.Track
{
    /// <summary>
    /// Input for one athlete in a heat. Display time is in milliseconds and raw time in
    /// microseconds.
    /// </summary>
    public sealed record TrackRankingInput
    {
        /// <summary>
        /// By default the athlete is Active and in competition, with no raw time, heat or heat
        /// rank. With those defaults the athlete is ranked, and the raw tie-break falls back to
        /// display time.
        /// </summary>
        public TrackRankingInput(
            Guid HeatAthleteId,
            long DisplayTimeMilliseconds,
            int? FinishOrder,
            EvnoVik.Domain.Athletes.ParticipationStatus ParticipationStatus = EvnoVik.Domain.Athletes.ParticipationStatus.Active,
            bool OutOfCompetition = false,
            long? RawTimeMicroseconds = null,
            Guid? HeatId = null,
            int? HeatRank = null)
        {
            this.HeatAthleteId = HeatAthleteId;
            this.DisplayTimeMilliseconds = DisplayTimeMilliseconds;
            this.FinishOrder = FinishOrder;
            this.ParticipationStatus = ParticipationStatus;
            this.OutOfCompetition = OutOfCompetition;
            this.RawTimeMicroseconds = RawTimeMicroseconds;
            this.HeatId = HeatId;
            this.HeatRank = HeatRank;
        }

        public Guid HeatAthleteId { get; init; }

        public long DisplayTimeMilliseconds { get; init; }

        public int? FinishOrder { get; init; }

        public EvnoVik.Domain.Athletes.ParticipationStatus ParticipationStatus { get; init; }

        public bool OutOfCompetition { get; init; }

        public long? RawTimeMicroseconds { get; init; }

        /// <summary>
        /// When this is null, ranking across heats treats the athlete as a heat of their own.
        /// </summary>
        public Guid? HeatId { get; init; }

        /// <summary>
        /// A null heat rank sorts after every recorded heat rank.
        /// </summary>
        public int? HeatRank { get; init; }

        public void Deconstruct(
            out Guid HeatAthleteId,
            out long DisplayTimeMilliseconds,
            out int? FinishOrder,
            out EvnoVik.Domain.Athletes.ParticipationStatus ParticipationStatus,
            out bool OutOfCompetition,
            out long? RawTimeMicroseconds,
            out Guid? HeatId,
            out int? HeatRank)
        {
            HeatAthleteId = this.HeatAthleteId;
            DisplayTimeMilliseconds = this.DisplayTimeMilliseconds;
            FinishOrder = this.FinishOrder;
            ParticipationStatus = this.ParticipationStatus;
            OutOfCompetition = this.OutOfCompetition;
            RawTimeMicroseconds = this.RawTimeMicroseconds;
            HeatId = this.HeatId;
            HeatRank = this.HeatRank;
        }
    }
}
namespace EvnoVik.Domain.Results.Track
{
    /// <summary>
    /// A null rank marks an athlete who is not ranked.
    /// </summary>
    public sealed record TrackRankingResult
    {
        public TrackRankingResult(Guid HeatAthleteId, int? Rank)
        {
            this.HeatAthleteId = HeatAthleteId;
            this.Rank = Rank;
        }

        public Guid HeatAthleteId { get; init; }

        public int? Rank { get; init; }

        public void Deconstruct(out Guid HeatAthleteId, out int? Rank)
        {
            HeatAthleteId = this.HeatAthleteId;
            Rank = this.Rank;
        }
    }
}
