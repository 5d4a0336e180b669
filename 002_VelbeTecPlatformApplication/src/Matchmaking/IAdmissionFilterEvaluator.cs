using VelbeTec.Platform.Application.Matchmaking.Placement;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Decides whether a player passes a room's parsed admission filter.
/// </summary>
public interface IAdmissionFilterEvaluator
{
    Task<bool> PassesAsync(RoomScope scope, string playerId, ParsedAdmissionFilter filter, CancellationToken ct);
}
