using VelbeTec.Platform.Application.Matchmaking.Placement;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// An admission filter evaluator that admits every player, whatever the filter says.
/// </summary>
internal sealed class AlwaysPassAdmissionFilterEvaluator : IAdmissionFilterEvaluator
{
    public static readonly AlwaysPassAdmissionFilterEvaluator Instance = new();

    /// <summary>
    /// The scope, player and filter are never read, so every call admits the player.
    /// </summary>
    public Task<bool> PassesAsync(RoomScope scope, string playerId,
        ParsedAdmissionFilter filter, CancellationToken ct)
        => Task.FromResult(true);
}
