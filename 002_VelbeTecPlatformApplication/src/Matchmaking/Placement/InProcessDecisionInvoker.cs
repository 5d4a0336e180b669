namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>
/// The IN-PROCESS decision invoker — invokes the already-resolved <see cref="IPlacementAlgorithm"/>
/// directly (no network, no token) and hands its verdict back as a completed task.
/// </summary>
public sealed class InProcessDecisionInvoker : IPlacementDecisionInvoker
{
    private readonly IPlacementAlgorithm _algorithm;

    public InProcessDecisionInvoker(IPlacementAlgorithm algorithm) => _algorithm = algorithm;

    /// <summary>
    /// The token is never consulted. Decide runs before the task exists, so its exceptions throw to
    /// the caller rather than fault the task.
    /// </summary>
    public Task<PlacementVerdict> InvokeAsync(PlacementInput input, CancellationToken ct)
        => Task.FromResult(_algorithm.Decide(input));
}
