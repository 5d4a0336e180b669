namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>Resolves the placement config a matchmaker or a room lifecycle event runs under.</summary>
public interface IMatchmakerConfigResolver
{
    Task<PlacementConfig> ResolveAsync(RoomScope scope, string matchmakerName, CancellationToken ct);

    Task<PlacementConfig> ResolveForLifecycleAsync(RoomScope scope, CancellationToken ct);
}

/// <summary>A pure placement decision over the candidate rooms.</summary>
public interface IPlacementAlgorithm
{
    PlacementVerdict Decide(PlacementInput input);
}

/// <summary>Invokes the placement decision and hands its verdict back.</summary>
public interface IPlacementDecisionInvoker
{
    Task<PlacementVerdict> InvokeAsync(PlacementInput input, CancellationToken ct);
}
