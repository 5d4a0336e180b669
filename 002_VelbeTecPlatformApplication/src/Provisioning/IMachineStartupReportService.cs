namespace VelbeTec.Platform.Application.Provisioning;
/// <summary>Records the startup report of one machine deployment.</summary>
public interface IMachineStartupReportService
{
    Task RecordAsync(string projectId, string env, string deploymentId, StartupReportRequest req, CancellationToken ct);
}
