/*
 * Erases a player already resolved in a project env, given an actor id and an optional reason.
 */
using VelbeTec.Platform.Domain.Players;

namespace VelbeTec.Platform.Application.Players;

public interface IPlayerEraser
{
    Task EraseAsync(string projectId, string env, Player player, string actorId, string? reason, CancellationToken ct);
}
