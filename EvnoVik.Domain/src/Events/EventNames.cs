/*
 * Gives an event's name in Estonian or English from its code and name. A code found in the
 * Standard table returns that entry's fixed name. Any other code has its name translated by phrase
 * replacement, and then a digit directly followed by "m" gets a space. So an unknown code named
 * "3000m steeplechase" comes out in Estonian as "3000 m takistusjooks". Estonian names are built
 * with the EnglishWords list and English names with EstonianWords. IsStandard reads the same
 * table, while IsOldMastersCombined only checks that the code is "M" and two digits.
 */
namespace EvnoVik.Domain.Events;

/// <summary>
/// Event names: fixed for the standard events, translated word by word for anything else.
/// </summary>
public static class EventNames
{
    /// <summary>
    /// The official Estonian name of a standard event. Any other name is translated word
    /// by word.
    /// </summary>
    public static string Estonian(string code, string name) =>
        Standard.TryGetValue(code, out var names) ? names.Estonian : WithMetres(Translate(name, EnglishWords));

    /// <summary>
    /// The official English name of a standard event.
    /// </summary>
    public static string English(string code, string name) =>
        Standard.TryGetValue(code, out var names) ? names.English : WithMetres(Translate(name, EstonianWords));

    /// <summary>A number followed by "m" without a space.</summary>
    private static readonly System.Text.RegularExpressions.Regex MetresWithoutSpace = new(@"(\d)m(\b|\*|$)");

    /// <summary>"3000m" written as "3000 m".</summary>
    private static string WithMetres(string text) => MetresWithoutSpace.Replace(text, "$1 m$2");

    /// <summary>
    /// Only the exact, case-sensitive "en" picks English; every other value, "EN" and "et" alike,
    /// gives the Estonian name.
    /// </summary>
    public static string In(string language, string code, string name) =>
        language == "en" ? English(code, name) : Estonian(code, name);

    /// <summary>
    /// Applies every pair in array order to the whole text, so a later pair sees what the earlier
    /// ones left; this is why longer phrases stand first in both lists. With EnglishWords, "Men
    /// hurdles relay" becomes "Men tõkketeatejooks"; if "hurdles" came before "hurdles relay", the
    /// result would be "Men tõkkejooks relay". A name that matches no pair comes back unchanged.
    /// </summary>
    private static string Translate(string name, (string From, string To)[] pairs)
    {
        var result = name;
        // No pair is skipped after a match: all of them run, each on the text as the previous ones
        // changed it.
        foreach (var (from, to) in pairs)
        {
            // Matching is ordinal and case-sensitive, and every occurrence is replaced. For this
            // reason the lists carry both "Shot Put" and "Shot put", and "Käimine" beside
            // "käimine". In "race walk", the earlier "race walk" pair has already consumed "walk",
            // so the lone "walk" pair only reaches walks without "race" before them.
            result = result.Replace(from, to, StringComparison.Ordinal);
        }

        return result;
    }

    /// <summary>
    /// True for a code of the standard events — the official names apply to it.
    /// </summary>
    public static bool IsStandard(string code) => Standard.ContainsKey(code);

    /// <summary>Masters combined events: M35-M80.</summary>
    private static readonly System.Text.RegularExpressions.Regex OldCombinedCode = new(@"^M\d{2}$");

    /// <summary>Is this an old-age combined event (M35-M80)?</summary>
    public static bool IsOldMastersCombined(string code) => OldCombinedCode.IsMatch(code);

