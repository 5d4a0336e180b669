using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The per-request, captured-room half of the pool-operation primitive (DESIGN.md §16.2
/// <i>Pool operation</i>). Shares the resolved-module capability the pool loop uses
/// (<c>ModuleMinMax</c> + <c>ModulePrepareWarm</c>) but NEVER blocks for readiness and
/// NEVER invokes the fail-closed scope fetch — <c>PlaceAsync</c> returns once the room
/// is placed in a non-warming cohort (or the warm budget elapses for a cold launch).
/// </summary>
public interface IPooledRoomLauncher
{
    /// <summary>
    /// Takes a name factory rather than a fixed name, so the launcher decides when, and whether, a
    /// fresh room name is minted. attributes is optional.
    /// </summary>
    Task<PooledRoomPlacement> PlaceAsync(RoomScope scope, string region, Func<string> newRoomName, JsonElement? attributes, LaunchOrigin origin, CancellationToken ct);
}
