using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EvnoVik.Desktop.Core.Timing;

/// <summary>One thing the timepiece says the tablo has seen.</summary>
/// <param name="Kind">What happened.</param>
/// <param name="ElapsedMs">The elapsed time in milliseconds, where there is one.</param>
/// <param name="Wind">The measured reading, signed and one decimal. Only with <see cref="TimingSignalKind.Wind"/>.</param>
public sealed record TimingSignal(TimingSignalKind Kind, long? ElapsedMs = null, string? Wind = null);

/// <summary>Reads the timepiece output on a tablo in Omega mode.</summary>
/// <remarks>
/// Every message runs from SOH to EOT. The mnemonic is the three characters at position 4, and
/// the body follows STX up to the last character:
///
/// <list type="bullet">
/// <item><c>ISV</c> — the run has started; the time is zero.</item>
/// <item><c>ISF</c> — the start was reported as faulty.</item>
/// <item><c>IFV</c> — the finish, with the elapsed time in the body.</item>
/// <item><c>RWM</c> — a measured reading, signed and with one decimal.</item>
/// </list>
/// </remarks>
public sealed class OmegaParser
{
    private const char Soh = '\x01';
    private const char Stx = '\x02';
    private const char Eot = '\x04';

    /// <summary>
    /// Holds an unfinished message between Feed calls.
    /// </summary>
    private readonly StringBuilder _buffer = new();

    /// <summary>Takes some of the text the port has delivered and returns what it said.</summary>
    public IReadOnlyList<TimingSignal> Feed(string chunk)
    {
        _buffer.Append(chunk);
        List<TimingSignal> signals = [];
        while (true)
        {
            string text = _buffer.ToString();
            int start = text.IndexOf(Soh);
            // Text before the first SOH, or text with none, is thrown away.
            if (start < 0)
            {
                _buffer.Clear();
                break;
            }

            int end = text.IndexOf(Eot, start);
            // Keep from SOH onward until the EOT arrives.
            if (end < 0)
            {
                _buffer.Clear().Append(text[start..]);
                break;
            }

            string message = text[start..(end + 1)];
            _buffer.Clear().Append(text[(end + 1)..]);
            // The shortest usable form is SOH, three characters, the mnemonic at 4 to 6, then EOT
            // at 7; shorter messages are dropped.
            if (message.Length < 8)
            {
                continue;
            }

            string mnemonic = message.Substring(4, 3);
            // The body runs from after STX to before EOT; with no STX at position 7 it is empty.
            string body = message.Length > 8 && message[7] == Stx ? message[8..^1] : string.Empty;
            // Unknown mnemonics are skipped.
            switch (mnemonic)
            {
                case "ISV":
                    // The run starts with the time standing at zero.
                    signals.Add(new TimingSignal(TimingSignalKind.Start, ElapsedMs: 0));
                    break;
                case "ISF":
                    signals.Add(new TimingSignal(TimingSignalKind.FalseStart));
                    break;
                case "IFV":
                    // A body holding no time gives no Finish.
                    if (RunningTimeParser.ParseTime(body) is { } finish)
                    {
                        signals.Add(new TimingSignal(TimingSignalKind.Finish, ElapsedMs: finish));
                    }

                    break;
                case "RWM":
                    // Only the first reading in the body is taken.
                    if (WindOf(body) is { } wind)
                    {
                        signals.Add(new TimingSignal(TimingSignalKind.Wind, Wind: wind));
                    }

                    break;
            }
        }

        return signals;
    }

    /// <summary>The first reading in an RWM body, signed and one decimal; <c>null</c> when there is none.</summary>
    public static string? WindOf(string text)
    {
        // A space may follow the sign and a comma may be the point. Only one decimal is read:
        // "1.25" gives "+1.2", "- 2,3" gives "-2.3".
        Match match = Regex.Match(text, @"[+-]?\s*\d+[.,]\d");
        return match.Success
            ? decimal.Parse(match.Value.Replace(" ", string.Empty).Replace(',', '.'), CultureInfo.InvariantCulture).ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture)
            : null;
    }
}

