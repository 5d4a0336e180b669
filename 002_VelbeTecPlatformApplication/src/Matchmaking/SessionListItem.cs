using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// One row of a session listing, exactly what a matchmaking search returns and
/// what game code filters.
///
/// This is the wire shape the execution server builds its _list response from,
/// so it sits in Application: both the HTTP adapter (to shape a response) and
/// the SDK client (to read one) share a single definition instead of each
/// declaring its own copy.
///
/// connect and attributes are forwarded untouched. The platform never reads
/// them: connect is a token the game mints and every join hands a client, and
/// attributes carry the arbitrary filter values game code matches on. The
/// platform admits, drains and reports; what a listing means is the game's call.
///
/// These deserialize with default (camelCase-free) reflection binding, so the
/// snake_case Name annotations are what actually map the wire names.
/// </summary>
/// <param name="FunctionSlug">Provisioning identity. Room ids are not unique across functions, so a listing that spans more than one function must show this.</param>
public sealed record SessionListItem(
[property: JsonPropertyName("function_slug")] string FunctionSlug,
[property: JsonPropertyName("room_name")] string RoomName,
int Players,
int Capacity,
[property: JsonPropertyName("age_sec")] int AgeSec,
string State,
bool Closing,
[property: JsonPropertyName("placement_state")] string PlacementState,
bool Open,
[property: JsonPropertyName("drain_until")] DateTimeOffset? DrainUntil,
[property: JsonPropertyName("registered_at")] DateTimeOffset RegisteredAt,
[property: JsonPropertyName("drain_cause")] string? DrainCause = null,
JsonElement? Connect = null,
string? Region = null,
JsonElement? Attributes = null,
[property: JsonPropertyName("instance_id")] string? InstanceId = null,
// The id of the run whose executor server hosts this room, once the live
// server has proven the placement is real rather than inferred from rooms
// appearing stably.
[property: JsonPropertyName("executor_run")] string? ExecutorRun = null,
// Launch reservations outstanding for this scope on the app instance that
// served this listing (reservations are per-instance, not scope state;
// game-rooms/ADR-003 makes the authoritative gate). Omitted (0) by servers
// that predate it, and by the listing paths that do not share this gate.
[property: JsonPropertyName("reservations_held")] int ReservationsHeld = 0,
// game-rooms/ADR-005: set by the sweep after two consecutive heartbeats in
// which the room's reported roster_hash mismatched the platform's stored
// participants while a repair roster was expected — the repair-join never
// landed, or the room's roster drifted from its durable record. Omitted
// (false) by servers that predate it.
[property: JsonPropertyName("presence_divergence")] bool PresenceDivergence = false);

/// <summary>
/// One participant of a session, for the dashboard's live-sessions detail
/// view. The player's screen name when a start record named one; a survivor
/// carries none and the client falls back to the id.
/// Shared Application shape alongside SessionListItem, so the adapter does not
/// declare its own copy.
/// </summary>
public sealed record SessionParticipantItem(
[property: JsonPropertyName("player_id")] string PlayerId,
[property: JsonPropertyName("admitted_at")] DateTimeOffset AdmittedAt,
bool Connected,
[property: JsonPropertyName("display_name")] string? DisplayName = null);
