namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>
/// The MANIFEST-DEFAULT resolver: it returns <see cref="PlacementConfig.ManifestDefault"/>
/// for any matchmaker and for every lifecycle event.
/// </summary>
public sealed class ManifestDefaultConfigResolver : IMatchmakerConfigResolver
{
    /// <summary>
    /// Scope, matchmaker name and token are ignored. Every call completes at once with
    /// ManifestDefault.
    /// </summary>
    public Task<PlacementConfig> ResolveAsync(RoomScope scope, string matchmakerName, CancellationToken ct)
        => Task.FromResult(PlacementConfig.ManifestDefault);

    // This resolver has no per-matchmaker config, so a lifecycle event gets the same manifest default.
    public Task<PlacementConfig> ResolveForLifecycleAsync(RoomScope scope, CancellationToken ct)
        => Task.FromResult(PlacementConfig.ManifestDefault);
}
