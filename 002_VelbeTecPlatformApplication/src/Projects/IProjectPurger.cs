namespace VelbeTec.Platform.Application.Projects;

// the project purge, shared by the retention worker and the operator purge route
public interface IProjectPurger
{
    // the whole project; true when the project was purged and its row removed
    Task<bool> PurgeProjectAsync(string projectId, CancellationToken ct);
    // one env
    Task PurgeEnvAsync(string envId, CancellationToken ct);
}
