namespace VelbeTec.Platform.Application.Projects;

using Domain.Organization;

// Resolves the env names a project considers valid: its active (ready, not soft-deleted)
// project_env rows, ordered by name. A project without any rows falls back to
// `ProjectEnvSeeds.Names`.
public static class ProjectEnvNames
{
    public static async Task<IReadOnlyList<string>> ResolveValidAsync(IProjectEnvStore projectEnvs, string projectId, CancellationToken ct)
    {
        var rows = await projectEnvs.ListAsync(projectId, ct);
        // Seeds apply only when there are zero rows. If rows exist but none is ready and
        // undeleted, the result is an empty list.
        if (rows.Count == 0)
            return ProjectEnvSeeds.Names;
        // Ordinal order does not depend on culture.
        return rows
            .Where(e => e.State == "ready" && e.DeletedAt is null)
            .Select(e => e.Name)
            .OrderBy(n => n, StringComparer.Ordinal)
            .ToList();
    }
}
