/*
 * Groups per-minute entries, each holding status, signal and availability as plain strings, by
 * system, then those systems under a Pop value with a window length in minutes.
 */
using System;
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Health;

public sealed record HealthMinuteModel(
    DateTime Minute,
    string Status,
    string Signal,
    string Availability);

public sealed record HealthSystemRecentModel(
    string System,
    IReadOnlyList<HealthMinuteModel> Minutes);

public sealed record HealthRecentModel(
    string Pop,
    int WindowMinutes,
    IReadOnlyList<HealthSystemRecentModel> Systems);
