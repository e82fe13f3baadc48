using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EvnoVik.Desktop.Core.Timing;

/// <summary>Listens to the tablo's own output and tells what the timepiece shows.</summary>
/// <remarks>
/// The output is read from a serial port, a UDP port or a TCP port. Omega output on the serial
/// port has its own decoder; everything else is read as a running time.
/// </remarks>
public sealed class TeleTimingListener : IDisposable
{
    /// <summary>Where the output of the tablo can be read from, as code and display name.</summary>
    public static readonly (string Code, string Name)[] Sources =
        [
            ("off", "Väljas"),
            ("scoreboard-serial", "Tablooväljund, jooksev aeg (jadaport)"),
            ("omega", "Omega ajavõtuseade (jadaport)"),
            ("scoreboard-udp", "Tablooväljund, jooksev aeg (võrk, UDP)"),
            ("scoreboard-tcp", "Tablooväljund, jooksev aeg (võrk, TCP)")
        ];

    private readonly OmegaParser _omega = new();
    private readonly RunningTimeParser _running = new();
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Serial events, the UDP loop and each TCP client call Take on their own threads; _gate keeps
    /// the stateful parsers to one caller at a time.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>The ends of a block of the tablo's output.</summary>
    private static readonly char[] Ends = ['\r', '\n', '\x02', '\x03', '\x04', '\x17'];

    /// <summary>Output after the last end mark, kept until the rest of its block arrives.</summary>
    private string _tail = string.Empty;

    private SerialPort? _serial;
    private UdpClient? _udp;
    private TcpListener? _tcp;
    private Timer? _timer;

    /// <summary>Raised whenever the tablo says something of interest.</summary>
    public event Action<TimingSignal>? Signal;

    /// <summary>Raised when reading from the network fails, so the office can see why nothing arrives.</summary>
    public event Action<string>? Problem;

    /// <summary>Opens the port the tablo's output is read from.</summary>
    public void Start(string source, string where)
    {
        // Any other code, "off" included, opens nothing and starts no timer. "omega" reads the
        // serial port through the Omega decoder.
        switch (source)
        {
            case "omega" or "scoreboard-serial":
                // An empty port name falls back to COM1 at 9600 baud, 8N1. Latin1 maps each byte
                // to one char, so control characters reach the decoders unchanged.
                _serial = new SerialPort(where.Trim().Length > 0 ? where.Trim() : "COM1", 9600, Parity.None, 8, StopBits.One)
                {
                    Encoding = Encoding.Latin1
                };
                _serial.DataReceived += (_, _) => Take(_serial.ReadExisting(), source == "omega");
                _serial.Open();
                break;

            case "scoreboard-udp":
                _udp = new UdpClient(Port(where));
                // The loop runs unawaited; its failures arrive only through Problem.
                Task.Run(ReadUdpAsync);
                break;

            case "scoreboard-tcp":
                // Listens on every interface; any number of clients may connect, and all feed the
                // same parser.
                _tcp = new TcpListener(IPAddress.Any, Port(where));
                _tcp.Start();
                Task.Run(AcceptTcpAsync);
                break;

            default:
                return;
        }

        // A run is over when the time stays still, so look for that regularly.
        _timer = new Timer(_ => { lock (_gate) Emit(_running.Check(DateTimeOffset.UtcNow)); }, null, 500, 500);
    }

    private static int Port(string where)
    {
        // Accepts 1 to 65535 only; anything else throws FormatException.
        return int.TryParse(where.Trim(), out int port) && port is > 0 and < 65536
            ? port
            : throw new FormatException("The network port is a number, for example 5000.");
    }

    /// <summary>Feeds the output the tablo has sent, from wherever it came.</summary>
    public void Take(string text, bool omega)
    {
        lock (_gate)
        {
            // Omega text goes in unsplit, since its decoder needs the SOH, STX and EOT marks the
            // split would remove.
            if (omega)
            {
                Emit(_omega.Feed(text));
                return;
            }

            // The tablo ends every block of output with a carriage return or an end of text; what
            // follows the last end is a block cut across two reads, and waits for its rest.
            text = _tail + text;
            int end = text.LastIndexOfAny(Ends) + 1;
            _tail = text[end..];
            foreach (string block in text[..end].Split(Ends, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each block is read alone with the same time stamp.
                Emit(_running.Feed(block, DateTimeOffset.UtcNow));
            }
        }
    }

    private void Emit(IEnumerable<TimingSignal> signals)
    {
        foreach (TimingSignal signal in signals)
        {
            // Handlers run while _gate is held, on the reading thread or the timer thread.
            Signal?.Invoke(signal);
        }
    }

    private async Task ReadUdpAsync()
    {
        while (!_stop.IsCancellationRequested && _udp is { } client)
        {
            try
            {
                UdpReceiveResult message = await client.ReceiveAsync(_stop.Token);
                Take(Encoding.Latin1.GetString(message.Buffer), omega: false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception exception) when (exception is SocketException or ObjectDisposedException)
            {
                // Any socket failure ends this loop; no further receive is tried.
                Problem?.Invoke(exception.Message);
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
                Problem?.Invoke(exception.Message);
                break;
            }

            // Each client is read on its own task, so one open connection does not stop others
            // being accepted.
            _ = Task.Run(() => ReadTcpAsync(client));
        }
    }

    private async Task ReadTcpAsync(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            byte[] buffer = new byte[4096];
            try
            {
                int read;
                // A read of 0 means the client closed; the client is then disposed.
                while ((read = await stream.ReadAsync(buffer, _stop.Token)) > 0)
                {
                    Take(Encoding.Latin1.GetString(buffer, 0, read), omega: false);
                }
            }
            catch (Exception exception) when (exception is IOException or OperationCanceledException or ObjectDisposedException)
            {
            }
        }
    }

    public void Dispose()
    {
        // Cancelling first lets the loops end through cancellation; one that meets a disposed UDP
        // socket instead reports it through Problem.
        _stop.Cancel();
        _timer?.Dispose();
        // A failing Close is ignored so the other resources are still released.
        try { _serial?.Close(); } catch (IOException) { }
        _serial?.Dispose();
        _udp?.Dispose();
        _tcp?.Stop();
    }
}
