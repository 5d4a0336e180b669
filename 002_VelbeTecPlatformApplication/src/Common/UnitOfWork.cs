namespace VelbeTec.Platform.Application.Common;

/// <summary>
/// Runs work inside a storage transaction.
/// </summary>
public interface IUnitOfWork
{
    Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> work, CancellationToken ct);

    Task ExecuteAsync(Func<CancellationToken, Task> work, CancellationToken ct);

    /// <summary>
    /// By default maxAttempts is ignored and the work runs once. Retries happen only in
    /// implementations that supply their own body.
    /// </summary>
    public Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> work, int maxAttempts, CancellationToken ct)
        => ExecuteAsync(work, ct);

    /// <summary>
    /// By default the marker is unused and Unresolved is null. Callers must therefore treat a null
    /// receipt as an outcome that is not tracked.
    /// </summary>
    public async Task<MarkedCommit<T>> ExecuteMarkedAsync<T>(
        OperationMarker marker,
        Func<CancellationToken, Task<T>> work,
        int maxAttempts,
        CancellationToken ct)
        => new(await ExecuteAsync(work, maxAttempts, ct), Unresolved: null);
}

/// <summary>
/// Store-neutral description of the mutation a marked transaction is making.
/// </summary>
public sealed record OperationMarker(
    string? OperationId,
    string? ProjectId,
    string? Env,
    string Kind,
    string Subject);

/// <summary>
/// A marked transaction's result plus its unresolved receipt: <paramref name="Value"/>
/// is the work's result; <paramref name="Unresolved"/> resolves to the commit's
/// outcome. <see langword="null"/> when the outcome is not tracked.
/// </summary>
public sealed record MarkedCommit<T>(T Value, Task<CommitOutcome>? Unresolved);
