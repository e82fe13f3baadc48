// Stand-in for the results server (not part of this product): the screen clocks, the FinishLynx and VeriLynx start lists, take-off pictures.
using EvnoVik.Desktop.Core.Timing;
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Competitions;
using EvnoVik.Domain.Events;

namespace EvnoVik.Stubs;

public static class TimingEndpoints
{
    public static void MapTiming(this WebApplication app)
    {
        // The clock of a screen channel follows the timing console: start and sync set when it
        // started, stop holds the final reading, wind goes beside it, a false start clears it.
        app.MapPost("api/competitions/{c:guid}/tele/{channel}/clock/{command}", (Guid c, string channel, string command, string? elapsedMs, string? wind, State state) =>
        {
            lock (state.Gate)
            {
                _ = state.Competitions[c];
                var tele = state.TeleStates.FirstOrDefault(x => x.CompetitionId == c && x.Channel == channel);
                if (tele is null) state.TeleStates.Add(tele = new TeleState(Guid.NewGuid(), c, channel));
                var now = DateTimeOffset.UtcNow;
                long? elapsed = long.TryParse(elapsedMs, out var ms) ? ms : null;
                var reading = string.IsNullOrWhiteSpace(wind) ? null : wind.Trim();
                var cue = tele.Cue ?? string.Empty;
                switch (command)
                {
                    case "start" or "sync":
                        tele.Set(cue, tele.OnAir, true, now.AddMilliseconds(-(elapsed ?? 0)), null, null);
                        break;
                    case "stop":
                        var final = elapsed ?? (tele.ClockStartedAt is { } started ? (long)(now - started).TotalMilliseconds : tele.ClockStoppedMs);
                        tele.Set(cue, tele.OnAir, true, null, final, tele.ClockWind);
                        break;
                    case "wind":
                        tele.Set(cue, tele.OnAir, tele.ClockVisible, tele.ClockStartedAt, tele.ClockStoppedMs, reading);
                        break;
                    case "falsestart":
                        tele.Set(cue, tele.OnAir, true, null, null, null);
                        break;
                    default:
                        throw new KeyNotFoundException($"There is no clock command {command}.");
                }

                state.Changed("TeleClock", c);
            }

            return Results.NoContent();
        });

        // The files are made from the competition's heats as FinishLynx keeps them: the track heats
        // for FinishLynx, the field flights for VeriLynx; a date keeps the rounds of that day.
        app.MapGet("finishlynx/{c:guid}/{**file}", (Guid c, string file, DateOnly? date, State state) =>
        {
            var (field, name) = file switch
            {
                "lynx.evt" or "lynx.sch" => (false, file),
                "verilynx/lynx.evt" => (true, "lynx.evt"),
                "verilynx/fldlynx.sch" => (true, "lynx.sch"),
                _ => throw new KeyNotFoundException($"There is no file {file}."),
            };
            var folder = Directory.CreateTempSubdirectory("lynx").FullName;
            try
            {
                lock (state.Gate)
                {
                    _ = state.Competitions[c];
                    var heats = state.Heats.Values.Select(h => (Heat: h, Round: state.Rounds[h.RoundId], Event: state.EventOf(h)))
                        .Where(x => x.Event.CompetitionId == c && (date is null || x.Round.ScheduledDate == date)
                            && IsField(state.Definitions[x.Event.EventDefinitionId].DisciplineType) == field)
                        .OrderBy(x => state.LynxNumber(x.Event)).ThenBy(x => x.Round.Number).ThenBy(x => x.Heat.Number);
                    foreach (var (heat, round, ev) in heats)
                    {
                        var athletes = state.RowsOf(heat).Select(row =>
                        {
                            var registration = state.RegistrationOf(row);
                            var athlete = state.Athletes[registration.AthleteId];
                            return new LynxAthlete(Bibs.Shown(registration.Bib), row.Lane, athlete.LastName, athlete.FirstName, state.ClubOf(registration));
                        }).ToList();
                        FinishLynxFormat.WriteFiles(folder, new LynxHeat(state.LynxNumber(ev), round.Number, heat.Number,
                            $"{ev.Name}, {round.Name} {heat.Number}", athletes), DateTimeOffset.UtcNow);
                    }
                }

                var path = Path.Combine(folder, name);
                return Results.Bytes(File.Exists(path) ? File.ReadAllBytes(path) : [], "text/plain");
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        });

        // A picture is named after its flight, the athlete's bib and the attempt: "E-R-H_bib_attempt.jpg",
        // the numbers as in the start lists; the same name again replaces the picture.
        app.MapPut("api/competitions/{c:guid}/takeoff-images/{fileName}", async (Guid c, string fileName, HttpRequest request, State state) =>
        {
            using var memory = new MemoryStream();
            await request.Body.CopyToAsync(memory);
            var parts = Path.GetFileNameWithoutExtension(fileName).Split('_');
            var numbers = parts[0].Split('-').Select(x => int.TryParse(x, out var n) ? n : 0).ToArray();
            if (numbers.Length != 3) throw new KeyNotFoundException($"The picture {fileName} names no flight.");
            var bib = parts.ElementAtOrDefault(1) ?? string.Empty;
            var attempt = int.TryParse(parts.ElementAtOrDefault(2), out var a) ? a : 0;
            lock (state.Gate)
            {
                var heat = state.HeatByNumbers(c, numbers[0], numbers[1], numbers[2]);
                var row = state.RowsOf(heat).FirstOrDefault(x => Bibs.Shown(state.RegistrationOf(x).Bib) == Bibs.Shown(bib));
                var now = DateTimeOffset.UtcNow;
                if (state.TakeoffImages.FirstOrDefault(x => x.HeatId == heat.Id && x.FileName == fileName) is { } image) image.Replace(memory.ToArray(), now);
                else state.TakeoffImages.Add(new TakeoffImage(Guid.NewGuid(), heat.Id, row?.Id, bib, attempt, fileName, memory.ToArray(), now));
                state.Changed("TakeoffImage", heat);
            }

            return Results.NoContent();
        });
    }

    private static bool IsField(DisciplineType type) => type is DisciplineType.HorizontalJump or DisciplineType.VerticalJump or DisciplineType.Throw;
}
