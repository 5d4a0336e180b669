using VelbeTec.Platform.Domain.Matchmaking;
using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>Server-owned room create/refresh (ADR 5 boundary: no client can seed server truth).</summary>
public sealed record UpsertRoomRequest(
    string RoomName,
    int Players,
    int Capacity,
    string? State = null,
    JsonElement? Attributes = null,
    bool? Open = null,
    DateTimeOffset? CreatedAt = null,
    // The server-real player directory window: players + authoritative join seq. Authoritative-plane only
    // (needs the 'server' capability); create-only, not a refresh contract.
    IReadOnlyList<RosterMember>? Roster = null,
    long? RosterSeq = null,
    // Out-of-band presentation connect hint (so a refresh that omits it doesn't erase it). The SDK's
    // upsertRealm sends it as a TOP-LEVEL connect field; the wait-call "Alternative B" reads it from here.
    JsonElement? Connect = null,
    // The publishing instance's geo (drives geo placement). Refresh-updates like State.
    string? Region = null,
    // Durable server identity + roster digest + authoritative count: fence gate 0 (row OUTVOTES token). count is a
    // player hint only when SDK Roster omitted. C1.
    string? InstanceId = null,
    string? RosterHash = null,
    long? RosterCount = null,
    // Server-asserted mesh envelope (authoritative plane). Refresh-updates like Roster/RosterSeq — omitting it keeps
    // the current advertisement (ADR 17).
    JsonElement? Peer = null);

/// <summary>
/// Result of redeeming a player's seat reservation. Ok is the success flag. Error is a non-nullable
/// positional parameter, so every construction must pass it, success included. RoomName, PlayerId
/// and ErrorCode default to null, so a failure can be built from Ok and Error alone, while a
/// success has to set them explicitly. As a record, two results are equal only when all five fields
/// match.
/// </summary>
public sealed record ConsumeReservationResult(
    bool Ok,
    string Error,
    string? RoomName = null,
    string? PlayerId = null,
    string? ErrorCode = null);

/// <summary>
/// What an upsert resulted in — the SAME conditional write the cluster assignment used. <c>Open</c> and
/// <c>OpenRefused</c> are one truth: a refusal is face value, not a fallback hint (a restart losing both was the old
/// join hole).
/// </summary>
public sealed record UpsertRoomOutcome(
    bool Created,
    string PlacementState,
    bool Open,
    bool Draining,
    string? DrainCause,
    DateTimeOffset? DrainUntil,
    bool OpenRefused,
    // What the conditional write saw on the row's roster (the contended value): the 'count' OpenRefused denies on. An empty PUT
    // under a live roster surfaces 'roster_not_submitted' HERE, not as a facade reject (the PUT returns 200, ADR-2 R2).
    string? RosterCheck = null);
