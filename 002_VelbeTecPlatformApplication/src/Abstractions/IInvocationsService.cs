/*
 * Declares read-only access to a project's invocations: a filtered page, or one invocation fetched
 * by its runId.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IInvocationsService
{
    Task<Page<InvocationDto>> ListAsync(string projectId, InvocationsFilter f, CancellationToken ct);
    Task<InvocationDto> GetAsync(string projectId, string runId, CancellationToken ct);
}
