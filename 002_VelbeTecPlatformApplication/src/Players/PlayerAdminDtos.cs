using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Players;

/// <summary>
/// Filter for the link-conflicts queue. <paramref name="Limit"/> defaults to 50.
/// </summary>
public sealed record PlayerLinkConflictsFilter(string? Status, string? Provider, string? Cursor, int Limit = PageLimit.Default);

/// <summary>
/// Resolve an open link conflict. <paramref name="Resolution"/> is "set_active" (promote the minted row to Active) or "revoke"
/// (mark it failed).
/// </summary>
public sealed record PlayerLinkConflictResolveRequest(string Resolution, string? Note);

/// <summary>
/// A resource/session control-plane event.
/// <paramref name="Actor"/> is null for system events.
/// </summary>
public sealed record PlayerEventDto(
    string Id,
    UserRefDto? Actor,
    string? Target,
    string Action,
    string? Detail,
    IReadOnlyDictionary<string, object?>? Extra,
    string? Ip,
    DateTime At);

/// <summary>
/// Filter for the control-plane event stream. <paramref name="Target"/>/<paramref name="Action"/> are optional matches;
/// <paramref name="Since"/>/<paramref name="Until"/> clip the stream to a time window; <paramref name="Cursor"/> is the
/// opaque paging cursor.
/// </summary>
public sealed record PlayerEventsFilter(string? Target, string? Action, DateTime? Since, DateTime? Until, string? Cursor, int Limit = PageLimit.Default);

/// <summary>
/// A session as the cross-user admin view sees it. <paramref name="Provider"/> is null for native sessions.
/// <paramref name="LastActiveAt"/> is when the server last saw the session active.
/// <paramref name="ExpiresAt"/>/<paramref name="RevokedAt"/> cover active and revoked rows.
/// </summary>
public sealed record PlayerSessionDto(
    string Id,
    string Device,
    string? Location,
    string? Ip,
    string? Provider,
    DateTime LastActiveAt,
    DateTime ExpiresAt,
    bool Online,
    DateTime? RevokedAt = null);
