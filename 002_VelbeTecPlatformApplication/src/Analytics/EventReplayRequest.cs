using System;
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// Zapros na vosproizvedenie sobytij za period.
/// </summary>
/// <param name="From">Nižnjaja granica vremeni.</param>
/// <param name="To">Verhnjaja granica vremeni.</param>
/// <param name="ForwarderIds">Fil'tr po potokam.</param>
/// <param name="EventTypes">Fil'tr po tipam.</param>
public sealed record EventReplayRequest(
    DateTime From,
    DateTime To,
    IReadOnlyList<string> ForwarderIds,
    IReadOnlyList<string> EventTypes);
