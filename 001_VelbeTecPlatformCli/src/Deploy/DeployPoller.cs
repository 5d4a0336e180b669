using System.Net;
using System.Net.Http.Json;
using VelbeTec.Platform.Cli.Client;
using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Cli.Deploy;

/// <summary>Terminal state of the poll loop; maps 1:1 onto the existing exit contract (0/3/4/5).</summary>
public enum DeployPollStatus
{
    /// <summary>The platform reported the bundle is live (<c>phase == deployed</c>).</summary>
    Deployed,
    /// <summary>The platform reported a build/deploy failure (<c>phase == failed</c>).</summary>
    Failed,
    /// <summary>The overall deadline passed with the platform still working — a <b>local</b> budget, the deploy may complete.</summary>
    Timeout,
    /// <summary>The session could not be refreshed; re-run <c>velbetec deploy</c> to log in again. Ends polling as its
    /// own outcome, apart from Failed.</summary>
    SessionExpired,
}

/// <summary>
/// What one poll of <c>GET /api/v1/deployments/{id}</c> loop produced. Lives in the <c>.Client</c> assembly (not the
/// command class) so a golden-file contract test can drive it the same way the command does.
/// </summary>
public sealed record DeployPollOutcome(DeployPollStatus Status, string Message, TimeSpan Elapsed, DeploymentInfo? Last);

/// <summary>
/// Polls a deployment id until it reaches a terminal phase, with a deadline and transient-retry backoff. Pulled out of the
/// command class because the retry/deadline/refresh rules are exactly what contract-golden tests need to exercise without a
/// spawned binary or a live server.
/// </summary>
public sealed class DeployPoller
{
    /// <summary>
    /// One poll round-trip's own budget. The overall deadline (<c>--poll-timeout</c>, default 120s, ADR-20260709-036) only
    /// gets re-checked between polls — without a per-attempt cap a single hung GET would outlive it.
    /// </summary>
    public static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Consecutive failed polls (non-2xx status or transport/timeout error) before the lost-contact error is raised.
    /// Without this cap an unbounded retry would spin until the overall deadline even when the control plane is durably gone.
    /// </summary>
    public const int MaxConsecutiveFailures = 5;

    /// <summary>Exit code of the lost-contact error: the poll-timeout bucket (exit-code contract table).</summary>
    public const int LostContactExitCode = 4;

    /// <summary>
    /// Failure backoff is a fixed list, not doubling.
    /// </summary>
    internal static readonly TimeSpan[] FailureBackoff =
    [
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(4),
        TimeSpan.FromSeconds(8),
        TimeSpan.FromSeconds(8),
        TimeSpan.FromSeconds(8),
    ];

    private readonly HttpClient _http;
    private readonly TimeSpan _pollInterval;
    private readonly TimeSpan _requestTimeout;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;

    public DeployPoller(
        HttpClient http,
        TimeSpan? pollInterval = null,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        TimeSpan? requestTimeout = null)
    {
        _http = http;
        _pollInterval = pollInterval ?? TimeSpan.FromSeconds(3);
        _requestTimeout = requestTimeout ?? DefaultRequestTimeout;
        // The delay is injectable so tests can skip the real waits while keeping the same order of
        // calls.
        _delay = delay ?? ((d, ct) => Task.Delay(d, ct));
    }

    /// <summary>
    /// Transient poll failures (non-2xx, an empty/unparseable body, or a transport/timeout error) retry on the
    /// <see cref="FailureBackoff"/> schedule; the poller only stops once <see cref="MaxConsecutiveFailures"/> in a row have
    /// gone through, which raises a lost-contact <see cref="CliError"/>. An auth failure (401/403) on the poll GET is NOT
    /// retried: re-polling a deployment never recovers authentication, so the poller stops and surfaces
    /// <see cref="DeployPollStatus.SessionExpired"/> — a session-expired exit, not a lost-contact exit, since no further
    /// retry could help.
    /// </summary>
    public async Task<DeployPollOutcome> PollAsync(
        DeploymentInfo started,
        TimeSpan overallTimeout,
        Action<string, string, TimeSpan>? onPhase,
        CancellationToken ct)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var lastPhase = started.Phase;
        var lastMessage = started.Message;
        var last = started;
        // `queued` (and a never-relayed deployment) carry a null message.
        onPhase?.Invoke(lastPhase, lastMessage, sw.Elapsed);

