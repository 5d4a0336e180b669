/*
 * Declares function management for a project environment: dashboard, paged listing, create, read,
 * update and delete, lifecycle changes, code upload with build-status polling, metrics, alert
 * rules, triggers and a per-function dead-letter queue. Calls that change the function, its alerts
 * or its triggers take an OperatorRef actor. CreateAsync, UploadCodeAsync, TestTriggerAsync and
 * the DLQ members take no actor.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Records;

namespace VelbeTec.Platform.Application.Abstractions;

[ExampleLocked]
public interface IFunctionsService
{
    Task<FunctionsDashboardDto> GetDashboardAsync(string projectId, string env, CancellationToken ct);
    Task<Page<FunctionSummaryDto>> ListAsync(string projectId, string env, FunctionsFilter f, CancellationToken ct);
    Task<FunctionDto> GetAsync(string projectId, string env, string functionId, CancellationToken ct);
    Task<FunctionDto> CreateAsync(string projectId, string env, CreateFunctionRequest req, CancellationToken ct);
    Task<FunctionDto> UpdateAsync(string projectId, string env, string functionId, UpdateFunctionRequest req, OperatorRef actor, CancellationToken ct);
    /// <summary>
    /// DeleteAsync returns a FunctionDto. The alert, trigger and DLQ deletes return nothing.
    /// </summary>
    Task<FunctionDto> DeleteAsync(string projectId, string env, string functionId, OperatorRef actor, CancellationToken ct);
    Task<FunctionDto> EnableAsync(string projectId, string env, string functionId, OperatorRef actor, CancellationToken ct);
    Task<FunctionDto> DisableAsync(string projectId, string env, string functionId, OperatorRef actor, CancellationToken ct);
    /// <summary>
    /// RedeployAsync and RollbackAsync return a DeployDto rather than a FunctionDto.
    /// </summary>
    Task<DeployDto> RedeployAsync(string projectId, string env, string functionId, OperatorRef actor, CancellationToken ct);
    Task<DeployDto> RollbackAsync(string projectId, string env, string functionId, RollbackRequest req, OperatorRef actor, CancellationToken ct);
    Task<FunctionDto> ScaleAsync(string projectId, string env, string functionId, ScaleFunctionRequest req, OperatorRef actor, CancellationToken ct);
    Task<FunctionCodeDto> GetCodeAsync(string projectId, string env, string functionId, CancellationToken ct);
    /// <summary>
    /// Returns the same EnqueueBuildResultDto type as IFirebaseCloudBuildQueue.EnqueueAsync. The
    /// build is then read through GetBuildStatusAsync by buildId under the same function.
    /// </summary>
    Task<EnqueueBuildResultDto> UploadCodeAsync(string projectId, string env, string functionId, UploadCodeRequest req, CancellationToken ct);
    Task<BuildStatusDto> GetBuildStatusAsync(string projectId, string env, string functionId, string buildId, CancellationToken ct);
    /// <summary>
    /// window is a plain string, so this signature does not constrain its values.
    /// </summary>
    Task<FunctionMetricsDto> GetMetricsAsync(string projectId, string env, string functionId, string window, CancellationToken ct);
    Task<IReadOnlyList<AlertRuleDto>> ListAlertsAsync(string projectId, string env, string functionId, CancellationToken ct);
    Task<AlertRuleDto> CreateAlertAsync(string projectId, string env, string functionId, CreateAlertRequest req, OperatorRef actor, CancellationToken ct);
    Task<AlertRuleDto> UpdateAlertAsync(string projectId, string env, string functionId, string alertId, UpdateAlertRequest req, OperatorRef actor, CancellationToken ct);
    Task DeleteAlertAsync(string projectId, string env, string functionId, string alertId, OperatorRef actor, CancellationToken ct);

    Task<IReadOnlyList<TriggerDto>> ListTriggersAsync(string projectId, string env, string functionId, CancellationToken ct);
    /// <summary>
    /// Triggers use TriggerDto as both input and output. The update call also takes triggerId as a
    /// separate argument.
    /// </summary>
    Task<TriggerDto> CreateTriggerAsync(string projectId, string env, string functionId, TriggerDto req, OperatorRef actor, CancellationToken ct);
    Task<TriggerDto> UpdateTriggerAsync(string projectId, string env, string functionId, string triggerId, TriggerDto req, OperatorRef actor, CancellationToken ct);
    Task DeleteTriggerAsync(string projectId, string env, string functionId, string triggerId, OperatorRef actor, CancellationToken ct);
    /// <summary>
    /// Runs a trigger with a dictionary body whose values may be null. It returns a
    /// RunFunctionResultDto and takes no actor.
    /// </summary>
    Task<RunFunctionResultDto> TestTriggerAsync(string projectId, string env, string functionId, string triggerId, Dictionary<string, object?> body, CancellationToken ct);

    /// <summary>
    /// triggerId is nullable. Function DLQ entries are single events addressed by eventId, not
    /// batches as in forwarders.
    /// </summary>
    Task<IReadOnlyList<DlqEventDto>> ListDlqAsync(string projectId, string env, string functionId, string? triggerId, CancellationToken ct);
    Task RetryDlqAsync(string projectId, string env, string functionId, string eventId, CancellationToken ct);
    Task DropDlqAsync(string projectId, string env, string functionId, string eventId, CancellationToken ct);
    Task BulkDlqAsync(string projectId, string env, string functionId, BulkDlqRequest req, CancellationToken ct);
}
