using VelbeTec.Platform.Domain.Matchmaking;

namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>
/// The computed, gate-neutral read model for one room: the base state plus drain timing and the
/// gate flags. Derived on demand from the executor-owned snapshot + drain config — never persisted.
/// </summary>
/// <param name="State">The base placement state: Open / Full / SelfClosed, overridden to Draining inside
/// the drain window, and SessionClosing once <c>CloseSession</c> is in flight.</param>
/// <param name="Draining">True when inside the lifetime drain window (a distinct state + flag).</param>
/// <param name="DrainCause">Why it is draining: <c>lifetime</c>. Null when not draining.</param>
/// <param name="DrainUntil">When the server terminates = registeredAt + lifetime (null when unknown).</param>
/// <param name="OpenFlag">The room's own open flag as reported in the snapshot.</param>
public sealed record RoomPlacementStatus(
    RoomPlacementState State,
    bool Draining,
    string? DrainCause,
    DateTimeOffset? DrainUntil,
    bool OpenFlag);
