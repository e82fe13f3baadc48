/*
 * Domain types throw this when a value breaks their rules.
 */
namespace EvnoVik.Domain.Common;

public class DomainException : Exception
{
    public DomainException(string message) : base(message) { }
}
