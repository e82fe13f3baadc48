namespace EvnoVik.Domain.Events;

/// <summary>Whether an entry stands or has been withdrawn.</summary>
public enum EntryStatus { Active, Withdrawn }

/// <summary>What happened to an entry in the entry log: added or removed.</summary>
public enum EntryLogAction { Added, Removed }
