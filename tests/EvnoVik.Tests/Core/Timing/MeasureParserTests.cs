/*
 * Checks MeasureParser: a distance comes back in centimetres (16.29 m gives 1629), a wind as
 * decimal m/s, and a line with neither gives null.
 */
using EvnoVik.Desktop.Core.Timing;

namespace EvnoVik.Tests.Core.Timing;

public class MeasureParserTests
{
    [Fact]
    public void Reads_a_distance_a_wind_and_nothing_from_a_line_without_either()
    {
        Assert.Equal(1629, MeasureParser.Distance("SD 16.29 m"));
        Assert.Equal(-0.8m, MeasureParser.Wind("W -0.8 m/s"));
        Assert.Null(MeasureParser.Distance("READY"));
        Assert.Null(MeasureParser.Wind("READY"));
    }
}
