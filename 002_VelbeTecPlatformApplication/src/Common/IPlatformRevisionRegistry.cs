namespace VelbeTec.Platform.Application.Common;

/// <summary>
/// Registry of currently running Platform Service revision instances.
/// </summary>
public interface IPlatformRevisionRegistry
{
    Task RegisterAsync(PlatformRevisionInstance instance, CancellationToken ct);

    /// <summary>
    /// Returns null when no registered instance supersedes the given one.
    /// </summary>
    Task<PlatformRevisionInstance?> FindSupersedingAsync(PlatformRevisionInstance instance, CancellationToken ct);
}
