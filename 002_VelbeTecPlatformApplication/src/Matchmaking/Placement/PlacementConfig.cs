namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>
/// The placement portion of a MatchmakingConfig — the closed v1 enums + limits
/// (access-mode, drain, timeout, fill-strategy).
/// </summary>
public sealed record PlacementConfig(
    string ConfigId,
    string Name,
    PlacementAccessMode AccessMode,
    PlacementFillStrategy FillStrategy,
    int DrainWindowSeconds,
    int SearchTimeoutSeconds,
    PlacementOnTimeout OnTimeout,
    int? MaxPlayersPerMatch,
    string? AdmissionFilterJson,
    string? LobbyStateSchemaRef,
    string? SettingsJson,
    string? DecisionFunctionSlug = null)
{
    /// <summary>
    /// The fallback drain window is 120 seconds, two minutes. ManifestDefault uses it, so changing
    /// it affects every setup with no placement section.
    /// </summary>
    public const int DefaultDrainWindowSeconds = 120;
    /// <summary>
    /// ManifestDefault pairs this 30-second search timeout with NotFound, so a fallback search that
    /// runs past it is not-found.
    /// </summary>
    public const int DefaultSearchTimeoutSeconds = 30;

    /// <summary>The fallback used when no placement section is configured:
    /// open access, fill-first, default drain and search windows, not-found on timeout.</summary>
    public static PlacementConfig ManifestDefault { get; } = new(
        ConfigId: null, Name: null,
        AccessMode: PlacementAccessMode.Open,
        FillStrategy: PlacementFillStrategy.FillFirst,
        DrainWindowSeconds: DefaultDrainWindowSeconds,
        SearchTimeoutSeconds: DefaultSearchTimeoutSeconds,
        OnTimeout: PlacementOnTimeout.NotFound,
        MaxPlayersPerMatch: null,
        AdmissionFilterJson: null, LobbyStateSchemaRef: null, SettingsJson: null);
}
