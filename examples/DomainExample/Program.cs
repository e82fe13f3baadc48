// The Domain in a few lines: rank a 100 m heat, then score a decathlon's 100 m and long jump.
using EvnoVik.Domain.Results.Combined;
using EvnoVik.Domain.Results.Track;

Guid kask = Guid.NewGuid(), mets = Guid.NewGuid(), tamm = Guid.NewGuid();
var names = new Dictionary<Guid, string> { [kask] = "Kask 10.53", [mets] = "Mets 10.61", [tamm] = "Tamm 10.53" };
foreach (var r in new TrackRankingService().RankHeat([new(kask, 10_530, null), new(mets, 10_610, null), new(tamm, 10_530, null)]))
    Console.WriteLine($"{r.Rank}. {names[r.HeatAthleteId]}");

var decathlon = CombinedPresets.Find("Decathlon")!.Parts;
Console.WriteLine($"Decathlon: 100 m 10.53 = {decathlon[0].Formula.Points(10.53, isTrack: true)} points, " +
                  $"long jump 7.35 = {decathlon[1].Formula.Points(7.35, isTrack: false)} points");
