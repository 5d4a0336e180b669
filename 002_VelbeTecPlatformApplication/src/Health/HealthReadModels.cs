using VelbeTec.Platform.Domain.Health;

namespace VelbeTec.Platform.Application.Health;

/// <summary>
/// Pure mappers shared by the API and the status page, so the two views of the same
/// data cannot drift.
/// </summary>
public static class HealthReadModels
{
    public static HealthCurrentModel ToCurrentModel(IReadOnlyList<HealthCurrentEntryDto> entries, DateTime nowUtc)
    {
        // Rows are sorted by pop, then system, so every view lists them in the same order.
        var systems = entries
            .OrderBy(e => e.Pop)
            .ThenBy(e => e.System)
            .Select(e => new HealthCurrentItemModel(
                e.Pop, e.System, e.CurrentStatus, e.LastStatus, e.LastSignal,
                e.LastProbeAt, e.SecondsSinceProbe, e.LastOutcome))
            .ToList();

        return new HealthCurrentModel(nowUtc, Worst(systems.Select(s => s.CurrentStatus)), systems);
    }

    public static HealthHistoryModel ToHistoryModel(
        string pop, int daysRequested, IReadOnlyList<HealthDayRollup> rollups)
    {
        // One entry per system in name order, each with its days in ascending order.
        var systems = rollups
            .GroupBy(r => r.System)
            .OrderBy(g => g.Key)
            .Select(g => new HealthSystemHistoryModel(
                g.Key,
                g.OrderBy(r => r.Day).Select(ToDayModel).ToList()))
            .ToList();

        return new HealthHistoryModel(pop, daysRequested, systems);
    }

    private static HealthDayModel ToDayModel(HealthDayRollup r)
    {
        // Clamp keeps failed minutes within 0..red minutes, so down_minutes is never
        // negative and never exceeds the red minutes of the day.
        var downMinutes = Math.Clamp(r.FailedMinutes, 0, r.RedMinutes);
        var scheduledUpMinutes = r.GreenMinutes + r.YellowMinutes;
        // Red minutes that are not counted as failed stay out of the schedule, so they lower
        // neither availability figure. With green 50, yellow 5, red 10 and failed 4, down is 4,
        // red minus down is 6, scheduled is 59 and window availability is 93.22.
        var scheduledMinutes = scheduledUpMinutes + downMinutes;

        // Window-relative: share of scheduled minutes that were up.
        decimal? windowAvailability = scheduledMinutes == 0
            ? null
            : Math.Round(
                100m * scheduledUpMinutes / scheduledMinutes, 2, MidpointRounding.AwayFromZero);

        return new HealthDayModel(
            r.Day,
            r.AvailabilityPct,
            r.GreenMinutes,
            r.YellowMinutes,
            r.RedMinutes,
            downMinutes,
            r.RedMinutes - downMinutes,
            scheduledMinutes,
            windowAvailability,
            r.FailuresRecorded);
    }

    public static HealthRecentModel ToRecentModel(
        string pop,
        int windowMinutes,
        IReadOnlyList<HealthProbe> probes,
        IEnumerable<string> knownSystems,
        HealthStatusEvaluator evaluator,
        DateTime nowUtc)
    {
        // Grid stability: enumerate ALL known systems even if a given system has no
        // probes in the window, or the UI shows a misaligned/dropped row. Systems seen in
        // probes and known systems are unioned, distinct so a system known from both sources
        // renders one row.
        var systems = probes.Select(p => p.System).Concat(knownSystems).Distinct()
            .OrderBy(s => s)
            .Select(system => new HealthSystemRecentModel(
                system,
                evaluator.FillMinuteStrip(probes.Where(p => p.System == system).ToList(), nowUtc, windowMinutes)
                    .Select(slot => new HealthMinuteModel(
                        slot.MinuteUtc, slot.Status, slot.Signal, slot.Availability))
                    .ToList()))
            .ToList();

        return new HealthRecentModel(pop, windowMinutes, systems);
    }

    /// <summary>red &gt; yellow &gt; green.</summary>
    private static string Worst(IEnumerable<string> statuses)
    {
        string? worst = null;
        foreach (var status in statuses)
        {
            // Red ranks highest, so the scan stops at the first one.
            if (status == "red")
            {
                return "red";
            }

            if (status == "yellow")
            {
                worst = "yellow";
            }
            else
            {
                // Any other status counts as green and only fills an empty result, so a
                // later yellow still replaces it.
                worst ??= "green";
            }
        }

        return worst ?? "green";
    }
}