/// <summary>Reads what the tablo displays when it is not in Omega mode.</summary>
/// <remarks>
/// The time is optional minutes, seconds and up to three decimals. A run starts when a time of
/// at most <see cref="StartWithinMs"/> appears, and is over when the time has stayed still for
/// <see cref="StoppedAfter"/>.
/// </remarks>
public sealed class RunningTimeParser
{
    /// <summary>How long the time may stay still before the run is called over.</summary>
    public static readonly TimeSpan StoppedAfter = TimeSpan.FromSeconds(2.5);

    /// <summary>The longest time the first reading may show for a run to start.</summary>
    public const long StartWithinMs = 3000;

    /// <summary>
    /// A time may not touch other digits: "1:02.34" matches, while four decimals or three-digit
    /// seconds give no match.
    /// </summary>
    private static readonly Regex Time = new(@"(?<!\d)(?:(\d{1,2}):)?(\d{1,2})[.,](\d{1,3})(?!\d)");

    private long? _last;
    private DateTimeOffset _lastChange;
    private bool _running;

    /// <summary>Takes one reading, which may start, continue or end the run.</summary>
    public IReadOnlyList<TimingSignal> Feed(string line, DateTimeOffset now)
    {
        List<TimingSignal> signals = [];
        // When a line shows several times, the last one is used.
        Match? match = Time.Matches(line).LastOrDefault();
        if (match == null || ParseTime(match.Value) is not { } value)
        {
            return signals;
        }

        // An unchanged time keeps the old change time, so standing still can be detected.
        if (_last == value)
        {
            return Check(now);
        }

        long? last = _last;
        _last = value;
        _lastChange = now;
        // Only a reading above 0 and at most 3000 ms starts a run; larger first readings are
        // remembered but say nothing.
        if (!_running && value > 0 && value <= StartWithinMs)
        {
            // The first small reading after a standstill: the run has begun.
            _running = true;
            signals.Add(new TimingSignal(TimingSignalKind.Start, ElapsedMs: value));
        }
        else
        {
            // While running, a drop to a smaller non-zero time is a reset; the run stays on.
            if (_running && last is { } previous && value < previous && value > 0)
            {
                // The time went back: a new run has started.
                signals.Add(new TimingSignal(TimingSignalKind.Start, ElapsedMs: value));
            }
            else if (_running)
            {
                signals.Add(new TimingSignal(TimingSignalKind.Running, ElapsedMs: value));
            }
        }

        return signals;
    }

    /// <summary>Looks for a run that has ended by the timepiece standing still.</summary>
    public IReadOnlyList<TimingSignal> Check(DateTimeOffset now)
    {
        // Polled every 500 ms against 2.5 s, a finish comes 2.5 to 3 s after the last change,
        // carrying the still time. A later new reading of at most 3000 ms starts a run again.
        if (_running && _last is { } value && now - _lastChange >= StoppedAfter)
        {
            _running = false;
            return [new TimingSignal(TimingSignalKind.Finish, ElapsedMs: value)];
        }

        return [];
    }

    /// <summary>Turns a reading of the tablo into milliseconds; <c>null</c> when it holds no time.</summary>
    public static long? ParseTime(string text)
    {
        Match match = Time.Match(text.Trim());
        if (!match.Success)
        {
            return null;
        }

        int minutes = match.Groups[1].Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
        int seconds = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
        // Decimals are padded on the right: "12.3" gives 300, "12.34" gives 340.
        int milliseconds = int.Parse(match.Groups[3].Value.PadRight(3, '0')[..3], CultureInfo.InvariantCulture);
        // "1:02.34" gives (60 + 2) × 1000 + 340 = 62340. Seconds are not capped, so "1:75.0" gives
        // 135000.
        return ((minutes * 60L) + seconds) * 1000 + milliseconds;
    }
}
