namespace VelbeTec.Platform.Application.Projects;

// the reactivation recovery surface
public interface IProjectReactivator
{
    // revive the project's not-active envs
    Task ReactivateProjectAsync(string projectId, IReadOnlyCollection<string> envNames, CancellationToken ct);

    // restore one env
    Task ReactivateEnvAsync(string projectId, string env, CancellationToken ct);
}
