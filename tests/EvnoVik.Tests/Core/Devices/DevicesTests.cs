/*
 * Tests the measuring-device and infield-display view models against a field flight opened on the
 * shared server through FieldFlightTests.OpenAsync. The first test feeds a distance line over TCP
 * and a wind line over UDP into listeners on free loopback ports, then waits for the flight's
 * entry boxes to fill. The second walks the infield display through its modes while the flight's
 * clock runs and a mark is entered. The third checks that device choices persist to a timing.ini
 * in a fresh temporary folder, and that a missing file gives the defaults.
 */
using System.Net;
using System.Net.Sockets;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Results;
using EvnoVik.Desktop.Core.Timing;
using EvnoVik.Tests.Core.Field;

namespace EvnoVik.Tests.Core.Devices;

[Collection(ServerCollection.Name)]
public class DevicesTests(ServerFixture server)
{
    [Fact]
    public async Task The_meter_over_tcp_and_the_gauge_over_udp_fill_the_open_flights_entry()
    {
        var (flight, _) = await FieldFlightTests.OpenAsync(server, Seed.LongJumpHeat);
        // A listener on port 0 gets a free port from the system; the port is read and the listener
        // stopped so the meter view model can bind that port itself.
        var tcpPort = new TcpListener(IPAddress.Loopback, 0);
        tcpPort.Start();
        var edm = ((IPEndPoint)tcpPort.LocalEndpoint).Port;
        tcpPort.Stop();
        int wind;
        // A UDP client on port 0 finds a free port for the wind gauge the same way, and is
        // disposed at once so the port is free again.
        using (var probe = new UdpClient(0)) wind = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        // These settings are built in memory with no file, choosing TCP for distance and UDP for
        // wind on the ports just found.
        using var devices = new MeasureDevicesViewModel(() => flight,
            new TimingSettings { EdmSource = "tcp", EdmPort = edm.ToString(), WindSource = "udp", WindPort = wind.ToString() });
        await devices.Distance.StartCommand.ExecuteAsync();
        await devices.Wind.StartCommand.ExecuteAsync();

        using (var meter = new TcpClient())
        {
            await meter.ConnectAsync("127.0.0.1", edm);
            // The meter sends 16.294 m, and the entry box shows it with two decimals as 16.29.
            await meter.GetStream().WriteAsync("D 16.294 m\r\n"u8.ToArray());
        }
        using (var gauge = new UdpClient()) await gauge.SendAsync("W +1.2 m/s\r\n"u8.ToArray(), "127.0.0.1", wind);
        // Readings arrive asynchronously, so the test polls up to 50 times, 100 ms apart, which is
        // about five seconds, until both boxes match.
        for (var i = 0; i < 50 && (flight.EntryText, flight.EntryWindText) != ("16.29", "+1.2"); i++) await Task.Delay(100);

        Assert.Equal(("16.29", "+1.2"), (flight.EntryText, flight.EntryWindText));
        // The status names the reading and the selected athlete it went to.
        Assert.StartsWith($"16.29 m -> {flight.Selected!.Name}", devices.Distance.Status);
        await devices.Distance.StopCommand.ExecuteAsync();
        Assert.Equal((false, "Väljas."), (devices.Distance.IsListening, devices.Distance.Status));

        // A port the listener cannot open is said in the status line.
        devices.Distance.Port = "meter";
        await devices.Distance.StartCommand.ExecuteAsync();
        Assert.Equal("Viga: " + Loc.T("The network port is a number, for example 5000."), devices.Distance.Status);
    }

    [Fact]
    public async Task The_infield_display_follows_the_open_flight_through_its_modes()
    {
        var (flight, _) = await FieldFlightTests.OpenAsync(server, Seed.DiscusHeat, DisciplineType.Throw);
        // Settings come from a file in a new random temporary folder, so no choices saved by an
        // earlier run leak in.
        var settings = TimingSettings.Open(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "timing.ini"));
        using var infield = new InfieldDisplayViewModel(() => flight, settings);
        var requests = new List<string>();
        infield.OpenRequested += (_, _) => requests.Add("open");
        infield.CloseRequested += (_, _) => requests.Add("close");
        infield.OpenCommand.Execute(null);
        infield.CloseCommand.Execute(null);
        Assert.Equal(["open", "close"], requests);

        // Nobody has a mark: the whole field, four a page.
        infield.SetModeCommand.Execute("standings");
        // PageText 1/2 with four lines means the field spans two pages; the first line has no
        // place and no mark yet.
        Assert.Equal(("standings", "1/2", 4), (infield.Layout, infield.PageText, infield.Lines.Count));
        Assert.Equal(new InfieldLine("", "101", "Karl Kask", ""), infield.Lines[0]);

        // With the mode set to null and the clock started, the display shows the athlete who is up
        // and the attempt number.
        infield.SetModeCommand.Execute(null);
        await flight.Clock.StartCommand.ExecuteAsync();
        infield.Refresh();
        Assert.Equal(("athlete", "101", "Karl Kask", Loc.F("Attempt {0}", 1)), (infield.Layout, infield.Bib, infield.Name, infield.Attempt));
        // The clock may already have ticked once, so both 1:00 and 0:59 are accepted.
        Assert.Contains(infield.Big, new[] { "1:00", "0:59" });

        // Entering 55.20 for bib 101 switches the display to the result layout, with the mark
        // rated valid and place 1.
        flight.EntryText = "55.20";
        await flight.EntryCommand.ExecuteAsync();
        infield.Refresh();
        Assert.Equal(("result", "101", "55.20", "valid", "1"), (infield.Layout, infield.Bib, infield.Big, infield.BigState, infield.Place));

        infield.SetModeCommand.Execute("standings");
        Assert.Equal([new InfieldLine("1", "101", "Karl Kask", "55.20")], infield.Lines);
        // The mark made stopped the clock.
        infield.SetModeCommand.Execute("clock");
        Assert.Equal(("clock", "0:00", "clock"), (infield.Layout, infield.Big, infield.BigState));
        infield.Line1 = "Break";
        infield.SetModeCommand.Execute("text");
        // Text mode shows Line1 as entered and leaves Title empty.
        Assert.Equal(("text", "Break", ""), (infield.Layout, infield.Line1, infield.Title));
        infield.SetModeCommand.Execute("blank");
        Assert.Equal("blank", infield.Layout);
    }

    [Fact]
    public void Settings_chosen_on_the_devices_are_saved_and_read_back_and_a_missing_file_gives_the_defaults()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "timing.ini");
        var settings = TimingSettings.Open(path);
        // A missing file gives the defaults: both devices off, no Lynx folder, no wind port and
        // one infield side.
        Assert.Equal(("", "off", "off", "", 1), (settings.LynxFolder, settings.EdmSource, settings.WindSource, settings.WindPort, settings.InfieldSides));

        settings.LynxFolder = " /data/lynx ";
        // The using block ends before the file is read again, so the choices made on the devices
        // must be on disk by then.
        using (var devices = new MeasureDevicesViewModel(() => null, settings))
        {
            // The source is chosen by its translated display text, which the settings keep as tcp
            // or serial.
            devices.Distance.SourceText = Loc.T("Network, TCP");
            devices.Distance.Port = "5000";
            devices.Wind.SourceText = Loc.T("Serial port");
            devices.Wind.Port = "COM3";
        }

        var again = TimingSettings.Open(path);
        // The Lynx folder comes back without the surrounding spaces it was set with.
        Assert.Equal(("/data/lynx", "tcp", "5000", "serial", "COM3"), (again.LynxFolder, again.EdmSource, again.EdmPort, again.WindSource, again.WindPort));
    }
}
