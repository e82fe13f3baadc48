using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// The lifecycle is Preparation, then Ready, Running, Finished and Archived. Ready or Running can
/// go back to Preparation, and Finished can reopen to Running. No method here leaves Archived.
/// </summary>
public sealed class Competition : Entity
{
    public string Name { get; private set; } = string.Empty;
    /// <summary>Lyhinimi, the form printed on the certificate (yrti tulemuste vormistamise juhis 9).</summary>
    public string? ShortName { get; private set; }
    public DateOnly StartDate { get; private set; }
    public DateOnly EndDate { get; private set; }
    /// <summary>
    /// No method of this class assigns TimeZone, so it keeps this default.
    /// </summary>
    public string TimeZone { get; private set; } = "Europe/Tallinn";
    /// <summary>The forms printed on the document (yrti tulemuste vormistamise juhis 10.1.4).</summary>
    public string? Location { get; private set; }
    public string? HeadReferee { get; private set; }
    public string? Organizer { get; private set; }
    /// <summary>
    /// Is the competition held indoors. It decides what a wind
    /// reading is: none indoors, a measurement outdoors.
    /// </summary>
    public bool Indoor { get; private set; }
    /// <summary>
    /// A Masters day, set by hand (yrti tulemuste vormistamise juhis 5.5.3.3.3).
    /// </summary>
    public bool IsMasters { get; private set; }

    public void SetMasters(bool masters) => IsMasters = masters;

    /// <summary>
    /// Prints a club column and a country column beside the name on the list
    /// and the result table (yrti tulemuste vormistamise juhis 4.3.4: country is
    /// printed where it is not obvious from the details).
    /// </summary>
    public bool ShowCountry { get; private set; }

    public void SetShowCountry(bool show) => ShowCountry = show;

    /// <summary>
    /// A test entry of the system. Never a real entry.
    /// </summary>
    public bool IsTest { get; private set; }

    public void SetTest(bool test) => IsTest = test;

    /// <summary>
    /// The final of a ten-event multi-day competition (mitmevõistluse
    /// kogutulemused juhis 3.1).
    /// </summary>
    public bool IsTv10Final { get; private set; }

    public void SetTv10Final(bool final) => IsTv10Final = final;
    /// <summary>Printed above the protocol on the right (yrti tulemuste vormistamise juhis 10.1.4).</summary>
    public string? PrintHeader { get; private set; }
    /// <summary>Printed at the left of the footer (10.1.4).</summary>
    public string? PrintFooterLeft { get; private set; }
    /// <summary>Printed at the right of the footer (10.1.4).</summary>
    public string? PrintFooterRight { get; private set; }

    /// <summary>The header and the left footer at most 300 characters, the right footer at most 100 (10.1.4).</summary>
    public void SetPrint(string? header, string? footerLeft, string? footerRight)
    {
        // A blank or whitespace-only text becomes null. The length is checked after trimming, so
        // 302 characters with a space at each end pass as 300.
        static string? Clean(string? text, int max) =>
            string.IsNullOrWhiteSpace(text) ? null
            : text.Trim() is { Length: var l } s && l <= max ? s
            : throw new DomainException($"A header or a footer is at most {max} characters.");
        PrintHeader = Clean(header, 300);
        PrintFooterLeft = Clean(footerLeft, 300);
        PrintFooterRight = Clean(footerRight, 100);
    }

    /// <summary>
    /// The club that organises the competition.
    /// </summary>
    public Guid? OrganizerClubId { get; private set; }
    /// <summary>
    /// May clubs add athletes to this competition.
    /// </summary>
    public bool EntriesOpen { get; private set; }

    public void SetOrganizerClub(Guid? clubId) => OrganizerClubId = clubId;

    /// <summary>
    /// The moment entries close on their own; empty means by the organiser's
    /// word alone.
    /// </summary>
    public DateTimeOffset? EntriesCloseAt { get; private set; }

    /// <summary>
    /// closeAt is replaced on every call. Opening without a moment clears any earlier close time,
    /// so entries stay open until closed by hand.
    /// </summary>
    public void SetEntriesOpen(bool open, DateTimeOffset? closeAt = null)
    {
        EntriesOpen = open;
        EntriesCloseAt = closeAt;
    }

    /// <summary>
    /// Entries are taken while the organiser keeps them open, the moment has
    /// not come, and the competition is neither finished nor archived.
    /// </summary>
    public bool AcceptsEntries(DateTimeOffset now) =>
        EntriesOpen
        && (EntriesCloseAt is null || now < EntriesCloseAt)
        && State is not (CompetitionState.Finished or CompetitionState.Archived);

    /// <summary>The card's two tariffs (EKJL §15.1); zero where the organiser takes no fee.</summary>
    public decimal? FeePerAthlete { get; private set; }
    public decimal? FeePerEntry { get; private set; }

    /// <summary>
    /// Null and zero both pass. Only a negative value throws, and since the check runs first,
    /// neither fee changes then.
    /// </summary>
    public void SetFees(decimal? perAthlete, decimal? perEntry)
    {
        if (perAthlete is < 0 || perEntry is < 0)
            throw new DomainException("An entry fee cannot be negative.");
        FeePerAthlete = perAthlete;
        FeePerEntry = perEntry;
    }

    /// <summary>When the entry log was last read.</summary>
    public DateTimeOffset? EntryLogReadAt { get; private set; }

