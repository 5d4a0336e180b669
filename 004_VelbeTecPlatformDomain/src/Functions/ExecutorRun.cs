namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Canonical valid <see cref="CloudFunction.ExecutorRun"/> values plus the declared
/// default (docs/develop-with-velbetec-local-play.md — "Executor-run classification").</summary>
public static class ExecutorRuns
{
    public const string CloudRun = "cloud-run";
    public const string StudioExternal = "studio-external";
    public const string PlatformPooled = "platform-pooled";

    /// <summary>DECLARED defaults only (what CloudFunction default-init + Portal ImportModel fall back
    /// on when no stronger signal is present) — never assigned to an ACTUAL persisted execution event,
    /// which may be a stronger runtime signal that disagrees with the declaration (studio-cli 011 T011).</summary>
    public const string DeclaredDefault = StudioExternal;

    /// <summary>
    /// The comparison is ordinal and case-sensitive, so "Cloud-Run" or padded values count as
    /// unknown.
    /// </summary>
    public static bool IsKnown(string? value) =>
        value == CloudRun || value == StudioExternal || value == PlatformPooled;

    /// <summary>All canonical executor_run values, for reuse instead of hardcoding the string list.</summary>
    public static readonly IReadOnlyList<string> All =
    [
        CloudRun,
        StudioExternal,
        PlatformPooled,
    ];
}

/// <summary>Pure classification helper (no IO) for the "is this execution billable to Cloud Run"
/// question usage-and-cost visibility's bills-correctly design separates everywhere (docs/ops-and-usage-console.md).</summary>
public static class ExecutorRun
{
    /// <summary>Effective executor for a function: every kind except game_server runs on cloud-run;
    /// a game_server keeps its stored value when known and otherwise falls back to the declared default.</summary>
    public static string Of(CloudFunction fn)
    {
        // A null or empty Kind is not "game_server", so it classifies as cloud-run here, whatever
        // ExecutorRun holds.
        if (fn.Kind != "game_server")
            return ExecutorRuns.CloudRun;
        // The null-forgiving operator holds because IsKnown is false for null. An unrecognized
        // stored string falls back to studio-external rather than being returned.
        return ExecutorRuns.IsKnown(fn.ExecutorRun) ? fn.ExecutorRun! : ExecutorRuns.DeclaredDefault;
    }

    /// <summary>True for every executor other than cloud-run (studio-external, platform-pooled,
    /// or null/unknown) — those bill as external compute, never as a platform Cloud Run charge.</summary>
    public static bool IsExternal(string? executorRun) => executorRun != ExecutorRuns.CloudRun;

    /// <summary>docs/develop-with-velbetec-local-play.md FR-8: "Remote eligibility is deploy-time"
    /// — a function with any stored runtime URL (LocalOverride target or CloudRunOverride) is never
    /// remote-eligible; callers use this (never bare `if (fn.RuntimeUrl…)`) so the intent reads.</summary>
    public static bool HasRuntimeUrl(string? runtimeUrl) => !string.IsNullOrWhiteSpace(runtimeUrl);
}
