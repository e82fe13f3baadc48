/*
 * Holds one competition as the API lists it: id, name, first and last day, and state.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EvnoVik.Desktop.Core.Api
{
    public sealed record CompetitionInfo(
        Guid Id,
        string Name,
        DateOnly StartDate,
        DateOnly EndDate,
        CompetitionState State)
    {
        /// <summary>
        /// Recomputed on every read from the name of the State enum member, through Loc.T.
        /// </summary>
        public string StateText => EvnoVik.Desktop.Core.Localization.Loc.T(State.ToString());
    }
}
