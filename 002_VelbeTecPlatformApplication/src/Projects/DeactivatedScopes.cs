namespace VelbeTec.Platform.Application.Projects;

/// <summary>
/// The project pipelines that are off and the environments that are not serving, read once for a
/// batch of candidates rather than once per pool.
/// </summary>
public sealed class DeactivatedScopes
{
    /// <summary>
    /// Shared instance. Nothing in the class mutates its sets after construction, so sharing them
    /// is sound.
    /// </summary>
    public static readonly DeactivatedScopes Empty = new(
        new HashSet<string>(StringComparer.Ordinal), new HashSet<string>(StringComparer.Ordinal));

    private readonly HashSet<string> _projects;
    private readonly HashSet<string> _envs;

    private DeactivatedScopes(HashSet<string> projects, HashSet<string> envs)
    {
        _projects = projects;
        _envs = envs;
    }

    /// <summary>
    /// Sum of deactivated projects and not-serving environments. An environment of a deactivated
    /// project is counted in both.
    /// </summary>
    public int Count => _projects.Count + _envs.Count;

    /// <summary>
    /// True when a pool for <paramref name="env"/> of <paramref name="projectId"/> should not get
    /// capacity. Null <paramref name="env"/> is a whole-project candidate: only the
    /// pipeline toggle applies.
    /// </summary>
    public bool Contains(string projectId, string? env)
    {
        // A deactivated project blocks every environment of it, whatever the env argument is.
        if (_projects.Contains(projectId))
        {
            return true;
        }
        // Example: " Prod " and "prod" match after trimming and lower-casing. The project id is
        // matched as given.
        return env is not null && _envs.Contains(Key(projectId, env));
    }

    public static async Task<DeactivatedScopes> LoadAsync(
        IProjectStore projects, IProjectEnvStore envs, CancellationToken ct)
    {
        var projectIds = new HashSet<string>(
            await projects.ListDeactivatedIdsAsync(ct), StringComparer.Ordinal);
        var envKeys = new HashSet<string>(StringComparer.Ordinal);
        foreach (var env in await envs.ListNotServingAsync(ct))
        {
            envKeys.Add(Key(env.ProjectId, env.Name));
        }
        return new DeactivatedScopes(projectIds, envKeys);
    }

    /// <summary>
    /// Both the loaded names and the queried names go through this, so stored casing or spacing
    /// does not matter.
    /// </summary>
    private static string Key(string projectId, string env) => $"{projectId}/{env.Trim().ToLowerInvariant()}";
}
