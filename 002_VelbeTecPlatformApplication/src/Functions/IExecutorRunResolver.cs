namespace VelbeTec.Platform.Application.Functions;

using VelbeTec.Platform.Domain.Functions;

/// <summary>
/// Резолвер `executorRunId` для каждой функции в окружении.
/// </summary>
public interface IExecutorRunResolver
{
    /// <summary>Возвращает <c>executorRunId</c> для одной функции или null, если ран не настроен.</summary>
    Task<string?> ResolveAsync(CloudFunction fn, CancellationToken ct);

    /// <summary>Batch-вариация для табличных view'ов. functionKey → executorRunId (только настроенные).</summary>
    Task<IReadOnlyDictionary<string, string>> ResolveManyAsync(
        string projectId,
        string? env,
        IReadOnlyList<CloudFunction> functions,
        CancellationToken ct);
}
