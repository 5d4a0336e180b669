namespace VelbeTec.Platform.Application.Provisioning;
/// <summary>Parsed local operating-system inventory reported by a machine after its launcher has run.</summary>
public sealed record StartupReportRequest(
    string? Os,
    string? OsFamily,
    string? OsDistro,
    string? OsKernel,
    long? OsMemBytes);

/// <summary>Records the startup report of one machine deployment.</summary>
public interface IMachineStartupReportService
{
    /// <summary>
    /// Every field of the request is nullable, so a report may carry any subset of the inventory.
    /// </summary>
    Task RecordAsync(string projectId, string env, string deploymentId, StartupReportRequest req, CancellationToken ct);
}
