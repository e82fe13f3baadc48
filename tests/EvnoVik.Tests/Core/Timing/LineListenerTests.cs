/*
 * Starts the distance meter listening for UDP on a free port and sends it one ASCII line. It then
 * polls Status until the distance shows, and 16.294 m appears as "16.29 m".
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvnoVik.Desktop.Core.Results;
using EvnoVik.Desktop.Core.Timing;

namespace EvnoVik.Tests.Core.Timing;

public class LineListenerTests
{
    [Fact]
    public async Task A_distance_sent_over_udp_reaches_the_distance_meter()
    {
        int port;
        // A UDP socket on port 0 gets a free port, and disposing it frees that port for the meter.
        using (var probe = new UdpClient(0)) port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        using var devices = new MeasureDevicesViewModel(() => null, new TimingSettings { EdmSource = "udp", EdmPort = port.ToString() });
        devices.Distance.Start();

        using var sender = new UdpClient();
        await sender.SendAsync(Encoding.ASCII.GetBytes("D 16.294 m\r\n"), "127.0.0.1", port);
        // Polls up to 50 times at 100 ms, so it waits at most about five seconds.
        for (var i = 0; i < 50 && !devices.Distance.Status.StartsWith("16.29 m"); i++) await Task.Delay(100);

        Assert.StartsWith("16.29 m", devices.Distance.Status);
    }
}
