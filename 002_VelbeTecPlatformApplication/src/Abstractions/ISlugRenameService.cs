using VelbeTec.Platform.Application.Projects;

namespace VelbeTec.Platform.Application.Abstractions;

public interface ISlugRenameService
{
    /// <summary>Regenerates the org's slug and those of all its projects.</summary>
    Task<SlugRegenerateResult?> RegenerateOrgSlugAsync(string orgId, string actorId, SlugRegenerateRequest req, CancellationToken ct);
    /// <summary>
    /// Renames only this project. RegenerateOrgSlugAsync also renames every project under the org.
    /// </summary>
    Task<SlugRegenerateResult?> RegenerateProjectSlugAsync(string projectId, string actorId, SlugRegenerateRequest req, CancellationToken ct);
}
