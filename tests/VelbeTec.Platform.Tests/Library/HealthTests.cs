/*
 * Checks the health read models, the status rules and the gateway invocation counters against
 * fixed times. Probes are built relative to T0 and fed to HealthReadModels and
 * HealthStatusEvaluator with default HealthOptions unless a test sets the cadence, and the
 * expected strips, colors and percentages follow from those defaults. The counter test moves the
 * clock between calls by capturing a local variable.
 */
using VelbeTec.Platform.Application.Health;
using VelbeTec.Platform.Application.PlatformRuntime;
using VelbeTec.Platform.Domain.Health;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L11: health read models and gateway runtime counters.</summary>
public class HealthTests
{
    private static readonly DateTime T0 = new(2025, 3, 1, 10, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Every probe is in pop eu at T0 plus the given minute and second, so (4, 20) is 10:04:20.
    /// </summary>
    private static HealthProbe Probe(string system, int minute, int second, string status, string? outcome = null) =>
        new() { System = system, Pop = "eu", Ts = T0.AddMinutes(minute).AddSeconds(second), Status = status, Outcome = outcome };

    [Fact]
    public void Recent_view_gap_fills_every_known_system_and_current_view_takes_the_worst()
    {
        var evaluator = new HealthStatusEvaluator(new HealthOptions());
        var probes = new[] { Probe("api", 4, 20, "green"), Probe("api", 5, 1, "yellow", outcome: "failed") };

        // Three minutes ending at 10:05:30 give minutes 10:03, 10:04 and 10:05; the known systems
        // add db, which has no probes.
        var recent = HealthReadModels.ToRecentModel("eu", 3, probes, ["db", "api"], evaluator, T0.AddMinutes(5).AddSeconds(30));

        // Systems come back sorted by name, not in the order they were given.
        Assert.Equal(["api", "db"], recent.Systems.Select(s => s.System));
        // 10:03 has no probe and reads red/unknown, 10:04 holds the green probe, and 10:05 the
        // yellow probe whose failed outcome becomes its availability.
        Assert.Equal(["red/unknown", "green/up", "yellow/failed"], recent.Systems[0].Minutes.Select(m => $"{m.Status}/{m.Availability}"));
        Assert.Equal(T0.AddMinutes(3), recent.Systems[0].Minutes[0].Minute);
        Assert.All(recent.Systems[1].Minutes, m => Assert.Equal("unknown", m.Availability));

        var current = HealthReadModels.ToCurrentModel([
            new("eu", "db", "yellow", "yellow", null, T0, 10),
            new("eu", "api", "green", "green", null, T0, 10),
        ], T0);
        // Overall takes the worst color, yellow here, and api is listed before db.
        Assert.Equal(("yellow", "api"), (current.Overall, current.Items[0].System));
        // The third field drives the overall color: one red value there turns the whole view red.
        Assert.Equal("red", HealthReadModels.ToCurrentModel([new("eu", "x", "green", "green", null, T0, 1), new("eu", "y", "red", "green", null, T0, 900)], T0).Overall);
        // A stale or missing row counts as green, so the overall view stays a color, also with no rows.
        Assert.Equal("green", HealthReadModels.ToCurrentModel([new("eu", "a", "stale", "green", null, T0, 900), new("eu", "b", "green", "green", null, T0, 1)], T0).Overall);
        Assert.Equal("green", HealthReadModels.ToCurrentModel([], T0).Overall);
    }

    [Fact]
    public void Status_rules_turn_yellow_on_load_or_restart_and_red_only_past_the_age_limit()
    {
        var evaluator = new HealthStatusEvaluator(new HealthOptions());
        // With default options a load of exactly 80 is still green while 80.5 turns yellow, and a
        // restart flag alone also turns yellow.
        Assert.Equal("green", evaluator.EvaluateWrite(new HealthSample(80, false, false)));
        Assert.Equal("yellow", evaluator.EvaluateWrite(new HealthSample(80.5, false, false)));
        Assert.Equal("yellow", evaluator.EvaluateWrite(new HealthSample(null, true, false)));

        // A green write stays green up to 180 seconds old and reads red at 181.
        Assert.Equal("green", evaluator.DeriveCurrent(T0, "green", null, T0.AddSeconds(180)));
        Assert.Equal("red", evaluator.DeriveCurrent(T0, "green", null, T0.AddSeconds(181)));
        // A restarting outcome turns a fresh green row yellow.
        Assert.Equal("yellow", evaluator.DeriveCurrent(T0, "green", "restarting", T0.AddSeconds(5)));
        // A strip of zero minutes is rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => evaluator.FillMinuteStrip([], T0, 0));

        // A three-minute cadence lets one probe cover its own minute and the next two.
        var slow = new HealthStatusEvaluator(new HealthOptions { CadenceSeconds = 180 });
        // The strip covers the four minutes ending at 10:04; the probe at 10:01 fills 10:01
        // through 10:03, and 10:04 has nothing, so it reads red.
        var strip = slow.FillMinuteStrip([Probe("api", 1, 0, "green")], T0.AddMinutes(4), 4);
        Assert.Equal(["green", "green", "green", "red"], strip.Select(s => s.Status));
    }

    [Fact]
    public void History_counts_failed_minutes_as_down_within_the_red_ones()
    {
        // Failed minutes count toward the red ones: on 3/2, red 10 with failed 4 leaves 6 unknown,
        // observed is 50 + 5 + 4 = 59, and availability is (59 - 4) / 59 = 93.22 percent.
        var history = HealthReadModels.ToHistoryModel("eu", 7, [
            new HealthDayRollup { System = "api", Day = new(2025, 3, 2), GreenMinutes = 50, YellowMinutes = 5, RedMinutes = 10, FailedMinutes = 4 },
            new HealthDayRollup { System = "api", Day = new(2025, 3, 1), RedMinutes = 3, FailedMinutes = 20 },
            new HealthDayRollup { System = "api", Day = new(2025, 3, 3) },
        ]);

        // Days come back in date order, so 3/1 is first although it was given second.
        var days = Assert.Single(history.Systems).Days;
        // On 3/1 failed is capped at the 3 red minutes, leaving no unknown minutes, 3 observed and
        // 0 percent availability.
        Assert.Equal((3, 0, 3, 0m), (days[0].FailedMinutes, days[0].UnknownMinutes, days[0].ObservedMinutes, days[0].ObservedAvailabilityPct!.Value));
        Assert.Equal((4, 6, 59, 93.22m), (days[1].FailedMinutes, days[1].UnknownMinutes, days[1].ObservedMinutes, days[1].ObservedAvailabilityPct!.Value));
        // A day with nothing observed has no availability rather than a percentage.
        Assert.Null(days[2].ObservedAvailabilityPct);
    }

    [Fact]
    public void Gateway_counters_count_calls_by_failure_kind_and_keep_the_last_reported_timings()
    {
        var now = T0;
        // The clock reads the local now, so each record call is stamped with whatever now holds at
        // that moment.
        var counters = new GatewayInvocationCounters(() => now);
        counters.RecordSuccess("fn_1", 12, 3);
        now = T0.AddMinutes(1);
        // A failure with no timings leaves the last duration and overhead as they were.
        counters.RecordFailure("fn_1", GatewayFailureKind.Timeout, null, null);
        counters.RecordFailure("fn_1", GatewayFailureKind.Upstream5xx, 40, null);
        // A call with a blank function id is not tracked, as the null lookup below shows.
        counters.RecordFailure("", GatewayFailureKind.Timeout, 1, 1);
        // All thousand concurrent successes must be counted, so no update may be lost.
        Parallel.For(0, 1000, _ => counters.RecordSuccess("fn_2", null, null));

        var s = counters.TryGet("fn_1")!;
        Assert.Equal((3L, 2L, 1L, 1L), (s.Invocations, s.Failures, s.Timeouts, s.Upstream5xx));
        // LastDurationMs is 40 from the 5xx failure, while LastOverheadMs stays 3 from the success
        // because no later fn_1 call reported an overhead.
        Assert.Equal((T0, T0.AddMinutes(1), 40, 3), (s.LastSuccessAt!.Value, s.LastFailureAt!.Value, s.LastDurationMs!.Value, s.LastOverheadMs!.Value));
        Assert.Equal(1000, counters.TryGet("fn_2")!.Invocations);
        Assert.Null(counters.TryGet(""));
        // Function ids are matched case-sensitively.
        Assert.Null(counters.TryGet("FN_1"));
    }
}
