using System.Collections.Concurrent;

namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// Thread-safe in-memory counter store for per-function gateway invocations.
/// Each instance is anchored to a <see cref="Since"/> timestamp and a fresh
/// <see cref="SeriesId"/>; a new series starts with every process, which lets
/// callers detect counter wraps by comparing <see cref="SeriesId"/>.
///
/// The observation entry points — <see cref="RecordSuccess"/>,
/// <see cref="RecordFailure"/>, <see cref="TryGet"/> — ignore an empty
/// function id and can be invoked on the hot path.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item><description>State lives in <see cref="ConcurrentDictionary{TKey,TValue}"/> keyed by
/// function id; per-function fields are mutated through
/// <see cref="Interlocked"/>.</description></item>
/// <item><description>Counters are strictly per-process; the clock is the
/// injected clock delegate (defaults to <see cref="DateTime.UtcNow"/>).</description></item>
/// <item><description>Process-level memory only — cross-process
/// aggregation is out of scope.</description></item>
/// </list>
/// </remarks>
public sealed class GatewayInvocationCounters
{
    /// <summary>
    /// Ordinal keys make ids that differ only in case separate counters.
    /// </summary>
    private readonly ConcurrentDictionary<string, Counter> _byFunction = new(StringComparer.Ordinal);
    private readonly Func<DateTime> _clock;

    /// <summary>
    /// Initializes a new counter store anchored at process start.
    /// </summary>
    /// <param name="clock">Injectable clock for tests: defaults to <see cref="DateTime.UtcNow"/>.</param>
    public GatewayInvocationCounters(
        Func<DateTime>? clock = null)
    {
        _clock = clock ?? (() => DateTime.UtcNow);
        Since = _clock();
        // Eight hex characters of a fresh GUID; the "N" format has no hyphens.
        SeriesId = Guid.NewGuid().ToString("N")[..8];
    }

    /// <summary>
    /// Process-start anchor — for the gateway this is the boot timestamp.
    /// Stays stable for the lifetime of the process.
    /// </summary>
    public DateTime Since { get; }

    /// <summary>
    /// Per-process identifier of this counter series. Stays stable across the
    /// process lifetime; the value is fresh on every restart, which
    /// lets observers detect counter rolls.
    /// </summary>
    public string SeriesId { get; }

    /// <summary>
    /// Increments the counter for <paramref name="functionId"/> and stamps the most recent
    /// successful invocation timestamp.
    /// </summary>
    /// <param name="functionId">Stable function registry identifier.</param>
    /// <param name="durationMs">Total gateway-side elapsed time, if known.</param>
    /// <param name="overheadMs">Gateway-side overhead, if known.</param>
    public void RecordSuccess(string functionId, int? durationMs, int? overheadMs)
    {
        // A null or empty id records nothing and creates no entry.
        if (string.IsNullOrEmpty(functionId))
        {
            return;
        }

        // Under contention the factory may run more than once, but only one Counter is kept for
        // the id.
        var counter = _byFunction.GetOrAdd(functionId, _ => new Counter());

        Interlocked.Increment(ref counter.Invocations);
        // Snapshot labels these ticks as UTC whatever the clock returned, so the injected clock
        // must supply UTC times.
        Interlocked.Exchange(
            ref counter.LastSuccessTicks, _clock().Ticks);
        StampLast(counter, durationMs, overheadMs);
    }

    /// <summary>
    /// Increments the counter for <paramref name="functionId"/> and stamps the most recent
    /// failure timestamp. Categorised counters increment by the supplied
    /// <paramref name="kind"/> in addition to the base <see cref="FunctionCounterSnapshot.Failures"/>.
    /// </summary>
    /// <param name="functionId">Stable function registry identifier.</param>
    /// <param name="kind">Broad gateway-side failure class.</param>
    /// <param name="durationMs">Total gateway-side elapsed time, if known.</param>
    /// <param name="overheadMs">Gateway-side overhead, if known.</param>
    public void RecordFailure(
        string functionId,
        GatewayFailureKind kind,
        int? durationMs,
        int? overheadMs)
    {
        if (string.IsNullOrEmpty(functionId))
        {
            return;
        }

        var counter = _byFunction.GetOrAdd(functionId, _ => new Counter());

        // Invocations is bumped before Failures, so the stored Failures count never exceeds
        // Invocations.
        Interlocked.Increment(ref counter.Invocations);
        Interlocked.Increment(ref counter.Failures);

        // Other failure kinds count only toward Failures and Invocations.
        switch (kind)
        {
            case GatewayFailureKind.Timeout:
                {
                    Interlocked.Increment(ref counter.Timeouts);
                    break;
                }

            case GatewayFailureKind.Upstream5xx:
                {
                    Interlocked.Increment(ref counter.Upstream5xx);
                    break;
                }
        }

        Interlocked.Exchange(
            ref counter.LastFailureTicks, _clock().Ticks);
        StampLast(counter, durationMs, overheadMs);
    }

