/*
 * Drives the CIS page's big board through each of its layouts against the shared test server. The
 * board's open and close events are logged, then the board is switched between live, summary,
 * top-three, own-text and blank, checking what each one shows.
 */
namespace EvnoVik.Tests.Cis;

/// <summary>The big board the CIS page drives, on "CIS Day".</summary>
[Collection(ServerCollection.Name)]
public class BigBoardTests(ServerFixture server)
{
    [Fact]
    public async Task The_board_opens_and_closes_on_its_monitor_and_shows_live_summary_top_three_own_text_and_blank()
    {
        var vm = await CisPageTests.OpenAsync(server);
        using var board = vm.Board;
        var asked = new List<string>();
        // The handler reads board.Monitor when the event fires, so the log records the monitor
        // chosen at open time, here the second entry.
        board.OpenRequested += (_, _) => asked.Add("open " + board.Monitor);
        board.CloseRequested += (_, _) => asked.Add("close");
        board.Monitors.Add("1: 1920x1080");
        board.Monitors.Add("2: 1280x720");
        board.Monitor = board.Monitors[1];
        board.OpenCommand.Execute(null);
        board.CloseCommand.Execute(null);
        Assert.Equal(["open 2: 1280x720", "close"], asked);

        // Live: the pole vault, the round the page follows.
        await vm.BoardLiveCommand.ExecuteAsync();
        Assert.Equal(("live", "The event running now: Pole vault women", "Bar 3.40"), (board.Layout, board.Shown, board.LiveDetail));
        Assert.Equal(("208", "205", "208"), (board.Last?.Bib, board.Now?.Bib, board.Next?.Bib));
        Assert.Equal(["1 208", "2 205"], board.Lines.Select(l => $"{l.Place} {l.Bib}"));

        // The summary of the two 60 m heats fits one page.
        await vm.ChooseAsync(vm.Timetable[0]);
        await vm.BoardSummaryCommand.ExecuteAsync();
        Assert.Equal(("summary", "Summary of all heats (provisional)", ""), (board.Layout, board.Subtitle, board.PageText));
        // Only the first five lines are checked; they follow the ranking over both heats, so bibs
        // from the two heats interleave.
        Assert.Equal(["202", "204", "201", "206", "203"], board.Lines.Take(5).Select(l => l.Bib));

        await vm.BoardTopThreeCommand.ExecuteAsync();
        Assert.Equal(("top3", "Victory ceremony"), (board.Layout, board.Subtitle));
        // The podium is in ceremony order, second, first, third, so place 1 sits in the middle of
        // the list.
        Assert.Equal(["2 Tiina Tamm 7.51", "1 Mari Mägi 7.45", "3 Liis Lill 7.62"], board.Podium.Select(m => $"{m.Place} {m.Name} {m.Result}"));

        // Line1 is set before TextCommand runs, and the text layout shows it as entered.
        board.Line1 = "Welcome";
        board.TextCommand.Execute(null);
        Assert.Equal(("text", "Own text", "Welcome"), (board.Layout, board.Shown, board.Line1));
        board.BlankCommand.Execute(null);
        Assert.Equal(("blank", "Blank"), (board.Layout, board.Shown));
    }
}
