using VelbeTec.Platform.Cli.Configuration;

namespace VelbeTec.Platform.Cli.Deploy;

/// <summary>
/// The terminal state of a <c>velbetec deploy</c> once <c>--help</c>, a usage error and a plain config miss are out of
/// the picture. Exit codes are README's table: 0 deployed (or detached), 1 user/bundle error, 2 platform API error, 3 the
/// platform reported the build failed, 4 the poll timed out or lost contact, 5 the session expired with no refresh token.
/// </summary>
public sealed record DeployOutcome(string Status, string Slug, string? DeploymentId, string? Message, TimeSpan Elapsed, int ExitCode)
{
    /// <summary>The <c>status</c> value of a deploy whose session expired while it was being polled.</summary>
    public const string SessionExpiredStatus = "session_expired";

    /// <summary>Exit code of that outcome: the exit-5 row of the exit-code table.</summary>
    public const int SessionExpiredExitCode = 5;

    /// <summary>
    /// Detached counts as succeeded too, since it also carries exit 0.
    /// </summary>
    public bool Succeeded => ExitCode == ExitCodes.Success;

    /// <summary>
    /// The poll's session-expiry case is not a 401-retry shape: the poll GET is not retried on 401, and re-polling a
    /// deployment cannot recover authentication — only re-issuing the deploy can (ADR-20260626-021). So it is a
    /// first-class outcome on the existing exit-5 contract rather than a hard error.
    /// </summary>
    public bool SessionExpired => ExitCode == SessionExpiredExitCode;

    public static DeployOutcome Detached(string slug, string deploymentId, TimeSpan elapsed) =>
        new("detached", slug, deploymentId, Message: null, elapsed, ExitCode: ExitCodes.Success);

    /// <summary>
    /// Any status not named above, currently only SessionExpired, falls into the exit-5
    /// session-expired outcome.
    /// </summary>
    public static DeployOutcome FromPoll(string slug, string deploymentId, DeployPollOutcome poll) => poll.Status switch
    {
        DeployPollStatus.Deployed => new DeployOutcome("deployed", slug, deploymentId, poll.Message, poll.Elapsed, ExitCode: ExitCodes.Success),
        // The completed deploy's error field (often multi-line build output) travels as the message.
        DeployPollStatus.Failed => new DeployOutcome("failed", slug, deploymentId, poll.Message, poll.Elapsed, ExitCode: 3),
        DeployPollStatus.Timeout => new DeployOutcome("timeout", slug, deploymentId, poll.Message, poll.Elapsed, ExitCode: 4),
        _ => new DeployOutcome(SessionExpiredStatus, slug, deploymentId, poll.Message, poll.Elapsed, ExitCode: SessionExpiredExitCode),
    };

    /// <summary>
    /// <c>function_url</c> is only emitted once the deployment is deployed or detached; a failed or timed-out deploy has no
    /// reachable URL (ADR-20260626-036).
    /// </summary>
    public object ToPayload(CliConfig cfg)
    {
        // Compares against the status strings set by Detached and FromPoll, so those literals have
        // to stay in step with this check.
        var running = Status is "deployed" or "detached";
        return new
        {
            status = Status,
            slug = Slug,
            deployment_id = DeploymentId,
            elapsed_seconds = Math.Round(Elapsed.TotalSeconds, 1),
            function_url = running ? cfg.PublicFunctionUrl(Slug) : null,
            message = Message,
        };
    }
}
