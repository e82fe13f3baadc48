// The Core against the results server stand-in (start it first, see the README): sign in, open the
// first heat of the 100 m as a desk does, start it, enter two times and print the rows with their ranks.
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Results;

var server = args.FirstOrDefault() ?? "http://127.0.0.1:5080";
var api = new EvnoVikApiClient(new HttpClient { BaseAddress = ServerAddress.Parse(server) });
var session = await api.LoginAsync("secretary", "pw-secretary");
var competition = (await api.GetCompetitionsAsync()).First(c => c.State == CompetitionState.Running);
var heat = (await api.GetEventsAsync(competition.Id)).First(e => e.Code == "100M").Heats[0];

var view = new TrackHeatViewModel(api, heat.HeatId, "100 m", Console.WriteLine, session);
await view.LoadAsync();
if (view.StartCommand.CanExecute(null)) await view.StartCommand.ExecuteAsync();
foreach (var (row, time) in view.Rows.Zip(new[] { "10.61", "10.53" }))
{
    row.TimeText = time;
    await row.SubmitCommand.ExecuteAsync();
}
await view.LoadAsync();
foreach (var row in view.Rows.OrderBy(r => r.Rank ?? int.MaxValue))
    Console.WriteLine($"{row.RankText,2} {row.BibText,4} {row.Name,-16} {row.TimeText}");
