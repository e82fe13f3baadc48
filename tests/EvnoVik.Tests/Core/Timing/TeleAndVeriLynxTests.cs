/*
 * The first test sends running times as ASCII over UDP to TeleTimingViewModel and follows its
 * Status through start, running time and finish. It then feeds TeleTimingListener text fragments
 * directly to check that a time split across reads waits for its terminator. The second test has
 * VeriLynxViewModel write the field start lists and schedule into a temp folder. It then starts
 * watching that folder and checks that a picture file named by flight, bib and attempt is sent to
 * the server.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Results;
using EvnoVik.Desktop.Core.Timing;
using EvnoVik.Tests.Core.Track;

namespace EvnoVik.Tests.Core.Timing;

[Collection(ServerCollection.Name)]
public class TeleAndVeriLynxTests(ServerFixture server)
{
    [Fact]
    public async Task A_running_time_from_the_scoreboard_starts_runs_and_stops_the_clocks()
    {
        int port;
        // A UDP socket on port 0 gets a free port, which is released for the listener.
        using (var probe = new UdpClient(0)) port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        IEvnoVikApi api = await server.SignedInAsync();
        using var tele = new TeleTimingViewModel(() => api, () => Seed.Competition, new TimingSettings { TelePort = port.ToString() });
        // The Omega console can be chosen.
        tele.SourceText = TeleTimingListener.Sources.Single(x => x.Code == "omega").Name;
        Assert.Equal("omega", tele.Source);
        tele.SourceText = TeleTimingListener.Sources.Single(x => x.Code == "scoreboard-udp").Name;
        await tele.StartCommand.ExecuteAsync();

        using var scoreboard = new UdpClient();
        var shown = 410L;
        // Milliseconds are sent as seconds.milliseconds ending in CR, so 410 goes out as
        // "0.410\r".
        async Task Show() => await scoreboard.SendAsync(Encoding.ASCII.GetBytes($"{shown / 1000}.{shown % 1000:000}\r"), "127.0.0.1", port);
        await Show();
        await TrackHeats.Until(() => tele.Status.StartsWith("Start "));
        Assert.StartsWith("Start ", tele.Status);
        // The running time goes out at most every two seconds.
        while (!tele.Status.StartsWith("Jooksev aeg") && shown < 9000)
        {
            await Task.Delay(300);
            shown += 300;
            await Show();
        }
        Assert.StartsWith("Jooksev aeg", tele.Status);
        // The time stands still: the run is over.
        await TrackHeats.Until(() => tele.Status.StartsWith("Finiš"));
        Assert.StartsWith("Finiš " + TrackTime.Format(shown), tele.Status);

        // A time cut across two reads waits for its end mark instead of reading as a smaller time.
        using var listener = new TeleTimingListener();
        var signals = new List<TimingSignal>();
        listener.Signal += signals.Add;
        // "12.3" has no CR and is held, so with "5\r" it reads as 12.35 s (12 350 ms) and not 12.3
        // s. The first fragment, 0.41 s, gives the start at 410 ms.
        foreach (var chunk in new[] { "0.41\r", "12.34\r", "12.3", "5\r" }) listener.Take(chunk, omega: false);
        Assert.Equal([(TimingSignalKind.Start, 410L), (TimingSignalKind.Running, 12_340L), (TimingSignalKind.Running, 12_350L)],
            signals.Select(x => (x.Kind, x.ElapsedMs!.Value)));
    }

    [Fact]
    public async Task VeriLynx_gets_the_field_start_lists_and_each_complete_picture_goes_to_the_server()
    {
        var folder = Directory.CreateTempSubdirectory("verilynx").FullName;
        IEvnoVikApi api = await server.SignedInAsync();
        using var veriLynx = new VeriLynxViewModel(() => api, () => Seed.Competition, new TimingSettings()) { Folder = folder };

        await veriLynx.WriteStartListsCommand.ExecuteAsync();

        var start = FinishLynxFormat.Decode(File.ReadAllBytes(Path.Combine(folder, "lynx.evt")));
        // Exactly one line of the event file is the high jump's header.
        var highJump = start.Split("\r\n").Single(x => x.Contains("High jump men"));
        // The athlete line follows the header directly, with an empty lane field.
        Assert.Contains(highJump + "\r\n,102,,Mets,Mart,Põhja KJK\r\n", start);
        Assert.DoesNotContain("100 m", start);
        // The header's first three fields joined by dashes give the flight prefix used in picture
        // names, and the schedule lists the same fields separated by commas.
        var flight = string.Join('-', highJump.Split(',')[..3]);
        Assert.Contains(flight.Replace('-', ','), File.ReadAllText(Path.Combine(folder, "fldlynx.sch")));

        await veriLynx.StartCommand.ExecuteAsync();
        // The picture's name has the form flight_bib_attempt, here bib 102 and attempt 1.
        File.WriteAllBytes(Path.Combine(folder, $"{flight}_102_1.jpg"), [0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0xFF, 0xD9]);
        // The test waits until the model reports the picture as sent.
        await TrackHeats.Until(() => veriLynx.Status.StartsWith("Saadetud"));
        Assert.StartsWith($"Saadetud 1. pilt: {flight}_102_1.jpg", veriLynx.Status);
    }
}
