/*
 * Rounds millisecond times up to a precision step chosen from how the race was timed and where it
 * was run.
 */
namespace EvnoVik.Domain.Results.Track;

public static class TrackTimeRounding
{
    public static TimePrecision PrecisionFor(
        bool handTimed,
        int? distanceMetres,
        bool outsideStadium = false)
    {
        if (outsideStadium)
        {
            return TimePrecision.Seconds;
        }

        // Hand timing or a distance over 10,000 m gives tenths. A null distance compares false, so
        // it falls through to hundredths.
        return handTimed || distanceMetres > 10_000
            ? TimePrecision.Tenths
            : TimePrecision.Hundredths;
    }

    public static long Step(TimePrecision precision)
        => precision switch
        {
            TimePrecision.Tenths => 100,
            TimePrecision.Seconds => 1000,
            _ => 10,
        };

    public static long RoundUp(long milliseconds, TimePrecision precision)
    {
        var step = Step(precision);

        // This is ceiling division: at hundredths (step 10), 12,341 ms becomes 12,350, while
        // 12,340 stays unchanged.
        return (milliseconds + step - 1) / step * step;
    }

    public static long RoundUpMilliseconds(
        long milliseconds,
        bool handTimed = false,
        int? distanceMetres = null,
        bool outsideStadium = false)
        => RoundUp(
            milliseconds,
            PrecisionFor(handTimed, distanceMetres, outsideStadium));
}
