/*
 * Declares the contract for an organization's audit log: paged listing, single-event lookup, CSV
 * export as a stream, and recording a new event.
 */
using VelbeTec.Platform.Application.AuditLog;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IAuditLogService
{
    Task<Page<AuditEventDto>> ListAsync(string orgId, string env, AuditLogFilter f, CancellationToken ct);
    Task<AuditEventDto> GetAsync(string orgId, string env, string eventId, CancellationToken ct);
    Task<Stream> ExportCsvAsync(string orgId, string env, AuditLogFilter f, CancellationToken ct);

    /// <summary>
    /// ip and ct are optional, so an event can be recorded from the six strings alone.
    /// </summary>
    Task RecordAsync(string orgId, string userId, string userName, string action,
        string target, string detail, string? ip = null, CancellationToken ct = default);
}