        var consecutiveFailures = 0;
        var nextWait = _pollInterval;
        // The deadline is only checked at the top of each pass; one pass can still add a full
        // delay plus up to one request timeout beyond it.
        while (sw.Elapsed < overallTimeout)
        {
            // The wait comes before the first GET too, since the upload response already reported
            // the starting phase.
            await _delay(nextWait, ct);

            DeploymentInfo? info = null;
            using (var requestCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                requestCts.CancelAfter(_requestTimeout);
                try
                {
                    using var resp = await _http.GetAsync("/api/v1/deployments/" + Uri.EscapeDataString(started.Id), requestCts.Token);
                    if (resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                    {
                        // Returns the last phase message seen rather than a message for the
                        // 401/403 itself.
                        return new DeployPollOutcome(DeployPollStatus.SessionExpired, lastMessage, sw.Elapsed, last);
                    }

                    if (!resp.IsSuccessStatusCode)
                    {
                        nextWait = NextBackoff(started.Id, ref consecutiveFailures, $"HTTP {(int)resp.StatusCode}");
                        continue;
                    }

                    // A null or "null" body gives info == null, which is dealt with below as a
                    // transient failure.
                    info = await resp.Content.ReadFromJsonAsync<DeploymentInfo>(requestCts.Token);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // The user's Ctrl-C, not our per-request cap: without this the catch below would retry straight through it.
                    throw;
                }
                catch (OperationCanceledException)
                {
                    // Our own request cap fired (a hung handshake, or read, never returns). Retried rather than rethrown so the
                    // MaxConsecutiveFailures cap below is what actually bounds the wait: rethrowing here would leak the exception
                    // to the command's generic error handler unchanged, which it stops treating as a clean lost-contact failure
                    // (ADR-20260626-025).
                    nextWait = NextBackoff(started.Id, ref consecutiveFailures, $"poll request exceeded {_requestTimeout.TotalSeconds:0}s");
                    continue;
                }
                catch (HttpRequestException ex)
                {
                    nextWait = NextBackoff(started.Id, ref consecutiveFailures, ex.Message);
                    continue;
                }
                catch (System.Text.Json.JsonException ex)
                {
                    nextWait = NextBackoff(started.Id, ref consecutiveFailures, ex.Message);
                    continue;
                }
            }

            if (info is null)
            {
                nextWait = NextBackoff(started.Id, ref consecutiveFailures, "empty deployment payload");
                continue;
            }

            // Any good payload resets the failure count, so only failures in a row, never ones
            // spread across the poll, can raise lost contact.
            consecutiveFailures = 0;
            nextWait = _pollInterval;
            last = info;
            // Progress is reported only when phase or message changes, so a build sitting in one
            // phase adds no repeated lines.
            if (info.Phase != lastPhase || info.Message != lastMessage)
            {
                lastPhase = info.Phase;
                lastMessage = info.Message;
                onPhase?.Invoke(lastPhase, lastMessage, sw.Elapsed);
            }

            if (info.Phase == "deployed")
            {
                return new DeployPollOutcome(DeployPollStatus.Deployed, lastMessage, sw.Elapsed, info);
            }

            if (info.Phase == "failed")
            {
                return new DeployPollOutcome(DeployPollStatus.Failed, lastMessage, sw.Elapsed, info);
            }
        }

        // Carries the last good payload; on timeout the deployment may still finish on the server.
        return new DeployPollOutcome(DeployPollStatus.Timeout, lastMessage, sw.Elapsed, last);
    }

    private static TimeSpan NextBackoff(string deploymentId, ref int consecutiveFailures, string reason)
    {
        // Raises on the fifth failure in a row, so only the first four backoff entries (2, 4, 8,
        // 8s) are ever used before it throws.
        consecutiveFailures++;
        if (consecutiveFailures >= MaxConsecutiveFailures)
        {
            throw LostContact(deploymentId, consecutiveFailures, reason);
        }

        // With failures 1..4 the index is 0..3; Math.Min keeps the index in range if the cap and
        // the list length ever differ.
        return FailureBackoff[Math.Min(consecutiveFailures - 1, FailureBackoff.Length - 1)];
    }

    /// <summary>
    /// A sustained loss of control-plane contact while waiting on a deployment. NOT a build failure — the build is
    /// server-side and re-polling the deployment id recovers it.
    /// </summary>
    private static CliError LostContact(string deploymentId, int consecutiveFailures, string reason) =>
        new(
            "lost contact with the platform while waiting for the deployment",
            $"{consecutiveFailures} consecutive failures polling deployment {deploymentId} (last: {reason}).",
            $"the build may still be running server-side — check it with `velbetec fn deploys get {deploymentId}`.",
            "deploy_poll_lost_contact",
            LostContactExitCode,
            new Dictionary<string, string>(StringComparer.Ordinal) { ["deploymentId"] = deploymentId });
}
