namespace VelbeTec.Platform.Cli.Publish;

/// <summary>One service's publish as the scheduler records it. <see cref="Succeeded"/> marks the publish green.</summary>
public sealed record PublishRunResult(PublishAction Action, Deploy.DeployOutcome? Outcome, string Error, bool WasSkipped = false)
{
    /// <summary>The <c>status</c> an unattempted service carries in the report — never run, skipped on purpose.</summary>
    public const string SkippedStatus = "skipped";

    /// <summary>A service that was never attempted: the session expired while an earlier deploy ran.</summary>
    public static PublishRunResult Skipped(PublishAction action) =>
        new(action, null, "skipped: the session expired earlier in this run", WasSkipped: true);

    /// <summary>
    /// Outcome alone decides success; a skipped or errored service has a null Outcome and so is
    /// never green.
    /// </summary>
    public bool Succeeded => Outcome is not null && Outcome.Succeeded;

    /// <summary>The session died on this service — the run stops the remaining queue.</summary>
    public bool SessionExpired => Outcome?.SessionExpired == true;

    /// <summary>
    /// A skip wins over any outcome, and a service with neither a skip nor an outcome reads as
    /// "error".
    /// </summary>
    public string Status => WasSkipped ? SkippedStatus : Outcome?.Status ?? "error";
}

public static class PublishScheduler
{
    /// <summary>
    /// Runs the deploys, <paramref name="parallel"/> at a time; one or less runs them in order. Workers pull from a
    /// queue, so a fast service never sits behind a slow one. Results come back in plan order whatever the completion
    /// order was. A <c>session_expired</c> deploy stops the remaining queue, and the services that then go
    /// unattempted are reported as skipped.
    /// </summary>
    public static async Task<IReadOnlyList<PublishRunResult>> RunAsync(
        IReadOnlyList<PublishAction> plan,
        int parallel,
        Func<PublishAction, int, Task<PublishRunResult>> runOne,
        CancellationToken ct)
    {
        // Each slot is written by exactly one deploy or skip, so plan order survives whatever
        // order the workers finish in.
        var results = new PublishRunResult[plan.Count];

        // Zero or a negative degree falls into the sequential path rather than giving the
        // semaphore a count it would reject.
        if (parallel <= 1)
        {
            var aborted = false;
            for (var i = 0; i < plan.Count; i++)
            {
                if (aborted)
                {
                    results[i] = PublishRunResult.Skipped(plan[i]);
                    continue;
                }
                results[i] = await runOne(plan[i], i);
                // Once a deploy reports an expired session every later service is marked skipped
                // without being run.
                aborted = results[i].SessionExpired;
            }
            return results;
        }

        // Linked to the caller's token, so either the caller cancelling or an expired session
        // stops the deploys still queued.
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(ct);
        using var gate = new SemaphoreSlim(parallel, parallel);
        await Task.WhenAll(plan.Select(async (action, index) =>
        {
            try
            {
                // A task waiting here when the stop fires is cancelled and never takes a slot, so
                // there must be no release for it.
                await gate.WaitAsync(stop.Token);
            }
            catch (OperationCanceledException)
            {
                results[index] = PublishRunResult.Skipped(action);
                return;
            }

            try
            {
                // A task can get its slot just as another one cancels; this check keeps it from
                // starting a deploy after the stop.
                if (stop.IsCancellationRequested)
                {
                    results[index] = PublishRunResult.Skipped(action);
                    return;
                }
                results[index] = await runOne(action, index);
                if (results[index].SessionExpired)
                {
                    // Deploys already running are left to finish; only those still waiting or not
                    // yet started become skips.
                    stop.Cancel();
                }
            }
            finally
            {
                // Sits in finally so a throwing runOne still frees its slot and the other workers
                // can carry on.
                gate.Release();
            }
        }));
        return results;
    }
}
