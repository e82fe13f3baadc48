/*
 * Checks how lines of the Estonian record list are read, how a stored record judges a new mark,
 * and how the ranking-list helpers turn result text into one sort value. Marks are held both as
 * text and as whole hundredths, such as "10.11" with 1011.
 */
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Records;

namespace EvnoVik.Tests.Domain;

public class RecordsTests
{
    [Fact]
    public void EstonianRecords_read_the_kind_the_event_code_and_the_plain_mark_of_a_list_line()
    {
        // With no age class the kind is plain "NR"; an age class is put in front of it.
        Assert.Equal(("NR", "U20 NR"), (EstonianRecords.KindOf(null), EstonianRecords.KindOf("U20")));
        // Distance names are matched regardless of case and spacing, and Estonian event names map
        // to codes; a distance with no record code gives null.
        Assert.Equal("60H", EstonianRecords.CodeOf("60 m tj", Sex.Female));
        Assert.Equal("100", EstonianRecords.CodeOf("100 M", Sex.Male));
        Assert.Equal("HJ", EstonianRecords.CodeOf("Kõrgushüpe", Sex.Male));
        Assert.Null(EstonianRecords.CodeOf("150 m", Sex.Male));
        // PlainMark drops a trailing " i" and turns a decimal comma into a point; a mark followed
        // by any other word gives null.
        Assert.Equal("13.43", EstonianRecords.PlainMark("13.43 i"));
        Assert.Equal("10:27.4", EstonianRecords.PlainMark("10:27,4"));
        Assert.Null(EstonianRecords.PlainMark("8.05 Kinnitamisel"));
    }

    [Fact]
    public void AthleticsRecord_MarkFor_gives_the_kind_for_a_better_mark_and_an_equals_sign_for_an_equal_one()
    {
        // The constructor trims the kind and maps the old letter "J" to U20.
        var sprint = new AthleticsRecord(Guid.NewGuid(), " NR ", "100", Sex.Male, false, "J", "10.11", 1011, null, null, null, null);
        Assert.Equal(("NR", "U20"), (sprint.Kind, sprint.AgeClass));
        // When a smaller mark is better, 1005 beats 1011 and gives the kind, an equal 1011 gives
        // it with "=", and 1020 gives null.
        Assert.Equal("NR", sprint.MarkFor(1005, smallerIsBetter: true));
        Assert.Equal("=NR", sprint.MarkFor(1011, smallerIsBetter: true));
        Assert.Null(sprint.MarkFor(1020, smallerIsBetter: true));
        Assert.Equal("NR", new AthleticsRecord(Guid.NewGuid(), "NR", "LJ", Sex.Male, false, null, "8.05", 805, null, null, null, null).MarkFor(806, false));
        // A mark of zero is refused.
        Assert.Throws<DomainException>(() => new AthleticsRecord(Guid.NewGuid(), "NR", "LJ", Sex.Male, false, null, "0", 0, null, null, null, null));
    }

    [Fact]
    public void Tv10Lists_sort_times_marks_and_points_one_way_and_Tv10Best_keeps_the_sort_value()
    {
        // A time with one decimal sorts 0.24 s later than written, so "7.8" gives 8.04 while
        // "7.81" stays 7.81.
        Assert.Equal(8.04, Tv10Lists.SortValue(Tv10Lists.Sprint, "7.8"));
        Assert.Equal(7.81, Tv10Lists.SortValue(Tv10Lists.Sprint, "7.81"));
        // Minutes become seconds: 3 × 60 + 1.18 = 181.18.
        Assert.Equal(181.18, Tv10Lists.SortValue(Tv10Lists.Run1000, "3:01.18")!.Value, 6);
        // Jumps and points are negated so that on every list a smaller sort value ranks higher;
        // the wind in brackets is ignored here and read by WindOf.
        Assert.Equal(-5.12, Tv10Lists.SortValue(Tv10Lists.LongJump, "5,12 (+1,3)"));
        Assert.Equal(-5600, Tv10Lists.SortValue(Tv10Lists.NineNew, "5600"));
        Assert.Equal(1.3m, Tv10Lists.WindOf("5,12 (+1,3)"));
        Assert.Equal("TN", Tv10Lists.CategoryOf(Sex.Female, " n "));
        // The list is chosen from the full event name as well as the code, so the number of
        // hurdles or the implement weight picks the list, and a 600 m race fits none.
        Assert.Equal(Tv10Lists.Hurdles6, Tv10Lists.EventOf(DisciplineType.Track, "60H", "60 m tõkkejooks", "60 m tõkkejooks 6 tõket"));
        Assert.Null(Tv10Lists.EventOf(DisciplineType.Track, "600", "600 m", "600 m"));
        Assert.Equal(Tv10Lists.Discus1, Tv10Lists.EventOf(DisciplineType.Throw, "DT", "Kettaheide", "Kettaheide 1 kg"));

        // Text fields are trimmed, a blank one becomes null, and the sort value is worked out from
        // the result.
        var best = new Tv10Best(Guid.NewGuid(), "PV", Tv10Lists.Sprint, false, " 7.8 ", " Mari ", " ", null, null, null);
        Assert.Equal((8.04, "7.8", "Mari", null), (best.SortValue, best.Result, best.AthleteName, best.Born));
        // An unknown first code and a result that is not a mark, such as "DNS", are both refused.
        Assert.Throws<DomainException>(() => new Tv10Best(Guid.NewGuid(), "XX", Tv10Lists.Sprint, false, "7.8", "Mari", null, null, null, null));
        Assert.Throws<DomainException>(() => new Tv10Best(Guid.NewGuid(), "PV", Tv10Lists.Sprint, false, "DNS", "Mari", null, null, null, null));
    }
}
