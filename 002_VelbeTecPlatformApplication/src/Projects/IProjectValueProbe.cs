namespace VelbeTec.Platform.Application.Projects;

// whether a (project, env) holds any data
public interface IProjectValueProbe
{
    /// <summary>
    /// Checks one env of one project. Probing several envs takes one call each.
    /// </summary>
    Task<bool> HasValueAsync(string projectId, string env, CancellationToken ct);
}
