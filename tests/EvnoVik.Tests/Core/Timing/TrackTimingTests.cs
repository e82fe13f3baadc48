/*
 * Checks the timing-file exchange of a track heat through the heat view model: sending the start
 * list out as files, taking in a photo-finish result file by command or by folder watching, and
 * reading reaction times from a semicolon-separated file. Every test gets its own temporary folder
 * from Timing, which holds both the desk's settings file and the exchange folder. The heat view
 * model is opened against the shared test server through TrackHeats.OpenAsync. Results are checked
 * after a fresh open, so what is asserted is what the server kept.
 */
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Timing;
using EvnoVik.Tests.Core.Track;

namespace EvnoVik.Tests.Core.Timing;

[Collection(ServerCollection.Name)]
public class TrackTimingTests(ServerFixture server)
{
    /// <summary>
    /// These bytes are written as the heat's picture file beside the result file, so the import has
    /// a picture to send. The test never reads them back.
    /// </summary>
    private static readonly byte[] Jpeg = [0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0xFF, 0xD9];

    /// <summary>The desk's timing settings in a folder of their own, with FinishLynx sharing it.</summary>
    private static HeatTimingContext Timing(int heat, out string folder)
    {
        // A fresh temporary folder per call keeps one test's files away from another test's import
        // or watcher.
        folder = Directory.CreateTempSubdirectory("lynx").FullName;
        var settings = TimingSettings.Open(Path.Combine(folder, "timing.txt"));
        // Pointing the exchange folder at the settings folder lets one path serve for writing
        // result files and for reading the sent ones.
        settings.LynxFolder = folder;
        // Event 6, round 1 and the heat number make up the file names the tests write, such as
        // 6-1-1.lif for heat 1 or 6-1-2.lif for heat 2.
        return new HeatTimingContext(settings, 6, 1, heat);
    }

    [Fact]
    public async Task The_start_list_goes_to_FinishLynx_as_lynx_evt_and_lynx_sch()
    {
        var timing = Timing(1, out var folder);
        // The copy with event number 1 is what the header line checked below starts with, "1,1,1".
        var (vm, _, _) = await TrackHeats.OpenAsync(server, Seed.Sprint100Heat1, start: false, timing: timing with { EventNumber = 1 });

        await vm.SendToLynxCommand.ExecuteAsync();

        // lynx.evt is read back through FinishLynxFormat.Decode, not as plain text, so the check
        // sees the text the send encoded.
        var start = FinishLynxFormat.Decode(File.ReadAllBytes(Path.Combine(folder, "lynx.evt")));
        Assert.Contains("1,1,1,Heat\r\n,101,3,Kask,Karl,Lõuna SK\r\n,102,4,Mets,Mart,Põhja KJK\r\n", start);
        Assert.EndsWith("1,1,1\r\n", File.ReadAllText(Path.Combine(folder, "lynx.sch")));
    }

    [Fact]
    public async Task A_FinishLynx_result_file_gives_times_places_flags_reactions_wind_and_its_picture()
    {
        var (vm, _, api) = await TrackHeats.OpenAsync(server, Seed.TimingHurdlesHeat1, timing: Timing(1, out var folder));
        // The header line carries event, round, heat, name and the wind +1.3. Each athlete line
        // starts with a place or a status, then the bib and lane. Reaction time is the last field.
        File.WriteAllText(Path.Combine(folder, "6-1-1.lif"), """
            6,1,1,110 m hurdles men,+1.3,m/s
            1,102,4,Mets,Mart,PKJK,13.874,,,0.156
            2,101,3,Kask,Karl,LSK,14.02,,,0.170
            DNS,103,5,Tamm,Jaan,SSK,,,,
            DNF,107,6,Rebane,Rasmus,LSK,,,,0.160
            DQ,108,7,Ots,Oskar,PKJK,,,,
            """);
        File.WriteAllBytes(Path.Combine(folder, "6-1-1.jpg"), Jpeg);

        await vm.ImportLynxCommand.ExecuteAsync();

        var (reloaded, _, _) = await TrackHeats.OpenAsync(server, Seed.TimingHurdlesHeat1);
        // 13.874 comes back as 13.88, so the imported time is rounded up to hundredths, not to the
        // nearest.
        Assert.Equal(("13.88", "1", "0.156"), (reloaded.Row("102").TimeText, reloaded.Row("102").RankText, reloaded.Row("102").ReactionText));
        Assert.Equal(("14.02", "2"), (reloaded.Row("101").TimeText, reloaded.Row("101").RankText));
        Assert.Equal([ParticipationStatus.Dns, ParticipationStatus.Dnf, ParticipationStatus.Dq], new[] { "103", "107", "108" }.Select(b => reloaded.Row(b).Status));
        // The wind of the header line is stored as the heat's wind setting, not per athlete.
        Assert.Equal(1.3m, (await api.GetHeatSettingsAsync(vm.HeatId)).Wind);
        Assert.Contains(Loc.F("Photo finish picture {0} sent.", "6-1-1.jpg"), vm.TimingMessage);
    }

    [Fact]
    public async Task With_AutoLynx_on_a_new_result_file_is_taken_in_by_itself()
    {
        var (vm, _, _) = await TrackHeats.OpenAsync(server, Seed.TimingHurdlesHeat2, timing: Timing(2, out var folder));
        vm.AutoLynx = true;

        // The wind field here is "nwi" rather than a number, and the import must still take the
        // places.
        File.WriteAllText(Path.Combine(folder, "6-1-2.lif"), "6,1,2,110 m hurdles men,nwi,\r\n1,105,4,Lepp,Andres,PKJK,14.1\r\n2,104,3,Saar,Peeter,LSK,14.3\r\n");
        // Until polls for the watcher, since nothing here awaits the import itself.
        await TrackHeats.Until(() => vm.Row("104").Rank is not null);

        // Disposing first stops the watching, so no later file change can alter the rows being
        // checked.
        vm.Dispose();
        Assert.Equal((1, 2), (vm.Row("105").Rank, vm.Row("104").Rank));
    }

    [Fact]
    public async Task Reactime_reaction_times_are_taken_from_the_heats_RIF_file()
    {
        var timing = Timing(2, out var folder);
        timing.Settings.ReactimeFile = Path.Combine(folder, "006_1_02.RIF");
        var (vm, _, _) = await TrackHeats.OpenAsync(server, Seed.TimingHurdlesHeat2, timing: timing);
        // The second value has a leading "s" that the import drops, giving 0.098.
        File.WriteAllText(timing.Settings.ReactimeFile, "Lane;Bib;Reaction\r\n3;104;0.145\r\n5;106;s0.098\r\n");

        await vm.ImportReactionsCommand.ExecuteAsync();

        Assert.Equal(("0.145", "0.098"), (vm.Row("104").ReactionText, vm.Row("106").ReactionText));
    }
}
