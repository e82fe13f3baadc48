/*
 * Immutable heat settings: optional wind reading, hand-timing flag, referee, secretary and remarks
 * defaulting to null.
 */
namespace EvnoVik.Desktop.Core.Api;

public sealed record HeatSettingsInfo(decimal? Wind, bool HandTimed, string HeadReferee, string Secretary, string? Remarks = null);