    /// <summary>
    /// Keys are compared ignoring case, so "lj" or "4X100" finds its entry. These names are
    /// returned as they stand, with no word translation and no WithMetres spacing. Distances keep
    /// each language's own spelling: "10 000 m" with a space in Estonian, "10,000 m" with a comma
    /// in English.
    /// </summary>
    private static readonly Dictionary<string, (string Estonian, string English)> Standard = new(StringComparer.OrdinalIgnoreCase)
    {
        ["50"] = ("50 m", "50 m"),
        ["60"] = ("60 m", "60 m"),
        ["100"] = ("100 m", "100 m"),
        ["150"] = ("150 m", "150 m"),
        ["200"] = ("200 m", "200 m"),
        ["300"] = ("300 m", "300 m"),
        ["400"] = ("400 m", "400 m"),
        ["500"] = ("500 m", "500 m"),
        ["600"] = ("600 m", "600 m"),
        ["800"] = ("800 m", "800 m"),
        ["1000"] = ("1000 m", "1000 m"),
        ["1500"] = ("1500 m", "1500 m"),
        ["2000"] = ("2000 m", "2000 m"),
        ["3000"] = ("3000 m", "3000 m"),
        ["5000"] = ("5000 m", "5000 m"),
        ["10000"] = ("10 000 m", "10,000 m"),
        ["60H"] = ("60 m tõkkejooks", "60 m hurdles"),
        ["80H"] = ("80 m tõkkejooks", "80 m hurdles"),
        ["100H"] = ("100 m tõkkejooks", "100 m hurdles"),
        ["110H"] = ("110 m tõkkejooks", "110 m hurdles"),
        ["300H"] = ("300 m tõkkejooks", "300 m hurdles"),
        ["400H"] = ("400 m tõkkejooks", "400 m hurdles"),
        ["2000SC"] = ("2000 m takistusjooks", "2000 m steeplechase"),
        ["3000SC"] = ("3000 m takistusjooks", "3000 m steeplechase"),
        ["3000W"] = ("3000 m käimine", "3000 m race walk"),
        ["5000W"] = ("5000 m käimine", "5000 m race walk"),
        ["10000W"] = ("10 000 m käimine", "10,000 m race walk"),
        ["LJ"] = ("Kaugushüpe", "Long jump"),
        ["TJ"] = ("Kolmikhüpe", "Triple jump"),
        ["HJ"] = ("Kõrgushüpe", "High jump"),
        ["PV"] = ("Teivashüpe", "Pole vault"),
        ["SP"] = ("Kuulitõuge", "Shot put"),
        ["DT"] = ("Kettaheide", "Discus throw"),
        ["HT"] = ("Vasaraheide", "Hammer throw"),
        ["JT"] = ("Odavise", "Javelin throw"),
        ["WT"] = ("Raskusheide", "Weight throw"),
        ["BALL"] = ("Pallivise", "Ball throw"),
        ["DEC"] = ("Kümnevõistlus", "Decathlon"),
        ["HEP"] = ("Seitsmevõistlus", "Heptathlon"),
        ["PEN"] = ("Viievõistlus", "Pentathlon"),
        ["OCT"] = ("Kaheksavõistlus", "Octathlon"),
        ["4x100"] = ("4x100 m teatejooks", "4x100 m relay"),
        ["4x400"] = ("4x400 m teatejooks", "4x400 m relay"),
    };

    // The longer expressions first: "tõkketeatejooks" is a relay of hurdlers, and "Suur-Rootsi" and "Väike-Rootsi" are Swedish relays.
    private static readonly (string Estonian, string English)[] EstonianWords =
    [
        ("Suur-Rootsi teatejooks", "Swedish relay (long)"),
        ("Väike-Rootsi teatejooks", "Swedish relay (short)"),
        ("tõkketeatejooks", "hurdles relay"),
        ("teatejooks", "relay"),
        ("tõkkejooks", "hurdles"),
        ("takistusjooks", "steeplechase"),
        ("Käimine", "race walk"),
        ("käimine", "race walk"),
        ("Murdmaajooks", "Cross country"), ("krossijooks", "cross country"), ("krosijooks", "cross country"),
        ("maanteejooks", "road race"), ("Poolmaraton", "Half marathon"), ("Maraton", "Marathon"),
        ("Ühe miili jooks", "One mile"), ("Tunnijooks", "One hour run"), ("Viimase mehe jooks", "Last man standing"),
        ("Hoota kaugushüpe", "Standing long jump"),
        ("Kaugushüpe", "Long jump"), ("Kolmikhüpe", "Triple jump"), ("Kõrgushüpe", "High jump"),
        ("Teivashüpe", "Pole vault"), ("Kuulitõuge", "Shot put"), ("Kettaheide", "Discus throw"),
        ("Vasaraheide", "Hammer throw"), ("Odavise", "Javelin throw"), ("Raskusheide", "Weight throw"),
        ("Pallivise", "Ball throw"),
        ("Kümnevõistlus", "Decathlon"), ("Seitsmevõistlus", "Heptathlon"),
        ("Viievõistlus", "Pentathlon"), ("Kaheksavõistlus", "Octathlon"),
        ("Kolmevõistlus", "Triathlon"), ("Neljavõistlus", "Tetrathlon"), ("Kuuevõistlus", "Hexathlon"),
        ("Üheksavõistlus", "Enneathlon"), ("Üheksavõistus", "Enneathlon"),
    ];

    // English words turned into Estonian; the longer expressions first.
    private static readonly (string English, string Estonian)[] EnglishWords =
    [
        ("hurdles relay", "tõkketeatejooks"),
        ("race walk", "käimine"),
        ("Shot Put", "Kuulitõuge"), ("Shot put", "Kuulitõuge"),
        ("Javelin Throw", "Odavise"), ("Javelin throw", "Odavise"),
        ("Discus throw", "Kettaheide"), ("Discus Throw", "Kettaheide"),
        ("Hammer throw", "Vasaraheide"), ("Hammer Throw", "Vasaraheide"),
        ("Long Jump", "Kaugushüpe"), ("Long jump", "Kaugushüpe"),
        ("Triple jump", "Kolmikhüpe"), ("Triple Jump", "Kolmikhüpe"),
        ("High jump", "Kõrgushüpe"), ("High Jump", "Kõrgushüpe"),
        ("Pole vault", "Teivashüpe"), ("Pole Vault", "Teivashüpe"),
        ("steeplechase", "takistusjooks"), ("hurdles", "tõkkejooks"), ("walk", "käimine"),
        ("One Mile", "Ühe miili jooks"),
        ("Decathlon", "Kümnevõistlus"), ("Heptathlon", "Seitsmevõistlus"), ("Pentathlon", "Viievõistlus"),
    ];
}
