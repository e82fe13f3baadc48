/*
 * Names three check outcomes; Valid, listed first without a number, is 0 and so the default.
 */
namespace EvnoVik.Domain.Competitions;

public enum ValidationState
{
    Valid,
    Warnings,
    Errors
}
