/*
 * Audit events live per org and are added one at a time or as a batch. Reads filter by org and
 * environment, with a row cap: take for the filtered list and limit for export.
 */
using VelbeTec.Platform.Domain.Organization;

namespace VelbeTec.Platform.Application.AuditLog;

public interface IAuditEventStore
{
    Task AddAsync(AuditEvent auditEvent, CancellationToken ct);
    Task AddManyAsync(IReadOnlyCollection<AuditEvent> auditEvents, CancellationToken ct);
    Task<IReadOnlyList<AuditEvent>> ListAsync(string orgId, string env, AuditLogFilter f, int take, CancellationToken ct);
    Task<AuditEvent> FindAsync(string orgId, string env, string eventId, CancellationToken ct);
    Task<IReadOnlyList<AuditEvent>> ListForExportAsync(string orgId, string env, int limit, CancellationToken ct);
    /// <summary>
    /// Only this read drops the environment. It matches actions by a substring and also by a set of
    /// exact names.
    /// </summary>
    Task<IReadOnlyList<AuditEvent>> ListByActionAsync(string orgId, string actionSubstring, IReadOnlyCollection<string> actionExact, CancellationToken ct);
}
