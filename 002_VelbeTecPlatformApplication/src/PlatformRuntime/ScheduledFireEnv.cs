namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// The pure resolution rule for the <c>__env</c> a scheduled invocation carries.
/// </summary>
public static class ScheduledFireEnv
{
    /// <summary>
    /// The last-resort <c>__env</c>, used when nothing else resolves it.
    /// </summary>
    public const string Fallback = "prod";

    /// <summary>
    /// The envs tried, in order, against the Cloud Run service the export URL names.
    /// </summary>
    private static readonly string[] Candidates =
    [
        "prod",
        "dev",
        "staging",
    ];

    /// <summary>
    /// Resolves the <c>__env</c> for a scheduled invocation, in order of how much the dispatcher knows:
    /// the caller's <c>env</c>; the <c>env</c> the export was deployed carrying; the bundle recovered from
    /// the Cloud Run service the export URL names; and finally <see cref="Fallback"/>.
    /// </summary>
    public static string Resolve(
        string? env,
        string? deployedEnv,
        string? cloudRunService,
        string orgId,
        string projectId,
        string functionSlug)
    {
        // A whitespace-only env counts as unset; a set one is returned untrimmed.
        if (!string.IsNullOrWhiteSpace(env))
        {
            return env;
        }
        if (!string.IsNullOrWhiteSpace(deployedEnv))
        {
            return deployedEnv;
        }
        // Without a service, org and slug there is no name to match candidates against.
        if (!string.IsNullOrWhiteSpace(cloudRunService) && !string.IsNullOrWhiteSpace(orgId) && !string.IsNullOrWhiteSpace(functionSlug))
        {
            // The first match wins, so prod is preferred if two envs produce the same name.
            foreach (var candidate in Candidates)
            {
                // The comparison is ordinal, so the service name must match exactly, case
                // included.
                if (string.Equals(
                        CloudRunNaming.ServiceName(orgId, projectId, candidate, functionSlug),
                        cloudRunService,
                        StringComparison.Ordinal))
                {
                    return candidate;
                }
            }
        }
        // Also reached when the service matches none of the candidate envs.
        return Fallback;
    }
}
