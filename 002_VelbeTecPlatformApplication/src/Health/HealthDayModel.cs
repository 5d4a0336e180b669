/*
 * Immutable record of one day's health: an availability percentage, minute counts per status,
 * observed minutes, an optional observed availability and a failures flag.
 */
using System;

namespace VelbeTec.Platform.Application.Health;

public sealed record HealthDayModel(
    DateOnly Day,
    decimal AvailabilityPct,
    int GreenMinutes,
    int YellowMinutes,
    int RedMinutes,
    int FailedMinutes,
    int UnknownMinutes,
    int ObservedMinutes,
    decimal? ObservedAvailabilityPct,
    bool FailuresRecorded);
