/*
 * Gathers the fixed snake_case keys stored as a machine's or pool's last error, and offers a check
 * for whether a key marks a failed start.
 */
namespace VelbeTec.Platform.Domain.Provisioning;

/// <summary>
/// The stable <c>Machine.last_error</c> / <c>Pool.last_error</c> taxonomy (design: <c>machine-pools/design.md §9</c>).
/// Stored as plain snake_case strings so the UI and later workstreams switch on a stable key.
/// </summary>
public static class PoolErrors
{
    public const string ProviderNotConfigured = "provider_not_configured";
    public const string ProviderStillListsMachines = "provider_still_lists_machines";
    public const string ExecutorSlugMissing = "executor_slug_missing";
    public const string CredentialNotIssued = "credential_not_issued";
    public const string LauncherImageMissing = "launcher_image_missing";
    public const string UplinkLost = "uplink_lost";
    public const string BootTimeout = "boot_timeout";
    public const string StartTimeout = "start_timeout";
    public const string StartupFailed = "startup_failed";
    public const string DnsNotRegistered = "dns_not_registered";
    public const string TlsCertificateNotIssued = "tls_certificate_not_issued";
    public const string UntrackedInstancesDestroyed = "untracked_instances_destroyed";
    public const string UntrackedInstancesKept = "untracked_instances_kept";
    public const string StartRetryBackoff = "start_retry_backoff";
    public const string StartRetriesExhausted = "start_retries_exhausted";
    public const string Released = "released";

    public const string ImagePullFailed = "image_pull_failed";
    public const string MachineRetirementManual = "machine_retirement_manual";

    /// <summary>
    /// Array.IndexOf compares strings by value with exact case, so "boot_timeout" yields true while
    /// "Boot_Timeout" or "released" yield false; a null argument returns false rather than reaching
    /// the lookup.
    /// </summary>
    public static bool IsFailedStart(string lastError) =>
        lastError is not null && Array.IndexOf(FailedStarts, lastError) >= 0;

    /// <summary>
    /// Only three keys count as failed starts; start_retry_backoff and start_retries_exhausted are
    /// not among them, so IsFailedStart returns false for both.
    /// </summary>
    public static readonly string[] FailedStarts = [BootTimeout, StartTimeout, StartupFailed];
}
