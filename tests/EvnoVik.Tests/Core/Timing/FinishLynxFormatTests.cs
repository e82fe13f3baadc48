/*
 * Tests FinishLynxFormat in both directions. ReadResultFile finds a heat's file by event, round
 * and heat number even when the name is zero-padded, and reads the header's wind and unit, quoted
 * fields and status rows. WriteFiles keeps one shared event file and one schedule per folder,
 * replacing a heat's block in place and keeping the others.
 */
using System.Text;
using EvnoVik.Desktop.Core.Timing;

namespace EvnoVik.Tests.Core.Timing;

public class FinishLynxFormatTests
{
    private static string NewFolder() => Directory.CreateTempSubdirectory("lynx").FullName;

    [Fact]
    public void ReadResultFile_reads_places_flags_times_reactions_and_wind()
    {
        var folder = NewFolder();
        // This file belongs to heat 3 and must not be picked when heat 2 is read from the same
        // folder.
        File.WriteAllText(Path.Combine(folder, "1-1-3.lif"), "1,1,3,Other heat,0.0,m/s\r\n");
        // FinishLynx writes the Windows code page, so "Põld" is one byte per letter.
        File.WriteAllBytes(Path.Combine(folder, "001-01-02.lif"), Encoding.Latin1.GetBytes(
            "1,1,2,100 m Men,+1.3,m/s (manual)\r\n" +
            "1,12,4,Põld,Mart,\"Tartu, SK\",10.792,,,0.152\r\n" +
            "DNF,7,3,Kask,Jaan,Kalev,DNF\r\n"));

        // Heat 2 is asked for by number, and the padded name "001-01-02.lif" still has to be
        // found.
        var file = FinishLynxFormat.ReadResultFile(folder, 1, 1, 2);

        Assert.Equal((1, 1, 2, "100 m Men", 1.3m, "m/s (manual)"), (file.EventNumber, file.RoundNumber, file.HeatNumber, file.Name, file.Wind, file.WindUnit));
        // The quoted "Tartu, SK" stays one field, and a finished row has a place and no status.
        Assert.Equal(new LynxResultRow(1, null, "12", 4, "Põld", "Mart", "Tartu, SK", "10.792", "0.152"), file.Rows[0]);
        // A "DNF" row has a status and no place.
        Assert.Equal(new LynxResultRow(null, "DNF", "7", 3, "Kask", "Jaan", "Kalev", "DNF"), file.Rows[1]);
    }

    [Fact]
    public void WriteFiles_updates_a_heat_in_place_and_keeps_the_others()
    {
        var folder = NewFolder();
        // Each heat has two athletes, the second without a lane, which the file writes as an empty
        // field.
        LynxHeat Heat(int heat, string last) => new(5, 1, heat, "200 m", [new("12", 4, last, "Mart", "Tartu, SK"), new("7", null, "Kask", "Jaan", "")]);

        FinishLynxFormat.WriteFiles(folder, Heat(1, "Põld"), DateTimeOffset.UnixEpoch);
        FinishLynxFormat.WriteFiles(folder, Heat(2, "Tamm"), DateTimeOffset.UnixEpoch);
        // Rewriting heat 1 replaces its block and keeps heat 1 ahead of heat 2.
        FinishLynxFormat.WriteFiles(folder, Heat(1, "Saar"), DateTimeOffset.UnixEpoch);

        // Dropping the first line leaves only the heat blocks, split on CRLF.
        var evt = FinishLynxFormat.Decode(File.ReadAllBytes(Path.Combine(folder, "lynx.evt"))).Split("\r\n")[1..];
        Assert.Equal(["5,1,1,200 m", ",12,4,Saar,Mart,\"Tartu, SK\"", ",7,,Kask,Jaan,", "5,1,2,200 m", ",12,4,Tamm,Mart,\"Tartu, SK\"", ",7,,Kask,Jaan,", ""], evt);
        // The schedule lists each heat once, even though heat 1 was written twice.
        Assert.EndsWith("5,1,1\r\n5,1,2\r\n", File.ReadAllText(Path.Combine(folder, "lynx.sch")));
    }
}
