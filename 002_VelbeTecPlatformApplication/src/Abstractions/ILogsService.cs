/*
 * Declares paged, filtered reading of log lines for one function in a project environment.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Abstractions;

public interface ILogsService
{
    Task<Page<LogLineDto>> ListAsync(string projectId, string env, string functionId, LogsFilter f, CancellationToken ct);
}
