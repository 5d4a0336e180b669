namespace VelbeTec.Platform.Application.Projects;

// the env-copy write path
public interface IEnvCopyExecutor
{
    /// <summary>
    /// Runs the copy for one env of a project. Crash leftovers are handled separately by
    /// ReapInterruptedAsync.
    /// </summary>
    Task ExecuteAsync(string projectId, string envId, CancellationToken ct);
    // recovers copies interrupted by a crash
    Task ReapInterruptedAsync(CancellationToken ct);
}
