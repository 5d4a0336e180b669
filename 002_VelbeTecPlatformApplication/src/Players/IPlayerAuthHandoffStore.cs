using VelbeTec.Platform.Domain.Players;

namespace VelbeTec.Platform.Application.Players;

// the OAuth handoff state held between the start and callback legs
public interface IPlayerAuthHandoffStore
{
    /// <summary>
    /// Added once at start. TakeAsync removes it, so the same state id cannot be taken twice.
    /// </summary>
    Task AddAsync(PlayerAuthHandoff handoff, CancellationToken ct);
    // single-use take: removes and returns the stashed handoff
    Task<PlayerAuthHandoff> TakeAsync(string stateId, CancellationToken ct);
}
