using System;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Matchmaking;

// DTOs for the service-to-service matchmaking API (design doc 03 §3.2 — the
// cold, coordination-tier path). Naming is snake_case to match the rest of
// the surface.

/// <summary>Body of <c>POST /v1/matchmaking/find_match</c>.</summary>
public sealed record FindMatchRequest(
    string PlayerId,
    string? Matchmaker = null,
    System.Text.Json.JsonElement? Params = null,
    int WaitMs = 0,
    int SearchAgeMs = 0,
    // Optional. If absent, generated as "r-" + Guid.CreateVersion7() (design doc 03 §1.4).
    string? RoomName = null);

/// <summary>
/// Result of an Allocate. <see cref="ExpiresAt"/> is the lease's expiry as
/// reported by the allocator, for observability (design doc 03 §3.3 — play
/// never treats it as advisory).
/// </summary>
public sealed record ReservationResult(
    string RoomName,
    string ReservationToken,
    // Lease expiry as reported by the allocator, for observability. Play never
    // treats it as advisory (design doc 03 §3.3).
    DateTimeOffset ExpiresAt,
    // The Connect object as the service chose to report it (provisional §1.3 shape).
    System.Text.Json.JsonElement? Connect = null,
    // Provisioned Region. Ack_match echoes this into play_rooms.region so a
    // JoinByCode landing on play resolves the Region the assignment payload
    // reports back (design 02 §1.6/§3.2).
    string? Region = null,
    // The Attributes object as the service chose to report it — the matchmaker's
    // room-level matching attributes embedded at reservation time (design 03
    // §1.5b). Opaque on play; echoed into play_rooms.attributes.
    System.Text.Json.JsonElement? Attributes = null);

/// <summary>Connection info returned by <c>GET /v1/rooms/{room_name}/connect</c>.</summary>
public sealed record RoomConnect(
    string Host,
    int Port,
    string Transport, // "ws" | "tcp"
    string? ConnectString = null,
    string? Region = null);

/// <summary>Body of <c>POST /v1/servers/launch</c> — manual launch (design doc 03 §1.7).</summary>
public sealed record LaunchServerRequest(string Region);

/// <summary>Reply of <c>POST /v1/servers/launch</c>.</summary>
/// <param name="DeploymentId">
/// The ASG's <c>Name</c> — the opaque, service-side <c>server_id</c> the
/// instance enrolls under on first heartbeat (design doc 03 §1.7).
/// </param>
public sealed record LaunchServerResponse(
    [property: JsonPropertyName("deployment_id")] string DeploymentId,
    [property: JsonPropertyName("region")] string Region,
    [property: JsonPropertyName("pop")] string? Pop = null);
