/*
 * Two immutable player records: a full one holding moderation, last IP, fingerprint hash and merge
 * details, and a slimmer one without them.
 */
namespace VelbeTec.Platform.Application.Players;

/// <summary>
/// The last four parameters are optional, so a caller can omit them: Kind becomes "registered" and
/// the fingerprint and merge fields become null.
/// </summary>
public sealed record PlayerDto(
    string Id,
    string Name,
    string Email,
    string Status,
    IReadOnlyList<string> Sso,
    string Country,
    string LastIp,
    DateTime? LastSeen,
    string Joined,
    PlayerModerationDto Moderation,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    string Kind = "registered",
    string? LastFingerprintHash = null,
    string? MergedIntoPlayerId = null,
    DateTime? MergedAt = null);

/// <summary>
/// Slim runtime projection of a player.
/// Strips LastIp/Moderation and the fingerprint and merge fields.
/// </summary>
public sealed record RuntimePlayerDto(
    string Id,
    string Kind,
    string Name,
    string Email,
    string Status,
    IReadOnlyList<string> Sso,
    string Country,
    DateTime? LastSeen,
    string Joined,
    DateTime CreatedAt,
    DateTime UpdatedAt);
