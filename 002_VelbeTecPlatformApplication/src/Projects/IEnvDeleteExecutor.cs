namespace VelbeTec.Platform.Application.Projects;

// the env-teardown write path
public interface IEnvDeleteExecutor
{
    /// <summary>
    /// Overload without options. The next one takes explicit EnvTeardownOptions.
    /// </summary>
    Task ExecuteAsync(string envId, CancellationToken ct);
    // same, with caller-supplied teardown options
    Task ExecuteAsync(string envId, EnvTeardownOptions options, CancellationToken ct);
}
