/*
 * Checks the static naming and classification helpers by calling each with sample input and
 * comparing the exact string, number, flag or exception it returns. Two unrelated ClubNames types
 * are aliased so the athlete and the sheet versions can be called side by side in one test.
 */
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Events;
using AthleteClubNames = EvnoVik.Domain.Athletes.ClubNames;
using SheetClubNames = EvnoVik.Domain.Clubs.ClubNames;

namespace EvnoVik.Tests.Domain;

public class NamesAndClassesTests
{
    [Fact]
    public void EventNames_give_the_standard_name_or_translate_word_by_word()
    {
        // A known code wins over the given name: "60h" gives the standard English name whatever
        // text comes second.
        Assert.Equal("60 m hurdles", EventNames.English("60h", "whatever"));
        Assert.Equal("Kaugushüpe", EventNames.In("EN", "LJ", "Long jump"));
        // With an unknown code such as "X", the name is translated word by word, and words with no
        // translation, like "U18" on the next line, carry over unchanged.
        Assert.Equal("3000 m race walk", EventNames.English("X", "3000m käimine"));
        Assert.Equal("Kuulitõuge U18", EventNames.Estonian("X", "Shot put U18"));
        Assert.True(EventNames.IsOldMastersCombined("M35"));
    }

    [Fact]
    public void AgeClasses_normalise_old_letters_and_u_forms_and_check_the_age_allowed()
    {
        // Normalize uppercases, drops the dash and the trailing letter in "u-16 N", maps the old
        // letter "J" to U20, trims " V ", and gives null for "MDEC", which it does not recognise.
        Assert.Equal(("U16", "U20", null, "V"), (AgeClasses.Normalize("u-16 N"), AgeClasses.Normalize("J"), AgeClasses.Normalize("MDEC"), AgeClasses.Normalize(" V ")));
        Assert.Equal(16, AgeClasses.UnderAge("B"));
        // Allows compares the birth year with the season year: born 2009, an athlete is 15 in 2024
        // and fits U16; born 2008, they are 16 and do not.
        Assert.True(AgeClasses.Allows("U16", 2009, 2024));
        Assert.False(AgeClasses.Allows("U16", 2008, 2024));
        Assert.Equal("U16", AgeClasses.GroupOf(2010, 2024));
        // The same old letter can depend on the competition: "N" in a youth championship name
        // becomes U23.
        Assert.Equal("U23", AgeClasses.FromOldSystem("N", "Eesti noorsoo MV"));
        Assert.Null(AgeClasses.FromOpenTrack("sen"));
        Assert.Equal(("35-39 (veteranid)", "n (nooremad)"), (AgeClasses.Label("MS35"), AgeClasses.Label("n")));
    }

    [Fact]
    public void ParaClasses_normalise_an_athletes_classes_and_match_a_range()
    {
        // Classes are split on ";" and ",", uppercased, deduplicated so T35 appears once, and
        // joined with "/".
        Assert.Equal("T35/F35", ParaClasses.Normalize("t35 ; f35, T35"));
        Assert.Throws<DomainException>(() => ParaClasses.Normalize("T4"));
        // A range matches when any of the athlete's classes falls inside it; in "T35-38" the upper
        // end may omit the letter, and T44 lies outside it.
        Assert.True(ParaClasses.Matches("T35/F35", "T34-T36"));
        Assert.False(ParaClasses.Matches("T44", "T35-38"));
        Assert.True(ParaClasses.IsSportClass(" t12-t20"));
    }

    [Fact]
    public void Countries_Find_Bibs_Shown_and_both_ClubNames_shorten_what_they_are_given()
    {
        // Find trims and ignores case, and gives back a country with a lowercase two-letter code.
        Assert.Equal(("de", "Germany"), (Countries.Find(" ger ")!.Iso2, Countries.Find(" ger ")!.Name));
        Assert.Equal("Côte d'Ivoire (Ivory Coast)", Countries.Find("CIV")!.Name);
        Assert.Null(Countries.Find("XYZ"));

        // A bib with a spaced " - M" suffix is cut to its number, "71593-MIXX" stays whole, and
        // null becomes an empty string.
        Assert.Equal(("71593", "71593-MIXX", ""), (Bibs.Shown(" 71593 - M "), Bibs.Shown("71593-MIXX"), Bibs.Shown(null)));

        // Known club words are shortened whatever their case; the inflected "Spordiklubis" is not
        // an exact word, so it stays as it is.
        Assert.Equal("Tartu SK", AthleteClubNames.Short("Tartu SPORDIKLUBI"));
        Assert.Equal("KJK Tipp", AthleteClubNames.Short("Kergejõustikuklubi Tipp"));
        Assert.Equal("Spordiklubis", AthleteClubNames.Short("Spordiklubis"));
        Assert.Equal("Tartu HG", SheetClubNames.Short("Tartu Humanitaargümnaasium"));
        // The sheet version also trims and collapses runs of spaces before it shortens school
        // words.
        Assert.Equal("Tallinna RK", SheetClubNames.Short("  Tallinna  Reaalkool "));
        Assert.Equal("", SheetClubNames.Short(null));
    }

    [Fact]
    public void MarkExample_fits_the_example_to_the_discipline_and_the_distance()
    {
        Assert.Equal("13.50", MarkExample.For(DisciplineType.Throw, "Kuulitõuge"));
        Assert.Equal("4.20", MarkExample.For(DisciplineType.VerticalJump, "Pole vault"));
        // For track events the example follows the distance read from the name, so 1500 m gives a
        // mile-range time rather than a sprint.
        Assert.Equal("4:12.40", MarkExample.For(DisciplineType.Track, "1500 m"));
        Assert.Equal("3:25.40", MarkExample.For(DisciplineType.Relay, "4x400 m"));
        // Only the generic time message is swapped for one that holds the example; any other
        // message passes through unchanged.
        Assert.Equal("Enter a time like 11.42.", MarkExample.Message(MarkExample.GenericTime, DisciplineType.Track, "100 m"));
        Assert.Equal("other", MarkExample.Message("other", DisciplineType.Track, "100 m"));
    }
}
