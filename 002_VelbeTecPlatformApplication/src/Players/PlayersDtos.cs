using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Players;

/// <summary>A player as the console player list/detail renders it.</summary>
public sealed record PlayerSummaryDto(
    string Id,
    string Name,
    string? Email,
    string Status,
    IReadOnlyList<string> Sso,
    string? Country,
    DateTime? LastSeen,
    string Joined,
    // Defaults to "registered" for a registered player.
    string? Kind = "registered",
    // Present only for an anonymous session; never a raw fingerprint.
    string? LastFingerprintHash = null,
    // Set only on a row that was merged into another player (a redirect row).
    string? MergedIntoPlayerId = null);

/// <summary>`GET /api/v1/platform/players` filters. Provider means a linked SSO provider.</summary>
public sealed record PlayersFilter(string? Status, string? Provider, string? LastSeen, string? Q, string? Cursor, int Limit = PageLimit.Default, string? Kind = null, string? FingerprintHash = null, string? MergedInto = null);

/// <summary>The paged player list. <c>total</c> is OPTIONAL — null when it can't be computed cheaply.</summary>
public sealed record PlayerList(
    [property: JsonPropertyName("data")] IReadOnlyList<PlayerSummaryDto> Data,
    [property: JsonPropertyName("page")] PageInfo PageInfo,
    [property: JsonPropertyName("total")] long? Total)
{
    // The primary constructor lets a caller that can't compute a total cheaply pass null, and
    // `total` is nullable in the JSON wire shape.
    /// <summary>Builds a paged list with the canonical envelope — `total` OPTIONAL.</summary>
    public PlayerList(IReadOnlyList<PlayerSummaryDto> data, string? cursorNext, long? total) : this(data, new PageInfo(cursorNext, null, cursorNext is not null), total) { }
}

/// <summary>The moderation reason body (optional — the route defaults it).</summary>
public sealed record ModerationRequest(string? Reason);

/// <summary>Body of <c>POST players/{id}/unban</c>. Reason is OPTIONAL.</summary>
public sealed record UnbanRequest(string? Reason);

/// <summary>The bulk player-action body.</summary>
public sealed record BulkPlayerRequest(IReadOnlyList<string> Ids, string? Reason);