    public void MarkEntryLogRead(DateTimeOffset at) => EntryLogReadAt = at;
    public CompetitionState State { get; private set; }
    public ValidationState ValidationState { get; private set; }
    /// <summary>Hides date of birth and age class below the organizer's level (EKL jurisdiction).</summary>
    public bool HideBirthDates { get; private set; }



    public void SetHideBirthDates(bool hide) => HideBirthDates = hide;
    /// <summary>
    /// Kasutuselt võetud: the competition is out of use.
    /// Archiving this way is not finishing it.
    /// </summary>
    public bool IsArchived { get; private set; }

    /// <summary>
    /// This flag is separate from State. Setting it does not change State, Archive() does not set
    /// it, and AcceptsEntries and the state checks read State only.
    /// </summary>
    public void SetArchived(bool archived) => IsArchived = archived;
    /// <summary>The scales, applied to every event created in this competition (EKL jurisdiction).</summary>
    public CompetitionRules? Rules { get; private set; }

    public void SetRules(CompetitionRules rules) => Rules = rules;

    public void SetDetails(string? location, string? headReferee, string? organizer,
        bool indoor, bool callRoom)
    {
        // These are the same rules as the print texts, with 200 characters for each field.
        static string? Clean(string? text, int max) =>
            string.IsNullOrWhiteSpace(text) ? null
            : text.Trim() is { Length: var l } s && l <= max ? s
            : throw new DomainException($"At most {max} characters.");
        Location = Clean(location, 200);
        HeadReferee = Clean(headReferee, 200);
        Organizer = Clean(organizer, 200);
        // Indoor makes WindPolicy.IsMeasured return false whatever the override, once this value
        // is passed to it.
        Indoor = indoor;
        CallRoom = callRoom;
    }

    /// <summary>
    /// Unlike the other texts, the short name has no length limit. It is only trimmed, and blank
    /// becomes null.
    /// </summary>
    public void SetShortName(string? shortName) =>
        ShortName = string.IsNullOrWhiteSpace(shortName) ? null : shortName.Trim();
    /// <summary>
    /// Is the competition run through a call room (zone)? Default on for new rows.
    /// </summary>
    public bool CallRoom { get; private set; } = true;
    /// <summary>
    /// Is the wind measured in this competition.
    /// </summary>
    public bool MeasureWind { get; private set; } = true;

    public void SetMeasureWind(bool measure) => MeasureWind = measure;

    /// <summary>
    /// Only the Archived state blocks this. A competition with only the IsArchived flag set, or a
    /// running or finished one, can still change its validation state.
    /// </summary>
    public void SetValidationState(ValidationState validationState)
    {
        if (State == CompetitionState.Archived)
            throw new DomainException("Cannot change validation state of an archived competition.");
        ValidationState = validationState;
    }

    /// <summary>
    /// Archived can be reached only from Finished, so a competition must finish before it is
    /// archived.
    /// </summary>
    public void Archive()
    {
        if (State != CompetitionState.Finished)
            throw new DomainException("Only a finished competition can be archived.");
        State = CompetitionState.Archived;
    }

    public void BackToPreparation()
    {
        if (State is not (CompetitionState.Ready or CompetitionState.Running))
            throw new DomainException("Only a ready or running competition can go back to preparation.");
        State = CompetitionState.Preparation;
    }

    public void MarkReady()
    {
        if (State != CompetitionState.Preparation)
            throw new DomainException($"Cannot mark competition ready from state {State}.");
        // Only Errors blocks readiness. Any other validation state lets the competition become
        // Ready.
        if (ValidationState == ValidationState.Errors)
            throw new DomainException("Competition contains validation errors.");

        State = CompetitionState.Ready;
    }

    public void Start()
    {
        if (State != CompetitionState.Ready)
            throw new DomainException("Only a ready competition can be started.");
        State = CompetitionState.Running;
    }

    public void Finish()
    {
        if (State != CompetitionState.Running)
            throw new DomainException("Only a running competition can be finished.");
        State = CompetitionState.Finished;
    }

    /// <summary>Open a mistakenly finished competition again.</summary>
    public void Reopen()
    {
        // Reopening goes to Running rather than Ready, so Finish can be called again at once
        // without a Start.
        if (State != CompetitionState.Finished)
            throw new DomainException("Only a finished competition can be opened again.");
        State = CompetitionState.Running;
    }

    private Competition() { }

    /// <summary>
    /// The end date may equal the start date for a one-day competition. A new competition always
    /// starts in Preparation with a Valid validation state.
    /// </summary>
    public Competition(Guid id, string name, DateOnly startDate, DateOnly endDate)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new DomainException("Competition name is required.");
        if (endDate < startDate)
            throw new DomainException("Competition end date cannot be before start date.");

        Id = id;
        Name = name.Trim();
        StartDate = startDate;
        EndDate = endDate;
        State = CompetitionState.Preparation;
        ValidationState = ValidationState.Valid;
    }

    public void Update(string name, DateOnly startDate, DateOnly endDate)
    {
        // Only the Archived state blocks edits. A finished or running competition can still be
        // renamed and have its dates moved.
        if (State == CompetitionState.Archived)
            throw new DomainException("An archived competition cannot be changed.");
        if (string.IsNullOrWhiteSpace(name))
            throw new DomainException("Competition name is required.");
        if (endDate < startDate)
            throw new DomainException("Competition end date cannot be before start date.");

        Name = name.Trim();
        StartDate = startDate;
        EndDate = endDate;
    }
}
