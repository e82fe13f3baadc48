/*
 * Gives domain types a Guid Id that only subclasses set.
 */
namespace EvnoVik.Domain.Common;

public abstract class Entity
{
    public Guid Id { get; protected set; }

    protected Entity() { }
}
