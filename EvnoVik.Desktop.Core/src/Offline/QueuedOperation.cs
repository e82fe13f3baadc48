using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.Offline;

/// A single recorded result or attendance change, waiting for the server that could not be
/// reached when it was made.
///
/// `Id` is the same id sent with the request when it is replayed, so the server can recognise
/// a flush that is interrupted and retried.
public sealed record QueuedOperation
{
    public Guid Id { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public string UserName { get; init; } = string.Empty;
    /// <summary>
    /// Kind decides which nullable fields below must be set. Replay reads them with .Value, so a
    /// missing one throws and the item ends up rejected.
    /// </summary>
    public OperationKind Kind { get; init; }
    public Guid HeatId { get; init; }
    public Guid HeatAthleteId { get; init; }
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// Only Pending items are replayed. Rejected ones stay until discarded.
    /// </summary>
    public OperationState State { get; init; }
    /// <summary>
    /// Set only when the server refused the operation.
    /// </summary>
    public string? Error { get; init; }

    // Track
    public long? Milliseconds { get; init; }
    public int? FinishOrder { get; init; }
    public decimal? Wind { get; init; }
    /// How the timing was gathered.
    public string? Source { get; init; }

    // Track and field (both record an attendance change)
    public ParticipationStatus? Status { get; init; }
    public string? Reason { get; init; }

    // Field
    public int? AttemptNumber { get; init; }
    public FieldAttemptOutcome? FieldOutcome { get; init; }
    public int? DistanceCentimetres { get; init; }

    // High jump / pole vault.
    // Vertical attempts carry their own height rather than an attempt number, and an outcome.
    public int? HeightCentimetres { get; init; }
    public VerticalAttemptOutcome? VerticalOutcome { get; init; }
}
