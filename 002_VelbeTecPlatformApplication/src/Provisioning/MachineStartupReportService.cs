/*
 * Stores a start-up report from a machine and, when the report says failed, takes the still-live
 * machine to draining and records startup_failed as its last error. Each call validates the
 * request, loads the machine and checks its project and env, saves the report, and only then
 * considers a transition. The transition is conditional on the state that was read, so a
 * concurrent change makes the call return quietly.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Records machine start-up reports and, when one reports failure, takes the
/// machine out of rotation (draining) so the reconciler replaces it.
/// </summary>
public sealed class MachineStartupReportService : IMachineStartupReportService
{
    private readonly IPoolMachineStore _machines;
    private readonly ILogger _logger;
    private readonly Func<DateTime> _now;

    public MachineStartupReportService(
        IPoolMachineStore machines,
        ILogger<MachineStartupReportService>? logger = null,
        Func<DateTime>? now = null)
    {
        _machines = machines;
        _logger = logger ?? NullLogger<MachineStartupReportService>.Instance;
        _now = now ?? (static () => DateTime.UtcNow);
    }

    /// <inheritdoc />
    public async Task RecordAsync(
        string projectId, string env, string deploymentId, StartupReportRequest req, CancellationToken ct)
    {
        Validate(req);
        var machine = await _machines.GetAsync(deploymentId, ct).ConfigureAwait(false);
        // A machine in another project or env gets the same NotFound as an unknown id.
        if (machine is null
            || !string.Equals(machine.ProjectId, projectId, StringComparison.Ordinal)
            || !string.Equals(machine.Env, env, StringComparison.Ordinal))
            throw DomainException.NotFound("Pool machine");

        // One timestamp is shared by the report, the transition and the last-error write.
        var at = _now();
        var report = new MachineStartupReport
        {
            Phase = req.Phase,
            Status = req.Status,
            ExitCode = req.ExitCode,
            Detail = Cap(req.Detail),
            At = at,
            Source = "machine",
        };
        // The report is saved before the failure checks, so ok reports and failures on machines
        // that are no longer live are still kept.
        await _machines.SetStartupReportAsync(machine.Id, report, at, ct).ConfigureAwait(false);

        if (report.Status != "failed") return;
        // A machine that is no longer live, or already draining, has nothing
        // left to transition.
        if (!MachineStates.IsLive(machine.State) || machine.State == "draining") return;
        // The transition applies only if the machine is still in the state read above; if it
        // fails, no last error is written and nothing is logged.
        if (!await _machines.TryTransitionAsync(
                machine.Id, machine.State, "draining", at,
                providerMachineId: null, ct).ConfigureAwait(false))
            return; // raced another transition of the machine
        await _machines.SetLastErrorAsync(machine.Id, "startup_failed", at, ct).ConfigureAwait(false);
        _logger.LogWarning(
            "machine start-up failed before uplink_hello: pool={PoolId} project={ProjectId} env={Env} " +
            "machine={MachineId} phase={Phase} exit_code={ExitCode}; it leaves rotation and the " +
            "reconciler requests a replacement",
            machine.PoolId, machine.ProjectId, machine.Env, machine.Id, report.Phase, report.ExitCode);
    }

    /// <summary>Keeps the tail of a long detail: the tail names the failure.</summary>
    internal static string? Cap(string? detail)
    {
        if (string.IsNullOrEmpty(detail)) return null;
        // For example, a detail of 5000 characters keeps its last 4096 (indices 904 to 4999),
        // while an empty one is stored as null.
        return detail.Length <= 4096
            ? detail
            : detail[^4096..];
    }

    private static void Validate(StartupReportRequest req)
    {
        // Both fields are checked before throwing, so a single validation error can name phase and
        // status together.
        var errors = new Dictionary<string, string[]>(StringComparer.Ordinal);
        if (!StartupPhases.IsReportedByTheMachine(req.Phase))
            errors["phase"] =
                ["phase must be one of: " + string.Join(", ", StartupPhases.ReportedByTheMachine) + "."];
        if (!StartupStatuses.IsReportable(req.Status))
            errors["status"] = ["status must be 'ok' or 'failed'."];
        if (errors.Count > 0) throw DomainException.Validation(errors);
    }
}
