using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Desktop.Core.Timing;

/// <summary>Listens to a measuring device - the distance meter or the wind gauge - and hands on what it says line by line.</summary>
/// <remarks>
/// The device is read from a serial port, a UDP port or a TCP port. A line ends at a carriage
/// return or a line feed; a UDP message also ends its line.
/// </remarks>
public sealed class LineListener : IDisposable
{
    /// <summary>Where a device can be read from, as the key kept in the settings and the text shown.</summary>
    public static (string Key, string Text)[] Sources =>
        [
            ("off", Loc.T("off")),
            ("serial", Loc.T("Serial port")),
            ("udp", Loc.T("Network, UDP")),
            ("tcp", Loc.T("Network, TCP")),
        ];

    private readonly CancellationTokenSource _stop = new();
    private SerialPort? _serial;
    private UdpClient? _udp;
    private TcpListener? _tcp;

    /// <summary>Raised once for every whole line that is not blank, trimmed, on the reading thread.</summary>
    public event Action<string>? Line;

    /// <summary>Raised when reading from the network fails, so the desk can see why nothing arrives.</summary>
    public event Action<string>? Problem;

    /// <summary>Opens the port the device is read from; "off" or an unknown source opens nothing.</summary>
    public void Start(string source, string where)
    {
        switch (source)
        {
            case "serial":
                // An empty port name falls back to COM1 at 9600 baud, 8N1, as for the tablo.
                var pending = new StringBuilder();
                _serial = new SerialPort(where.Trim().Length > 0 ? where.Trim() : "COM1", 9600, Parity.None, 8, StopBits.One)
                {
                    Encoding = Encoding.Latin1
                };
                _serial.DataReceived += (_, _) => Take(_serial.ReadExisting(), pending);
                _serial.Open();
                break;

            case "udp":
                _udp = new UdpClient(Port(where));
                Task.Run(ReadUdpAsync);
                break;

            case "tcp":
                _tcp = new TcpListener(IPAddress.Any, Port(where));
                _tcp.Start();
                Task.Run(AcceptTcpAsync);
                break;
        }
    }

    private static int Port(string where) =>
        int.TryParse(where.Trim(), out int port) && port is > 0 and < 65536
            ? port
            : throw new FormatException(Loc.T("The network port is a number, for example 5000."));

    /// <summary>Adds the text to what is pending and raises every line it completes.</summary>
    private void Take(string text, StringBuilder pending)
    {
        foreach (char c in text)
        {
            if (c is not ('\r' or '\n')) { pending.Append(c); continue; }
            // Blank lines, such as the second half of CR LF, are not raised.
            if (pending.ToString().Trim() is { Length: > 0 } line) Line?.Invoke(line);
            pending.Clear();
        }
    }

    private async Task ReadUdpAsync()
    {
        while (!_stop.IsCancellationRequested && _udp is { } client)
        {
            try
            {
                UdpReceiveResult message = await client.ReceiveAsync(_stop.Token);
                Take(Encoding.Latin1.GetString(message.Buffer) + "\n", new StringBuilder());
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception exception) when (exception is SocketException or ObjectDisposedException)
            {
                Problem?.Invoke(Loc.F("The device cannot be read: {0}", exception.Message));
                break;
            }
        }
    }

    private async Task AcceptTcpAsync()
    {
        while (!_stop.IsCancellationRequested && _tcp is { } listener)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(_stop.Token);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception exception) when (exception is SocketException or ObjectDisposedException)
            {
                Problem?.Invoke(Loc.F("The device cannot be read: {0}", exception.Message));
                break;
            }

            _ = Task.Run(() => ReadTcpAsync(client));
        }
    }

    private async Task ReadTcpAsync(TcpClient client)
    {
        using (client)
        {
            // Each connection keeps its own unfinished line.
            var pending = new StringBuilder();
            byte[] buffer = new byte[4096];
            try
            {
                int read;
                while ((read = await client.GetStream().ReadAsync(buffer, _stop.Token)) > 0)
                {
                    Take(Encoding.Latin1.GetString(buffer, 0, read), pending);
                }
            }
            catch (Exception exception) when (exception is IOException or OperationCanceledException or ObjectDisposedException)
            {
            }
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        try { _serial?.Close(); } catch (IOException) { }
        _serial?.Dispose();
        _udp?.Dispose();
        _tcp?.Stop();
    }
}
