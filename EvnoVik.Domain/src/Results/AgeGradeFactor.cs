using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results;

/// <summary>
/// The Age Grading factor of a year of age in one event. 0.9123 or 1.22992.
/// </summary>
public sealed class AgeGradeFactor : Entity
{
    /// <summary>What the event of the athlete is called.</summary>
    public string EventCode { get; private set; } = string.Empty;

    /// <summary>An age factor is for men or for women.</summary>
    public Sex Sex { get; private set; }

    public int Age { get; private set; }

    /// <summary>
    /// The factor that makes a performance of the athlete of this age equal to one of the
    /// open athlete. The performance is multiplied by it.
    /// </summary>
    public double Factor { get; private set; }

    /// <summary>
    /// The best performance of the open athlete in the event. meters, seconds or points.
    /// </summary>
    public double Standard { get; private set; }

    /// <summary>
    /// This constructor skips every check of the public one.
    /// </summary>
    private AgeGradeFactor()
    {
    }

    public AgeGradeFactor(Guid id, string eventCode, Sex sex, int age, double factor, double standard)
    {
        if (string.IsNullOrWhiteSpace(eventCode))
        {
            throw new DomainException("An age factor needs the event.");
        }
        // A factor is kept per men or per women, never mixed.
        if (sex == Sex.Mixed)
        {
            throw new DomainException("An age factor is for men or for women.");
        }
        // Both ends are allowed.
        if (age < 5 || age > 110)
        {
            throw new DomainException("The age of an age factor is from 5 to 110.");
        }
        // Zero and negative factors are rejected, so Percent never multiplies by zero. 100 itself
        // is allowed.
        if (factor <= 0 || factor > 100)
        {
            throw new DomainException("An age factor is a number like 0.9123 or 1.2299.");
        }
        // Standard is never zero, so the higher-is-better division in Percent always has a
        // divisor.
        if (standard <= 0)
        {
            throw new DomainException("The open standard of an age factor is a positive number.");
        }
        Id = id;
        EventCode = eventCode.Trim();
        Sex = sex;
        Age = age;
        Factor = factor;
        Standard = standard;
    }

    /// <summary>
    /// What this performance is worth at the age of the athlete, in percent of the open standard.
    /// For times lower is better, for marks higher is better.
    /// </summary>
    public double Percent(double performance, bool lowerIsBetter)
    {
        // Both forms give 100 for a match. Standard 10, factor 0.9 and a 12 second time give 10 /
        // 10.8 × 100 ≈ 92.6. Standard 8, factor 1.2 and a 6 meter mark give 90.
        return lowerIsBetter
            ? Standard / (performance * Factor) * 100
            : performance * Factor / Standard * 100;
    }
}
