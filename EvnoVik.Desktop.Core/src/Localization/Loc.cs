/*
 * Holds one app-wide interface language and turns English interface text into Estonian through a
 * table keyed by the English text itself. Screens call T for plain strings and F for format
 * strings, and both go through the shared Instance, whose Translate looks in the table only while
 * Language is Estonian. SetLanguage is the one place that changes the language: it raises change
 * notifications for Language, Revision and IsEstonian, and it saves the code to a file once
 * UseStore has named one. UseStore is meant to run at start: it reads the saved code, or falls
 * back to a default, and only turns saving on after that load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using EvnoVik.Desktop.Core.Mvvm;

namespace EvnoVik.Desktop.Core.Localization;

/// <summary>
/// The interface language: English or Estonian. English is what the code says;
/// Estonian is filled in per string in <see cref="Et"/>: a string missing there
/// shows in English, so a screen never shows a missing string or a broken one.
/// </summary>
public sealed class Loc : ObservableObject
{
    /// <summary>
    /// The two codes are also the exact file contents SetLanguage writes. Comparisons against them
    /// are ordinal and case-sensitive.
    /// </summary>
    public const string English = "en";
    /// <summary>
    /// Translate, IsEstonian and SetLanguage all compare against this value, and it is the default
    /// firstStartLanguage of UseStore. UseStore trims the file contents before handing them on, so
    /// a saved "et" followed by a newline still matches. SetLanguage itself does no trimming, so
    /// SetLanguage(" et") selects English.
    /// </summary>
    public const string Estonian = "et";

    /// <summary>
    /// This static initializer runs before the one for Et, which sits lower in the class, so the
    /// constructor must not translate anything or it would find Et still null. T and F always go
    /// through this one instance, so every screen shows the same language.
    /// </summary>
    public static Loc Instance { get; } = new();
    /// <summary>
    /// Starts in English. Until UseStore or SetLanguage runs, T returns the English text unchanged,
    /// even though UseStore defaults to Estonian.
    /// </summary>
    private string _language = English;
    /// <summary>
    /// This is the backing field of Revision and starts at zero. It only goes up when the language
    /// actually changes, so it counts the real switches made in this run. Example: a UseStore load
    /// that reads "et" raises it to 1, and a later switch back to English raises it to 2. Choosing
    /// English again after that leaves it at 2.
    /// </summary>
    private int _revision;
    /// <summary>
    /// Null while nothing should be saved: before the first UseStore and during its own load.
    /// SetLanguage writes the file only when this is set.
    /// </summary>
    private string? _storePath;

    /// <summary>
    /// Only SetLanguage changes it, which keeps Revision and IsEstonian in step with it.
    /// </summary>
    public string Language { get => _language; private set => Set(ref _language, value); }

    /// <summary>Bumped on every language change: bindings and code that need other
    /// than ever-observable strings refresh on it.</summary>
    public int Revision { get => _revision; private set => Set(ref _revision, value); }
    /// <summary>
    /// Language can only hold English or Estonian, because SetLanguage maps every other input to
    /// English. So false here always means English. The value is worked out on each read and stores
    /// nothing of its own, which is why SetLanguage has to raise its change notification by hand.
    /// </summary>
    public bool IsEstonian => Language == Estonian;

    /// <summary>
    /// The English text itself is the key and is matched ordinally. Case, punctuation and trailing
    /// spaces must match an Et key exactly, as in "Heat: ", or the English text shows. T does not
    /// format, so a text with placeholders goes through F.
    /// </summary>
    public static string T(string english) => Instance.Translate(english);
    /// <summary>
    /// Translates the format before filling it in, so callers pass the unfilled English format; a
    /// string formatted first would not be found in Et. Both languages are filled with the
    /// invariant culture, so 1.5 prints as "1.5" in Estonian too. Example: F("Leg {0}", 2) gives
    /// "Leg 2" in English and "2. etapp" in Estonian. string.Format throws FormatException if a
    /// translation refers to a placeholder index beyond the arguments passed or has a lone brace. A
    /// translation may leave a placeholder out or move it.
    /// </summary>
    public static string F(string englishFormat, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, T(englishFormat), args);

    /// <summary>
    /// Et is consulted only in Estonian; in English the argument comes back as it is. A key written
    /// twice in Et keeps its later value, because the initializer assigns through the indexer and
    /// raises no error for repeats. In Estonian a null argument throws from the dictionary lookup.
    /// </summary>
    public string Translate(string english) =>
        Language == Estonian && Et.TryGetValue(english, out var et) ? et : english;

    /// <summary>
    /// Normalizes the code, skips a call that changes nothing, updates the properties, then saves.
    /// Nothing is raised or written when the language stays the same.
    /// </summary>
    public void SetLanguage(string code)
    {
        // Only the exact code "et" selects Estonian. Anything else, including null, an unknown
        // code or different letter case, selects English.
        var next = code == Estonian ? Estonian : English;
        // Returning here means choosing the current language again raises no change and does not
        // rewrite the file.
        if (next == Language) return;
        // Language is set before Revision is bumped, so handlers refreshing on Revision already
        // get the new texts from T.
        Language = next;
        // Only the fact that the value differs from the last one matters; the number itself
        // carries no meaning.
        Revision++;
        // IsEstonian is computed from Language and has no setter to raise its own notification.
        OnPropertyChanged(nameof(IsEstonian));
        // The in-memory change above stands even if saving fails. IO and access errors are
        // swallowed below, so only the next start loses the choice.
        if (_storePath is not null)
            try
            {
                // Creates the folder on the first save on a new machine; this does nothing when
                // the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(_storePath)!);
                // Overwrites the whole file with just the two-letter code, which is what UseStore
                // reads back.
                File.WriteAllText(_storePath, next);  // remembered for the next start
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
    }

    /// <summary>Remember the choice in this file from now on. A first start, with no
    /// file yet, takes <paramref name="firstStartLanguage"/> without writing it down.</summary>
    public void UseStore(string path, string firstStartLanguage = Estonian)
    {
        // Clearing this first also matters when UseStore is called a second time. The old path
        // would still be set during the SetLanguage call below, so the language just read from the
        // new file would be written into the previous file. Example: after UseStore("a") has run,
        // UseStore("b") with "et" in b and English current would otherwise overwrite a with "et".
        _storePath = null;  // the load below is not itself a choice worth remembering
        // Used when there is no file yet, or when reading it fails with an IOException.
        var code = firstStartLanguage;
        // Trim drops a trailing newline or spaces added by hand. A file with any content other
        // than "et" gives English, not firstStartLanguage.
        try { if (File.Exists(path)) code = File.ReadAllText(path).Trim(); }
        catch (IOException) { }
        // Runs while _storePath is null, so nothing is written. A first start therefore leaves no
        // file and keeps taking firstStartLanguage until someone chooses a language. This also overrides
        // any language set before UseStore was called.
        SetLanguage(code);
        // Set only after the load, so from now on every change through SetLanguage is saved here.
        // Calling UseStore again loads from the new path and saves there instead.
        _storePath = path;
    }

    /// <summary>The Estonian interface strings of the programs.</summary>
    private static readonly Dictionary<string, string> Et = new(StringComparer.Ordinal)
    {
        ["Heat: "] = "Jooks: ",
        ["Flight: "] = "Grupp: ",
        ["Start flight"] = "Alusta võistlust",
        ["Close flight"] = "Sulge grupp",
        ["Schedule"] = "Ajakava",
        ["Results: "] = "Tulemused: ",
        ["Start heat"] = "Alusta jooksu",
        ["Close heat"] = "Sulge jooks",
        ["Mark checked"] = "Märgi kontrollituks",
        ["Mark official"] = "Märgi ametlikuks",
        ["Senior referee:"] = "Vanemkohtunik:",
        ["Secretary:"] = "Sekretär:",
        ["Wind (m/s):"] = "Tuul (m/s):",
        ["For the whole heat, e.g. 1.2 or -0.4"] = "Kogu jooksu kohta, nt 1.2 või -0.4",
        ["Hand-timed"] = "Käsiaeg",
        ["Times are rounded up to the tenth"] = "Ajad ümardatakse üles kümnendikuni",
        ["Save heat settings"] = "Salvesta jooksu seaded",
        ["Remarks"] = "Märkused",
        ["Add, change or delete results; close the heat again afterwards"] = "Tulemuste lisamine, muutmine ja kustutamine; sulge jooks hiljem uuesti",
        ["Open for corrections"] = "Ava parandamiseks",
        ["Undo"] = "Võta tagasi",
        ["Delete the last attempt of the athlete"] = "Kustuta sportlase viimane katse",
        ["Delete attempt"] = "Kustuta katse",
        ["Delete the time"] = "Kustuta aeg",
        ["False start: disqualified by TR16.8"] = "Valestart: kõrvaldatud reegli TR16.8 järgi",
        ["{0}: reaction time {1:0.000} s is under 0.100 s - a false start?"] = "{0}: reaktsiooniaeg {1:0.000} s on alla 0,100 s - valestart?",
        ["Send all to FinishLynx"] = "Saada kõik fotofinishisse",
        ["The start lists of the whole competition were written to the FinishLynx folder."] = "Kogu võistluse stardinimekirjad kirjutati FinishLynxi kausta.",
        ["Writes the start lists of all races (lynx.evt) and their order (lynx.sch) into the FinishLynx folder"] = "Kirjutab kõigi jooksude stardinimekirjad (lynx.evt) ja järjekorra (lynx.sch) FinishLynxi kausta",
        ["General remarks about the results (saved with the heat settings)"] = "Üldised märkused tulemuste kohta (salvestatakse jooksu seadetega)",
        ["Yellow card: what for"] = "Kollane kaart: mille eest",
        ["Yellow card for unsporting behaviour (the reason is in the box)"] = "Kollane kaart ebasportliku käitumise eest (põhjus on kastis)",
        ["Yellow card given."] = "Kollane kaart antud.",
        ["Lane"] = "Rada",
        ["Bib"] = "Nr",
        ["Athlete"] = "Sportlane",
        ["Club"] = "Klubi",
        ["Time (Enter to save)"] = "Aeg (Enter salvestab)",
        ["Finish"] = "Finiš",
        ["Wind"] = "Tuul",
        ["Place"] = "Koht",
        ["Status"] = "Märge",
        ["Set status"] = "Märgi",
        ["Reason or rule (for DQ, e.g. TR16.8)"] = "Põhjus või reegel (DQ puhul nt TR16.8)",
        ["Did not start"] = "Ei startinud",
        ["Did not finish (running)"] = "Ei lõpetanud (jooks)",
        ["Disqualified (type the rule first)"] = "Diskvalifitseeritud (kirjuta esmalt reegel)",
        ["Did not enter (call room)"] = "Ei ilmunud kogunemiskohta",
        ["Out of competition (toggle)"] = "Väljaspool arvestust (lüliti)",
        ["Active"] = "Aktiivne",
        ["Attempts"] = "Katsed",
        ["Best"] = "Parim",
        ["Att. #"] = "Katse nr",
        ["Distance (Enter)"] = "Tulemus (Enter)",
        ["Record"] = "Kirjuta",
        ["Foul"] = "Viga",
        ["Pass"] = "Vahele",
        ["Retired from competition"] = "Katkestas võistluse",
        ["Bar height:"] = "Lati kõrgus:",
        ["Metres, e.g. 2.05 (O/X/- are recorded at this height)"] = "Meetrites, nt 2.05 (O/X/- kirjutatakse sellele kõrgusele)",
        ["▼ Lower"] = "▼ Alla",
        ["Bar down by the step"] = "Latt alla sammu võrra",
        ["▲ Raise"] = "▲ Üles",
        ["Bar up by the step"] = "Latt üles sammu võrra",
        ["step (cm):"] = "samm (cm):",
        ["Jump-off start (m):"] = "Kordushüppe algus (m):",
        ["Start jump-off"] = "Alusta kordushüpet",
        ["Attempts (O cleared, X failed, - passed)"] = "Katsed (O ületas, X ebaõnnestus, - jättis vahele)",
        ["Record at bar height"] = "Kirjuta lati kõrgusele",
        ["Cleared"] = "Ületas",
        ["Failed"] = "Ebaõnnestus",
        ["Jump-off"] = "Kordushüpe",
        ["Add round:"] = "Lisa voor:",
        ["Name (Semifinal, Final ...)"] = "Nimi (Poolfinaal, Finaal ...)",
        ["heats"] = "jooksu",
        ["Q by place"] = "Q koha järgi",
        ["How many go on from each heat by place"] = "Mitu pääseb igast jooksust koha järgi edasi",
        ["q by time"] = "q aja järgi",
        ["How many more go on by time or mark"] = "Mitu pääseb lisaks aja või tulemuse järgi",
        ["standard (m)"] = "norm (m)",
        ["Field events: a mark that sends an athlete on at once"] = "Hüpped ja heited: tulemus, millega sportlane pääseb kohe edasi",
        ["Add round"] = "Lisa voor",
        ["Make next round"] = "Loo järgmine voor",
        ["False start - a warning (combined events: one per race, TR 39.8.3). The next false start in this race disqualifies."] = "Valestart - hoiatus (mitmevõistlus: üks jooksu kohta, TR 39.8.3). Järgmine valestart selles jooksus kõrvaldab.",
        ["False start: disqualified by TR16.8 (combined events: the first one of the race is a warning, TR 39.8.3)"] = "Valestart: kõrvaldatakse TR16.8 järgi (mitmevõistlus: jooksu esimene on hoiatus, TR 39.8.3)",
        ["Red card: excluded from the competition (WA TR 7.1, 7.3)"] = "Punane kaart: kõrvaldatakse võistluselt (WA TR 7.1, 7.3)",
        ["Red card given."] = "Punane kaart antud.",
        ["P: competing under protest (WA TR 8.5) - on/off"] = "P: võistleb protesti all (WA TR 8.5) - sisse/välja",
        ["L: lane infringement, not disqualified (WA TR 17.3.3, 17.3.4) - on/off"] = "L: rajarikkumine, mis ei kõrvalda (WA TR 17.3.3, 17.3.4) - sisse/välja",
        ["on"] = "sees",
        ["off"] = "väljas",
        ["Draw by the rules"] = "Loosi reeglite järgi",
        ["Lanes by the WA tables (TR 20.4.4): the best of the round before in the middle lanes (straight, 200 m and 400/800 m each have their own table); first round, races over 800 m, jumps and throws: drawn by lot (TR 20.4, 25.5)."] = "Rajad WA tabelite järgi (TR 20.4.4): eelmise vooru paremad keskmistele radadele (sirgel, 200 m ja 400/800 m jooksul oma tabel); esimeses voorus, üle 800 m, hüpetes ja heidetes loositakse (TR 20.4, 25.5).",
        ["Reload"] = "Lae uuesti",
        ["Back to heats"] = "Tagasi jooksude juurde",
        ["Goes on"] = "Pääseb",
        ["Heat"] = "Jooks",
        ["Flight"] = "Grupp",
        ["Result"] = "Tulemus",
        ["Mark"] = "Märk",
        ["Add by hand"] = "Lisa käsitsi",
        ["qR referee, qJ jury, qD draw: for an athlete who did not qualify by the rules"] = "qR kohtunik, qJ žürii, qD liisk: sportlasele, kes reeglite järgi edasi ei pääsenud",
        ["Server:"] = "Server:",
        ["User:"] = "Kasutaja:",
        ["Password:"] = "Parool:",
        ["Connect"] = "Ühenda",
        ["Connected: {0} @ {1}"] = "Ühendatud: {0} @ {1}",
        ["Change connection"] = "Muuda ühendust",
        ["{0} start list(s) kept on this computer: they open without a connection too."] = "{0} stardinimekirja on selles arvutis olemas: need avanevad ka ilma ühenduseta.",
        ["Shows the server, the user and the password again."] = "Näitab uuesti serveri, kasutaja ja parooli.",
        ["Refresh"] = "Värskenda",
        ["Send now"] = "Saada kohe",
        ["Dismiss"] = "Sulge",
        ["Competitions"] = "Võistlused",
        ["Heats"] = "Eeljooksud",
        ["Next round..."] = "Järgmine voor...",
        ["Who goes on from the finished round (Q, q) and seeding the next round"] = "Kes pääseb lõppenud voorust edasi (Q, q) ja järgmise vooru loomine",
        ["Language"] = "Keel",
        ["NoAthletes"] = "Sportlasi pole",
        ["Ready"] = "Valmis",
        ["InProgress"] = "Käib",
        ["ReadyToClose"] = "Valmis sulgemiseks",
        ["Closed"] = "Lõppenud",
        ["Live"] = "Pooleli",
        ["Unofficial"] = "Mitteametlik",
        ["Checked"] = "Kontrollitud",
        ["Official"] = "Ametlik",
        ["Preparation"] = "Ettevalmistus",
        ["Running"] = "Käimas",
        ["Finished"] = "Lõppenud",
        ["Archived"] = "Arhiveeritud",
        ["Semifinal"] = "Poolfinaal",
        ["Final"] = "Finaal",
        ["Qualification"] = "Kvalifikatsioon",
        ["Group"] = "Alagrupp",
        ["heat"] = "jooks",
        ["flight"] = "grupp",
        ["Out"] = "Välja",
        ["Did not advance"] = "Ei pääsenud edasi",
        ["Not connected."] = "Ühendus puudub.",
        ["Not signed in"] = "Pole sisse logitud",
        ["Online"] = "Ühendatud",
        ["{0} new entries"] = "{0} uut registreeringut",
        ["no start list yet"] = "stardinimekiri koostamata",
        ["Heat settings (officials, remarks, timing files)"] = "Jooksu seaded (kohtunikud, märkused, ajavõtu failid)",
        ["Start the heat (the button here or below), then the times can be entered."] = "Alusta jooksu (nupp siin või all), siis saab aegu sisestada.",
        ["The heat is closed. To correct a time, open it for corrections."] = "Jooks on lõpetatud. Aja parandamiseks ava see parandamiseks.",
        ["Write the times in the table (Enter saves the line). Choose a runner in the table for a status."] = "Kirjuta ajad tabelisse (Enter salvestab rea). Jooksja staatuse jaoks vali ta tabelist.",
        ["The heat has no athletes."] = "Jooksus pole sportlasi.",
        ["A runner cannot run two legs."] = "Üks jooksja ei saa joosta kahte etappi.",
        ["The runners are saved."] = "Jooksjad on salvestatud.",
        ["Updated {0:HH:mm:ss}."] = "Uuendatud {0:HH:mm:ss}.",
        ["{0} competition(s)."] = "{0} võistlus(t).",
        ["Cannot reach the server; trying again."] = "Server ei vasta; proovin uuesti.",
        ["Starts the flight: the boxes for the attempts open."] = "Alustab gruppi: avanevad lahtrid katsete sisestamiseks.",
        ["Starts the heat: the boxes for the times open."] = "Alustab jooksu: avanevad lahtrid aegade sisestamiseks.",
        ["Closes the flight: the results become unofficial and public. Every athlete needs a result or a status."] = "Lõpetab grupi: tulemused on mitteametlikud ja avalikud. Igal sportlasel peab olema tulemus või staatus.",
        ["Closes the heat: the results become unofficial and public. Every athlete needs a result or a status."] = "Lõpetab jooksu: tulemused on mitteametlikud ja avalikud. Igal sportlasel peab olema tulemus või staatus.",
        ["Marks the results checked (the secretariat)."] = "Märgib tulemused kontrollituks (sekretariaat).",
        ["Marks the results official (after checking)."] = "Märgib tulemused ametlikuks (pärast kontrolli).",
        ["Connects to the server (and signs in) and reads the competitions."] = "Ühendub serveriga (ja logib sisse) ning loeb võistlused.",
        ["Takes the status (DNS, DNF, DQ, DNE, r) back: the athlete competes."] = "Võtab staatuse (DNS, DNF, DQ, DNE, r) tagasi: sportlane võistleb.",
        ["Saves the wind, the hand timing, the senior referee and the secretary of the heat."] = "Salvestab jooksu tuule, käsiaja, vanemkohtuniku ja sekretäri.",
        ["Saves the senior referee and the secretary of the flight."] = "Salvestab grupi vanemkohtuniku ja sekretäri.",
        ["Reads the data from the server again."] = "Loeb andmed serverist uuesti.",
        ["Reads the heat from the server again."] = "Loeb jooksu serverist uuesti.",
        ["The screen without a frame on the whole monitor; F11 or Esc back."] = "Ekraan ilma raamita kogu monitorile; F11 või Esc tagasi.",
        ["Hides this message."] = "Peidab selle teate.",
        ["Sends the results waiting in the queue to the server now."] = "Saadab järjekorras ootavad tulemused kohe serverisse.",
        ["Closes the call room: who has not shown up gets DNE in this heat (asks first)."] = "Sulgeb kogunemiskoha: kes pole saabunud, saab sellel alal DNE (küsib enne).",
        ["Opens a call room closed by mistake again and takes its DNE back (before the heat starts)."] = "Avab kogemata suletud kogunemiskoha uuesti ja võtab selle DNE-d tagasi (enne ala algust).",
        ["Marks the new entries of the clubs as read."] = "Märgib klubide uued registreeringud loetuks.",
        ["Makes the start list: seeded by the marks given, otherwise drawn (WA TR 20.3)."] = "Koostab stardinimekirja: antud tulemuste järgi, muidu loosiga (WA TR 20.3).",
        ["Saves the runners of the relay team by leg."] = "Salvestab teatevõistkonna jooksjad etappide kaupa.",
        ["Saves the result (Enter does the same)."] = "Salvestab tulemuse (Enter teeb sama).",
        ["A valid attempt: saves the mark (Enter does the same)."] = "Kehtiv katse: salvestab tulemuse (Enter teeb sama).",
        ["Writes the start lists into the FinishLynx files (lynx.evt, lynx.sch)."] = "Kirjutab stardinimekirjad FinishLynxi failidesse (lynx.evt, lynx.sch).",
        ["Reads the times of the heat from the FinishLynx result file (.lif)."] = "Loeb jooksu ajad FinishLynxi tulemusfailist (.lif).",
        ["Photo finish picture {0} sent."] = "Fotofiniši pilt {0} saadetud.",
        ["Start the clock {0}"] = "Käivita kell {0}",
        ["Start the clock"] = "Käivita kell",
        ["Stop the clock"] = "Peata kell",
        ["The time for the attempt by WA TR 25.17; it stops when the attempt is saved"] = "Katse aeg WA TR 25.17 järgi; kell peatub, kui katse salvestatakse",
        ["The photo finish picture was not sent: {0}"] = "Fotofiniši pilti ei saadetud: {0}",
        ["Reads the reaction times of the start blocks."] = "Loeb stardipakkude reaktsiooniajad.",
        ["Makes the next round of those who advance."] = "Koostab järgmise vooru edasipääsejatest.",
        ["Back to the list of heats."] = "Tagasi jooksude nimekirja.",
        ["Saves the changes."] = "Salvestab muudatused.",
        ["Starts the jump-off for the first place (WA TR 26.9)."] = "Alustab ümberhüpet esikoha otsustamiseks (WA TR 26.9).",
        ["Adds a round to the event (heats, semi-final, final)."] = "Lisab alale vooru (eeljooksud, poolfinaal, finaal).",
        ["Call room not selected"] = "Kogunemiskohta pole valitud",
        ["Name"] = "Nimi",
        ["Number"] = "Nr",
        ["closed"] = "suletud",
        ["open"] = "avatud",
        ["the heat has started"] = "ala on alanud",
        ["Close the call room of {0}? {1} athlete(s) who did not show up get DNE."] = "Sulgen kogunemiskoha: {0}? {1} sportlas(t), kes pole saabunud, saab DNE.",
        ["The call room is closed. DNE: {0}."] = "Kogunemiskoht on suletud. DNE: {0}.",
        ["No heats with a start list, or the competition has no call room."] = "Stardinimekirjaga alasid pole või võistlusel pole kogunemiskohta.",
        ["Call room"] = "Kogunemiskoht",
        ["Heats"] = "Jooksud",
        ["Starting time"] = "Algusaeg",
        ["Starting date"] = "Kuupäev",
        ["Showed up"] = "Saabus",
        ["Close call room"] = "Sulge kogunemiskoht",
        ["Open again (the DNE are taken back)"] = "Ava uuesti (DNE võetakse tagasi)",
        ["Double click a heat to open its call room, an athlete to mark who showed up."] = "Topeltklõps alal avab selle kogunemiskoha, sportlasel märgib saabunuks.",
        ["In progress"] = "Käib",
        ["End of the round"] = "Katsevoor lõpeb",
        ["Regroup: the best eight in reverse order"] = "Ümberjärjestus: 8 parimat vastupidises järjekorras",
        ["The bar goes up"] = "Latt tõuseb",
        ["End of the flight"] = "Grupp lõpeb",
        ["Last"] = "Viimati",
        ["Round"] = "Voor",
        ["Bar"] = "Latt",
        ["Follow"] = "Jälgi",
        ["Results"] = "Tulemused",
        ["Summary of all heats and flights"] = "Kõigi jooksude ja gruppide kokkuvõte",
        ["Summary of all heats"] = "Kõigi jooksude kokkuvõte",
        ["Summary of all flights"] = "Kõigi gruppide kokkuvõte",
        ["Timetable"] = "Ajakava",
        ["Click the star by a name to follow the athlete: they are marked everywhere on this screen."] = "Klõpsa nime ees tärni, et sportlast jälgida: ta on siis sellel ekraanil kõikjal esile tõstetud.",
        ["Full screen (F11)"] = "Täisekraan (F11)",
        ["Offline - the bar is set on this computer; the other screens get it when the connection is back."] = "Ühendus puudub - latt on seatud selles arvutis; teised ekraanid saavad selle, kui ühendus tuleb tagasi.",
        ["Leg {0}"] = "{0}. etapp",
        ["Runners"] = "Jooksjad",
        ["Save the runners"] = "Salvesta jooksjad",
        ["Flight settings (officials, remarks)"] = "Grupi seaded (kohtunikud, märkused)",
        ["The attempt (the next one; another number corrects an earlier attempt)"] = "Katse (järgmine; teine number parandab varasemat katset)",
        ["Start the flight (the button here or below), then the results can be entered."] = "Alusta gruppi (nupp siin või all), siis saab tulemusi sisestada.",
        ["The flight is closed. To correct a result, open it for corrections."] = "Grupp on lõpetatud. Tulemuse parandamiseks ava see parandamiseks.",
        ["Choose the athlete in the table."] = "Vali sportlane tabelist.",
        ["The flight has no athletes."] = "Grupis pole sportlasi.",
        ["Set the bar height first (above, Enter)."] = "Sea enne lati kõrgus (üleval, Enter).",
        ["Nobody is up at this height: raise the bar."] = "Sellel kõrgusel pole kedagi järel: tõsta latti.",
        ["Attempt"] = "Katse",
        ["Up now"] = "Katsel",
        ["Attempt {0}"] = "Katse {0}",
        ["The mark (6.45), or X for a foul, - for a pass; Enter saves"] = "Tulemus (6.45), X üleastumine, - vahele; Enter salvestab",
        ["Save (Enter)"] = "Salvesta (Enter)",
        ["- pass"] = "- vahele",
        ["O valid"] = "O loeb",
        ["Order"] = "Jrk",
        ["After round {0} the order has changed: the best {1} go on, in the reverse order of the ranking. Check the new order and confirm."] =
            "Pärast {0}. katsevooru muutus järjekord: edasi pääsesid {1} parimat, nad võistlevad vastupidises paremusjärjestuses. Kontrolli uut järjekorda ja kinnita.",
        ["Seen, go on"] = "Selge, jätkan",
        ["The new order has been checked: the results can be entered again."] = "Uus järjekord on üle vaadatud: tulemusi saab jälle sisestada.",
        ["X foul"] = "X ei loe",
        ["More ▾"] = "Muud ▾",
        ["Statuses, cards and corrections of the athlete chosen."] = "Valitud sportlase staatused, kaardid ja parandused (menüüs, et neid kogemata ei vajutataks).",
        ["Reason or rule:"] = "Põhjus või reegel:",
        ["False start"] = "Valestart",
        ["Next: {0}"] = "Järgmine: {0}",
        ["Opens the next heat or flight of the timetable."] = "Avab ajakavas järgmise jooksu või grupi.",
        ["o, x or - and Enter"] = "o, x või - ja Enter",
        ["Save flight settings"] = "Salvesta grupi seaded",
        ["Times automatically"] = "Ajad automaatselt",
        ["The times FinishLynx writes for this heat are taken in as soon as the file is there (the heat must be in progress)"] = "FinishLynxi selle jooksu ajad võetakse üle kohe, kui fail on olemas (jooks peab käima)",
        ["FinishLynx: the file could not be read yet ({0})."] = "FinishLynx: faili ei saanud veel lugeda ({0}).",
        ["Make the start list"] = "Koosta stardinimekiri",
        ["The start list of {0} was made."] = "Ala {0} stardinimekiri on koostatud.",
        ["This event has no start list yet. It is made by the entry marks when there are some (WA TR 20.3), else drawn; the groups and other choices are on the web page of the event."] = "Sellel alal pole veel stardinimekirja. See koostatakse registreerimise tulemuste järgi, kui need on (WA TR 20.3), muidu loositakse; grupid ja muud valikud on ala veebilehel.",
        ["Next"] = "Järgmiseks",
        ["start the heat, then enter the results."] = "alusta jooksu/gruppi, siis sisesta tulemused.",
        ["enter the results and close the heat."] = "sisesta tulemused ja lõpeta jooks/grupp.",
        ["the results are official."] = "tulemused on ametlikud.",
        ["mark the results official."] = "märgi tulemused ametlikuks.",
        ["check the results and mark them official."] = "kontrolli tulemused ja märgi need ametlikuks.",
        ["the heat has no athletes."] = "jooksus/grupis pole sportlasi.",
        ["A newer version of obtaRix Results is on the server: {0} (this one is {1})."] = "Serveris on obtaRix Resultsi uuem versioon: {0} (see on {1}).",
        ["Download"] = "Lae alla",
        ["Entries by the clubs"] = "Klubide registreeringud",
        ["Mark as read"] = "Märgi loetuks",
        ["Show or hide the entries the clubs made online"] = "Näita või peida klubide veebiregistreeringud",
        ["entered"] = "lisas",
        ["taken out"] = "võttis ära",
        ["OFFLINE - {0} change(s) saved on this computer, waiting for the connection."] = "VÕRGUÜHENDUSETA - {0} muudatust on selles arvutis salvestatud ja ootab ühendust.",
        ["OFFLINE - the server cannot be reached."] = "VÕRGUÜHENDUSETA - serverisse ei pääse.",
        ["Sending {0} saved change(s)..."] = "Saadan {0} salvestatud muudatust...",
        ["Some changes were refused by the server (see below)."] = "Server keeldus mõnest muudatusest (vt allpool).",
        ["Signed in as {0}. {1} competition(s)."] = "Sisse logitud: {0}. Võistlusi: {1}.",
        [" {0} change(s) from an earlier session are waiting to be sent."] = " {0} muudatust varasemast seansist ootab saatmist.",
        ["Competition is {0}: results can only be entered while it is Running."] = "Võistluse seis on {0}: tulemusi saab sisestada ainult siis, kui see on käimas.",
        ["The competition is finished: results are not entered any more. To add or correct one, the secretariat opens it again (Open again for results on the competition's page)."] = "Võistlus on lõpetatud: tulemusi enam ei sisestata. Tulemuse lisamiseks või parandamiseks avab sekretariaat võistluse uuesti (võistluse lehel „Ava uuesti tulemuste jaoks”).",
        ["{0} events are not supported in this version of obtaRix Results yet."] = "{0} alasid see obtaRix Results'i versioon veel ei toeta.",
        ["Select a heat of the event first."] = "Vali esmalt selle ala jooks või grupp.",
        ["Still offline: the changes stay saved and will be sent automatically."] = "Ühendus puudub: muudatused jäävad salvestatuks ja saadetakse ise.",
        ["Your session has expired. Connect again to send the waiting changes."] = "Seanss on aegunud. Ühendu uuesti, et ootavad muudatused saata.",
        ["No connection to the server: {0} works on what was kept on this computer. The changes are sent when the connection is back."] = "Serveriga ühendust pole: {0} töötab selles arvutis hoitud andmetega. Muudatused saadetakse, kui ühendus on tagasi.",
        ["The connection to the server is back."] = "Ühendus serveriga on tagasi.",
        ["This event has no start list yet. Ask the secretariat to make it; it then appears here by itself."] = "Sellel alal pole veel stardinimekirja. Palu sekretariaadil see teha; siis ilmub see siia ise.",
        ["Waiting changes were sent; some were refused by the server."] = "Ootavad muudatused saadeti; server keeldus mõnest.",
        ["All waiting changes were sent."] = "Kõik ootavad muudatused saadeti.",
        ["No competition selected."] = "Võistlust pole valitud.",
        ["Cannot reach the server. Changes to results are saved and sent when the connection is back; other actions need a connection."] = "Serverisse ei pääse. Tulemuste muudatused salvestatakse ja saadetakse, kui ühendus taastub; muud tegevused vajavad ühendust.",
        ["The wind is a number, for example 1.2 or -0.4."] = "Tuul on arv, nt 1.2 või -0.4.",
        ["Heat settings saved."] = "Jooksu seaded salvestatud.",
        ["Offline - the change is saved on this computer and will be sent when the connection is back."] = "Ühendus puudub - muudatus on selles arvutis salvestatud ja saadetakse, kui ühendus taastub.",
        ["Enter a distance like 7.42 (metres) or 742 (centimetres)."] = "Sisesta tulemus kujul 7.42 (meetrid) või 742 (sentimeetrid).",
        ["Enter the attempt number."] = "Sisesta katse number.",
        ["This athlete has taken this round. Enter the number of the attempt to correct."] = "See sportlane on selle vooru katse teinud. Sisesta parandatava katse number.",
        ["Wind must be a number such as 1.2 or -0.4."] = "Tuul peab olema arv, nt 1.2 või -0.4.",
        ["Round {0} of {1} - after the regroup"] = "Katse {0}/{1} - pärast regrupeerimist",
        ["Round {0} of {1}"] = "Katse {0}/{1}",
        ["Next up: {0} {1}"] = "Järgmine: {0} {1}",
        ["All rounds are complete."] = "Kõik katsed on tehtud.",
        ["All attempts are done: check the results and close the flight."] = "Kõik katsed on tehtud: kontrolli tulemused üle ja sulge grupp.",
        ["The file is for event {0}, round {1}, heat {2}, not for this heat (event {3}, round {4}, heat {5})."] = "Fail on ala {0}, vooru {1}, jooksu {2} kohta, mitte selle jooksu (ala {3}, voor {4}, jooks {5}) kohta.",
        ["The wind is in {0}; set FinishLynx to m/s."] = "Tuul on ühikutes {0}; sea FinishLynx m/s peale.",
        ["{0}: the time '{1}' cannot be read."] = "{0}: aega '{1}' ei saa lugeda.",
        ["{0}: the mark '{1}' is not known and was left alone."] = "{0}: märget '{1}' ei tunta ja seda ei muudetud.",
        ["{0} is in the file twice; the later line is used."] = "{0} on failis kaks korda; kasutan hilisemat rida.",
        ["{0}: the bib is in the heat more than once."] = "{0}: see number on jooksus mitu korda.",
        ["{0}: there is nobody like this in the heat."] = "{0}: sellist sportlast pole selles jooksus.",
        ["bib"] = "nr",
        ["lane"] = "rada",
        ["FinishLynx folder:"] = "FinishLynxi kaust:",
        ["Reactime file:"] = "Reactime'i fail:",
        ["Send to FinishLynx"] = "Saada FinishLynxi",
        ["Import from FinishLynx"] = "Impordi FinishLynxist",
        ["Import reaction times"] = "Impordi reaktsiooniajad",
        ["Set the FinishLynx folder first."] = "Määra esmalt FinishLynxi kaust.",
        ["Set the Reactime file first."] = "Määra esmalt Reactime'i fail.",
        ["Start the heat first: results can only be taken in while it is in progress."] = "Alusta esmalt jooksu: tulemusi saab vastu võtta ainult siis, kui jooks käib.",
        ["Start list and schedule written to the FinishLynx folder."] = "Stardinimekiri ja ajakava kirjutatud FinishLynxi kausta.",
        ["FinishLynx: {0} result(s) taken in{1}."] = "FinishLynx: {0} tulemust vastu võetud{1}.",
        ["Reaction times: {0} taken in{1}."] = "Reaktsiooniajad: {0} vastu võetud{1}.",
        [", {0} warning(s): {1}"] = ", {0} hoiatust: {1}",
        ["RT"] = "RA",
        ["Wind measured"] = "Tuult mõõdetakse",
        ["Switch the wind measurement of this event on or off"] = "Lülita selle ala tuule mõõtmine sisse või välja",
        ["Save"] = "Salvesta",
        ["Heights of the bar:"] = "Lati tõstmise kord:",
        ["Bar raises"] = "Lati tõstmise kord",
        ["Starting later"] = "Alustavad hiljem",
        ["How to enter a high jump or pole vault?"] = "Kuidas kõrgushüpet ja teivashüpet sisestada?",
        ["1. Bar raises: write all the heights in order (e.g. 1.50 1.55 1.60 1.63) and press Enter or Save. Heights given by the rules of the competition come by themselves when the flight starts."] = "1. Lati tõstmise kord: kirjuta kõik kõrgused järjest (nt 1.50 1.55 1.60 1.63) ja vajuta Enter või Salvesta. Võistluse reeglitega antud kõrgused tulevad grupi alustamisel ise.",
        ["2. Start height: in the table, write on the line of each athlete the height they start at and press Enter. It goes to the CIS, the television and the results page."] = "2. Algkõrgus: kirjuta tabelis iga sportlase reale kõrgus, millelt ta alustab, ja vajuta Enter. See läheb CIS-i, telesse ja tulemuste lehele.",
        ["3. Press Start flight."] = "3. Vajuta Alusta võistlust.",
        ["4. Bar height: write the first height and press Enter (or Raise): the bar is there for everybody."] = "4. Lati kõrgus: kirjuta esimene kõrgus ja vajuta Enter (või ▲ Üles): latt on seal kõigil.",
        ["5. The jump: the athlete up now is chosen by itself; press O (cleared), X (failed) or - (passes), or type o, x or - and Enter. The turn moves on by itself."] = "5. Hüpe: katsel olev sportlane valitakse ise; vajuta O (üle), X (maha) või - (jätab vahele) või kirjuta o, x või - ja Enter. Järjekord liigub ise edasi.",
        ["6. When everybody has jumped at the height, press Raise: the bar goes to the next height of the order. Those who start higher come in by themselves when the bar reaches their height."] = "6. Kui kõik on sellel kõrgusel hüpanud, vajuta ▲ Üles: latt läheb korra järgi järgmisele kõrgusele. Kõrgemalt alustajad tulevad ise sisse, kui latt jõuab nende kõrguseni.",
        ["7. Three failures in a row and the athlete is out. A tie for first place: the jump-off appears."] = "7. Kolm järjestikust ebaõnnestumist ja sportlane langeb välja. Võrdsed esikohad: ilmub ümberhüpe.",
        ["8. At the end press Close flight."] = "8. Lõpus vajuta Sulge grupp.",
        ["First height"] = "Esimene kõrgus",
        ["Heights"] = "Kõrgused",
        ["Attempt {0}"] = "{0}. katse",
        ["Light"] = "Hele",
        ["Victory ceremony"] = "Autasustamine",
        ["The event running now"] = "Käimasolev ala",
        ["Finished"] = "Lõppenud",
        ["Now"] = "Praegu",
        ["Shown:"] = "Ekraanil:",
        ["Show:"] = "Näita:",
        ["Screen:"] = "Ekraan:",
        ["The event running now (the one chosen in the timetable if it runs, else the one that started last): who is up, next and last, the best so far."] = "Käimasolev ala (ajakavas valitud, kui see käib, muidu viimati alanud): kes on katsel, järgmine ja viimati, seni parimad.",
        ["provisional"] = "esialgne",
        ["Big screen"] = "Suur ekraan",
        ["Monitor:"] = "Monitor:",
        ["Open"] = "Ava",
        ["Close"] = "Sulge",
        ["Summary of the round chosen"] = "Valitud ala kokkuvõte",
        ["The three best"] = "Kolm parimat",
        ["Own text"] = "Oma tekst",
        ["Blank"] = "Tühi",
        ["The round chosen in the timetable goes to the big screen and stays there (the CIS can be used for other rounds meanwhile)."] = "Ajakavas valitud ala läheb suurele ekraanile ja jääb sinna (CIS-is võib vahepeal teisi alasid vaadata).",
        ["A newer version of {0} is on the server: {1} (this one is {2})."] = "Serveris on {0} uuem versioon: {1} (see on {2}).",
        ["Dark"] = "Tume",
        ["Light or dark: light letters on a dark ground read better on a big screen."] = "Hele või tume: suurel ekraanil loeb tumedal taustal hele kiri paremini.",
        ["Nobody jumps at this height: the lowest starting height is {0}. Raise the bar."] = "Sellel kõrgusel ei hüppa keegi: madalaim algkõrgus on {0}. Tõsta latti (▲ Üles läheb otse sinna).",
        ["The bar goes through these heights, e.g. 1.60 1.65 1.70 1.73 (empty: up by the step). Enter saves."] = "Latt läheb läbi nende kõrguste, nt 1.60 1.65 1.70 1.73 (tühi: tõuseb sammu võrra). Enter salvestab.",
        ["Metres, e.g. 2.05 (O/X/- are recorded at this height; Enter puts the bar there for everybody)"] = "Meetrites, nt 2.05 (O/X/- märgitakse sellel kõrgusel; Enter paneb lati kõigile sinna)",
        ["Start height"] = "Algkõrgus",
        ["Starts at"] = "Alustab",
        ["The height the athlete starts at (Enter to save)"] = "Kõrgus, millelt sportlane alustab (Enter salvestab)",
        ["Enter a time like 10.42 or 1:52.30."] = "Sisesta aeg kujul 10.42 või 1:52.30.",
        ["Finish order must be a positive number."] = "Finiši järjekord peab olema positiivne arv.",
        ["The step is a whole number of centimetres, for example 5."] = "Samm on täisarv sentimeetreid, nt 5.",
        ["The bar cannot go lower."] = "Latt ei saa madalamale minna.",
        ["Enter the bar height first, for example 2.05."] = "Sisesta esmalt lati kõrgus, nt 2.05.",
        ["Enter the jump-off starting height, for example 2.05."] = "Sisesta kordushüppe algkõrgus, nt 2.05.",
        ["Enter a mark like {0} (metres)."] = "Sisesta tulemus kujul {0} (meetrit).",
        ["Enter a time like {0}."] = "Sisesta aeg kujul {0}.",
        ["Enter the bar height first, for example {0}."] = "Sisesta esmalt lati kõrgus, nt {0}.",
        ["Enter the jump-off starting height, for example {0}."] = "Sisesta kordushüppe algkõrgus, nt {0}.",
        ["The mark ({0}), or X for a foul, - for a pass; Enter saves"] = "Tulemus ({0}), X üleastumine, - vahele; Enter salvestab",
        ["Enter the bar step in whole centimetres, for example 2 or 5."] = "Sisesta lati samm täissentimeetrites, nt 2 või 5.",
        ["Tied for first place: a jump-off can be started."] = "Viik esikohale: kordushüppe saab alustada.",
        ["Jump-off decided: winner {0}."] = "Kordushüpe otsustatud: võitja {0}.",
        ["Jump-off round {0} at {1} - waiting: {2}"] = "Kordushüppe voor {0} kõrgusel {1} - ootab: {2}",
        ["{0} - next round"] = "{0} - järgmine voor",
        ["This event has no next round yet. The administrator adds it (semifinal, final ...)."] = "Sellel alal pole järgmist vooru. Administraator lisab selle (poolfinaal, finaal ...).",
        ["No round has finished yet. Close every heat of the round first."] = "Ükski voor pole veel lõppenud. Sulge esmalt vooru kõik jooksud.",
        ["Only the secretariat can make the next round."] = "Järgmise vooru saab luua ainult sekretariaat.",
        ["Write how many heats the new round has (1 or more)."] = "Kirjuta, mitu jooksu uues voorus on (1 või rohkem).",
        ["Write how many go on by place and by time (0 or more)."] = "Kirjuta, mitu pääseb edasi koha ja aja järgi (0 või rohkem).",
        ["The standard is written in metres, e.g. 7.20."] = "Norm kirjutatakse meetrites, nt 7.20.",
        ["Round added: {0} ({1})."] = "Voor lisatud: {0} ({1}).",
        ["{0} did not qualify by the rules: choose qR, qJ or qD, or untick the athlete."] = "{0} ei pääsenud reeglite järgi edasi: vali qR, qJ või qD või eemalda linnuke.",
        ["Next round made: {0} athlete(s) in {1}."] = "Järgmine voor loodud: {0} sportlast, {1}.",
        ["1 heat"] = "1 jooks",
        ["{0} heats"] = "{0} jooksu",
        ["You are not signed in, or the session has expired. Connect again."] = "Sa pole sisse logitud või seanss on aegunud. Ühendu uuesti.",
        ["Your account is not allowed to do this."] = "Su konto ei luba seda.",
        ["The server returned an empty response."] = "Server andis tühja vastuse.",
        ["Enter the server address as https://host (for example https://results.example.org)."] =
            "Kirjuta serveri aadress kujul https://host (nt https://results.example.org).",
        ["This address would send the password and results unprotected over the network. "] = "See aadress saadaks parooli ja tulemused võrgus kaitsmata. ",
        ["Use https:// (plain http is only allowed for localhost)."] = "Kasuta https:// (lihtne http on lubatud ainult localhostile).",
        ["Serial port"] = "Jadaport",
        ["Network, UDP"] = "Võrk, UDP",
        ["Network, TCP"] = "Võrk, TCP",
        ["The network port is a number, for example 5000."] = "Võrguport on number, näiteks 5000.",
        ["The device cannot be read: {0}"] = "Seadet ei saa lugeda: {0}",
        ["FinishLynx has not written the result file {0}-{1}-{2}.lif yet."] = "FinishLynx pole tulemusfaili {0}-{1}-{2}.lif veel kirjutanud.",
        ["The result file {0} is empty."] = "Tulemusfail {0} on tühi.",
    };
}
