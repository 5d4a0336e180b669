using System.Diagnostics;
using System.Globalization;

namespace VelbeTec.Platform.Application.Common;

/// <summary>Per-call capture of the server-side phases named by the <c>Server-Timing</c> response header.
/// It is installed per request through <see cref="Begin"/> and read by the HTTP layer. It is scoped to the
/// async flow of the request carrying it, so one operation's phases never appear on a concurrent request's response.
///
/// Phase names are an open set: this type records whatever the instrumented code chooses and emits it verbatim,
/// and the request-latency intent does not pin the catalogue. The names below are the workspace save path's
/// vocabulary — keeping them here means a cloud regression
/// can be confirmed from the response headers alone.</summary>
public sealed class ServerTiming
{
    public const string Lookup = "lookup";
    public const string Accept = "accept";
    public const string PersistWait = "persist-wait";

    /// <summary>The request's own wall time. The gateway supplies one
    /// but it covers the whole serving path and is coarse at millisecond resolution; measuring here is what separates
    /// "the handler is slow" from "everything is slow on the network".</summary>
    public const string Total = "total";

    /// <summary>Installs a timing accumulator for the calling request and returns it.</summary>
    public static ServerTiming Begin()
        => CurrentRequest.Value = new ServerTiming();

    /// <summary>Runs <paramref name="work"/> and charges its wall time, under <paramref name="step"/>, to the current
    /// request's accumulator. With no accumulator installed the work just runs, so instrumented code does not care
    /// whether it is being measured.</summary>
    public static async Task<T> MeasureAsync<T>(string step, Func<Task<T>> work)
    {
        var timing = CurrentRequest.Value;
        if (timing is null) return await work();

        var started = Stopwatch.GetTimestamp();
        try
        {
            return await work();
        }
        finally
        {
            // Charged in finally, so a step that throws or is cancelled still shows the time it
            // took.
            timing.Add(step, Stopwatch.GetElapsedTime(started));
        }
    }

    /// <summary>Adds <paramref name="elapsed"/> to the step's running total. Repeated spans of one phase are summed
    /// because the header reports where time went, not how many times something ran.</summary>
    public void Add(string step, TimeSpan elapsed)
    {
        // Locked because steps measured concurrently within one request, such as work joined with
        // Task.WhenAll, share this one accumulator.
        lock (_sync)
        {
            // A repeated name keeps its first slot, so the header lists phases in first-recorded
            // order with summed durations.
            var index = _steps.FindIndex(s => s.Name == step);
            if (index < 0) _steps.Add((step, elapsed));
            else _steps[index] = (step, _steps[index].Elapsed + elapsed);
        }
    }

    /// <summary>The header value: the accumulated phases in RECORDED order — handler time that belongs to no
    /// recorded phase stays visible as the gap between these and the <see cref="Total"/>.</summary>
    public string Header(TimeSpan total)
    {
        lock (_sync)
        {
            // Total always comes last, even if a step already used the name "total". For example,
            // lookup 1.5 ms with a total of 4.25 ms gives "lookup;dur=1.5, total;dur=4.25". The
            // invariant culture keeps the decimal point a dot.
            IEnumerable<(string Name, TimeSpan Elapsed)> all = _steps.Append((Total, total));
            return string.Join(", ", all.Select(s =>
                $"{s.Name};dur={s.Elapsed.TotalMilliseconds.ToString("0.###", CultureInfo.InvariantCulture)}"));
        }
    }

    private readonly object _sync = new();
    private readonly List<(string Name, TimeSpan Elapsed)> _steps = new();

    /// <summary>
    /// A value set by Begin flows into awaits and tasks started after it, but not back out of an
    /// async method that set it. Begin must therefore run in the request's outer flow before any
    /// MeasureAsync.
    /// </summary>
    private static readonly AsyncLocal<ServerTiming?> CurrentRequest = new();
}