    /// <summary>
    /// Allocates a zero snapshot when no observations occurred.
    /// Callers can render this when a tracked function has not yet been exercised.
    /// </summary>
    /// <returns>Fresh zero snapshot.</returns>
    public FunctionCounterSnapshot Empty()
    {
        // No entry is created, so TryGet still returns null for the function afterwards.
        return new FunctionCounterSnapshot(
            Since: Since,
            SeriesId: SeriesId,
            Invocations: 0,
            Failures: 0,
            Timeouts: 0,
            Upstream5xx: 0,
            LastSuccessAt: null,
            LastFailureAt: null,
            LastDurationMs: null,
            LastOverheadMs: null);
    }

    /// <summary>
    /// Reads the current snapshot for <paramref name="functionId"/>, or <c>null</c> when
    /// the counter store has never observed the function. The snapshot is a copy —
    /// subsequent observations don't mutate the returned instance.
    /// </summary>
    /// <param name="functionId">Function identifier.</param>
    /// <returns>The current snapshot, or <c>null</c> when no observations exist.</returns>
    public FunctionCounterSnapshot? TryGet(string functionId)
    {
        // An empty id gives the same null as a function that was never observed.
        if (string.IsNullOrEmpty(functionId)
            || !_byFunction.TryGetValue(functionId, out var counter))
        {
            return null;
        }

        return Snapshot(counter);
    }

    /// <summary>
    /// Builds an immutable <see cref="FunctionCounterSnapshot"/> from a counter,
    /// reading each per-counter field atomically.
    /// </summary>
    private FunctionCounterSnapshot Snapshot(Counter c)
    {
        // Fields are read one at a time, not under a lock, so a snapshot taken during a concurrent
        // call can mix values from before and after it. For example, Failures may briefly read
        // higher than Invocations.
        var lastSuccessTicks = Interlocked.Read(in c.LastSuccessTicks);
        var lastFailureTicks = Interlocked.Read(in c.LastFailureTicks);
        var lastDuration = Interlocked.Read(in c.LastDurationMs);
        var lastOverhead = Interlocked.Read(in c.LastOverheadMs);

        return new FunctionCounterSnapshot(
            Since: Since,
            SeriesId: SeriesId,
            Invocations: Interlocked.Read(in c.Invocations),
            Failures: Interlocked.Read(in c.Failures),
            Timeouts: Interlocked.Read(in c.Timeouts),
            Upstream5xx: Interlocked.Read(in c.Upstream5xx),
            LastSuccessAt: lastSuccessTicks == 0
                ? null
                : new DateTime(lastSuccessTicks, DateTimeKind.Utc),
            LastFailureAt: lastFailureTicks == 0
                ? null
                : new DateTime(lastFailureTicks, DateTimeKind.Utc),
            LastDurationMs: lastDuration < 0 ? null : (int)lastDuration,
            LastOverheadMs: lastOverhead < 0 ? null : (int)lastOverhead);
    }

    private static void StampLast(
        Counter c,
        int? durationMs,
        int? overheadMs)
    {
        // A null duration or overhead leaves the previous value in place. The Last fields
        // therefore describe the latest call that reported them, which may not be the latest call.
        switch (durationMs)
        {
            case { } d:
                {
                    Interlocked.Exchange(
                        ref c.LastDurationMs, d);
                    break;
                }
        }
        switch (overheadMs)
        {
            case { } o:
                {
                    Interlocked.Exchange(
                        ref c.LastOverheadMs, o);
                    break;
                }
        }
    }

    private sealed class Counter
    {
        public long Invocations;
        public long Failures;
        /// <summary>
        /// -1 means no duration reported yet, and Snapshot turns any negative value into null, so a
        /// negative duration passed in also reads back as null.
        /// </summary>
        public long LastDurationMs = -1;
        public long LastFailureTicks;
        public long LastOverheadMs = -1;
        /// <summary>
        /// Zero ticks means never stamped, and Snapshot maps it to null, so a clock returning
        /// DateTime.MinValue would look the same as no success at all.
        /// </summary>
        public long LastSuccessTicks;
        public long Timeouts;
        public long Upstream5xx;
    }
}
