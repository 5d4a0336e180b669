/*
 * Nests day models per named system, then those systems under a Pop value with the requested day
 * count.
 */
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Health;

public sealed record HealthSystemHistoryModel(
    string System,
    IReadOnlyList<HealthDayModel> Days);

public sealed record HealthHistoryModel(
    string Pop,
    int DaysRequested,
    IReadOnlyList<HealthSystemHistoryModel> Systems);
