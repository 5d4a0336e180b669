using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// Regions are project-scoped with no env argument.
/// </summary>
public interface IRegionsService
{
    /// <summary>
    /// Not ExampleLocked, so listing stays open on example projects. Only UpdateAsync carries the
    /// lock.
    /// </summary>
    Task<IReadOnlyList<RegionDto>> ListAsync(string projectId, CancellationToken ct);
    /// <summary>Partial merge update of a region (only the fields the body set). Example projects are read-only.</summary>
    [ExampleLocked]
    Task<RegionDto> UpdateAsync(string projectId, string regionId, UpdateRegionRequest req, CancellationToken ct);
}
