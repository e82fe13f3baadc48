namespace EvnoVik.Domain.Competitions;

/// <summary>Where a submission stands: awaiting review, <see cref="Approved"/> or <see cref="Rejected"/>.</summary>
public enum ImplementStatus { Submitted, Approved, Rejected }
