using System;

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
