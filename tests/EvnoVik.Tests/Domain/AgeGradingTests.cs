/*
 * Checks age grading in the domain: WmaAgeFactors finds an event key and the factor for a sex and
 * an age, AgeGradeFactor gives the percent of an open standard, and MastersClasses gives a masters
 * class from a birth date.
 */
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results;

namespace EvnoVik.Tests.Domain;

public class AgeGradingTests
{
    [Fact]
    public void WmaAgeFactors_look_up_the_factor_of_an_age_and_of_its_five_year_group()
    {
        Assert.Equal("100", WmaAgeFactors.KeyOf(DisciplineType.Track, 100, "100", "100 m"));
        // A name can find the key when the code does not.
        Assert.Equal("HM", WmaAgeFactors.KeyOf(DisciplineType.Track, null, "X", "Poolmaraton"));
        Assert.Null(WmaAgeFactors.KeyOf(DisciplineType.HorizontalJump, null, "TJ", "Standing triple jump"));

        Assert.Equal(0.9031, WmaAgeFactors.Factor("100", Sex.Male, 50));
        // An age under the factored range, a mixed sex or a missing year give null rather than a
        // factor.
        Assert.Null(WmaAgeFactors.Factor("100", Sex.Male, 29));
        Assert.Null(WmaAgeFactors.Factor("100", Sex.Mixed, 50));
        Assert.Equal(1.2982, WmaAgeFactors.GroupFactor("LJ", Sex.Female, 57));
        Assert.Null(WmaAgeFactors.GroupFactor("100", Sex.Male, 34));
        // The graded time is the time times the factor: 12.0 × 0.9031 = 10.8372.
        Assert.Equal(10.8372, WmaAgeFactors.Graded(12.0, 0.9031), 10);
    }

    [Fact]
    public void AgeGradeFactor_gives_the_percent_of_the_open_standard_for_a_time_and_a_mark()
    {
        // For a time, 9.58 / (12.0 × 0.9031) = 9.58 / 10.8372 ≈ 0.8840, so 88.40 percent.
        Assert.Equal(88.40, new AgeGradeFactor(Guid.NewGuid(), "100", Sex.Male, 50, 0.9031, 9.58).Percent(12.0, true), 2);
        // For a mark, 6.00 × 1.2299 / 8.95 ≈ 0.8245, so 82.45 percent.
        Assert.Equal(82.45, new AgeGradeFactor(Guid.NewGuid(), "LJ", Sex.Male, 50, 1.2299, 8.95).Percent(6.00, false), 2);
        Assert.Throws<DomainException>(() => new AgeGradeFactor(Guid.NewGuid(), "100", Sex.Mixed, 50, 0.9, 9.58));
    }

    [Fact]
    public void MastersClasses_Of_gives_the_sex_letter_and_the_group_from_the_birthday_on()
    {
        var born = new DateOnly(1980, 6, 15);
        // A day before the birthday the athlete is still 44, so M40. On the birthday itself the
        // athlete is 45, so N45.
        Assert.Equal("M40", MastersClasses.Of(Sex.Male, born, new DateOnly(2025, 6, 14)));
        Assert.Equal("N45", MastersClasses.Of(Sex.Female, born, new DateOnly(2025, 6, 15)));
        // Too young for a masters class, a mixed sex, or no birth date each give null.
        Assert.Null(MastersClasses.Of(Sex.Male, born, new DateOnly(2014, 6, 15)));
        Assert.Null(MastersClasses.Of(Sex.Mixed, born, new DateOnly(2025, 6, 15)));
        Assert.Null(MastersClasses.Of(Sex.Male, null, new DateOnly(2025, 6, 15)));
    }
}
