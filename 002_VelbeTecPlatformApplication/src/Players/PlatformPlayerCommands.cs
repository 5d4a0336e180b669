/*
 * Immutable records that carry player link, unlink and merge requests, plus the body describing a
 * provider-link conflict between a current and a conflicting party. They hold data only, with
 * trailing optional fields defaulting to null.
 */
using VelbeTec.Platform.Domain.Players;

namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerLinkRequest(
    string Provider,
    string ProviderToken,
    string? Mode = null,
    string? Nonce = null,
    string? DisplayName = null);

public sealed record PlayerUnlinkRequest(string Provider, string? PlrId = null);

public sealed record PlayerMergeRequest(
    string PrimaryPlrId,
    string AbsorbedPlrId,
    string Provider,
    string ProviderToken,
    string? Mode = null,
    string? Nonce = null);

public sealed record PlayerAuthConflictParty(
    string Id,
    string Kind,
    DateTime Joined,
    DateTime? LastSeen);

public sealed record PlayerAuthConflictBody(
    string Provider,
    PlayerAuthConflictParty Current,
    PlayerAuthConflictParty Conflicting)
{
    /// <summary>
    /// Not a positional parameter, so every instance keeps this value unless an object initializer
    /// sets it. It still takes part in record equality and ToString.
    /// </summary>
    public string Error { get; init; } = "provider_already_linked";
}
