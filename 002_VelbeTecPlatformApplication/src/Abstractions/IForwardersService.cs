/*
 * Declares management of analytics forwarders in a project environment: create, read, update and
 * delete, enable and disable, a test call, per-forwarder rules and a dead-letter queue. Every
 * member except ListKindsAsync takes projectId and env. The rule and DLQ members also take a
 * forwarderId, so through this interface rules and DLQ batches are reached only via their
 * forwarder.
 */
using VelbeTec.Platform.Application.Analytics;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IForwardersService
{
    Task<IReadOnlyList<ForwarderDto>> ListAsync(string projectId, string env, CancellationToken ct);
    /// <summary>
    /// This member is not scoped to any project or environment.
    /// </summary>
    Task<IReadOnlyList<ForwarderKindDto>> ListKindsAsync(CancellationToken ct);
    Task<ForwarderDto> CreateAsync(string projectId, string env, CreateForwarderRequest req, CancellationToken ct);
    Task<ForwarderDto> GetAsync(string projectId, string env, string forwarderId, CancellationToken ct);
    Task<ForwarderDto> UpdateAsync(string projectId, string env, string forwarderId, UpdateForwarderRequest req, CancellationToken ct);
    Task<ForwarderDto> EnableAsync(string projectId, string env, string forwarderId, CancellationToken ct);
    /// <summary>
    /// DisableAsync is the only member with an actor. It is an optional OperatorRef placed after
    /// the cancellation token, so callers may omit it and it defaults to null.
    /// </summary>
    Task<ForwarderDto> DisableAsync(string projectId, string env, string forwarderId, DisableForwarderRequest req,
        CancellationToken ct, VelbeTec.Platform.Application.Functions.OperatorRef? actor = null);
    /// <summary>
    /// Returns a ForwarderTestResultDto rather than the forwarder itself.
    /// </summary>
    Task<ForwarderTestResultDto> TestAsync(string projectId, string env, string forwarderId, CancellationToken ct);
    Task DeleteAsync(string projectId, string env, string forwarderId, CancellationToken ct);
    Task<IReadOnlyList<ForwarderRuleDto>> ListRulesAsync(string projectId, string env, string forwarderId, CancellationToken ct);
    Task<ForwarderRuleDto> CreateRuleAsync(string projectId, string env, string forwarderId, CreateForwarderRuleRequest req, CancellationToken ct);
    Task<ForwarderRuleDto> UpdateRuleAsync(string projectId, string env, string forwarderId, string ruleId, UpdateForwarderRuleRequest req, CancellationToken ct);
    Task DeleteRuleAsync(string projectId, string env, string forwarderId, string ruleId, CancellationToken ct);
    /// <summary>
    /// DLQ entries are batches addressed by batchId. RetryDlqAsync and DropDlqAsync act on one
    /// batch, while BulkDlqAsync takes a request object instead.
    /// </summary>
    Task<IReadOnlyList<ForwarderDlqBatchDto>> ListDlqAsync(string projectId, string env, string forwarderId, CancellationToken ct);
    Task RetryDlqAsync(string projectId, string env, string forwarderId, string batchId, CancellationToken ct);
    Task DropDlqAsync(string projectId, string env, string forwarderId, string batchId, CancellationToken ct);
    Task BulkDlqAsync(string projectId, string env, string forwarderId, BulkForwarderDlqRequest req, CancellationToken ct);
}
