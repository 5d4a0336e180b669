using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>
/// All fields are nullable with null defaults, so an omitted manifest key stays distinguishable
/// from an explicit value.
/// </summary>
public sealed record ManifestScaling(
    [property: JsonPropertyName("policy")] string? Policy = null,
    [property: JsonPropertyName("desired_replicas")] int? DesiredReplicas = null,
    [property: JsonPropertyName("min_replicas")] int? MinReplicas = null,
    [property: JsonPropertyName("max_replicas")] int? MaxReplicas = null);

// matchmaking-programmable-foundation MX0/RC6.3 — the room-type / client room-channel rule
// declaration inside an Operation manifest. STUDIO-UNRELEASED = OMITTED or enabled:false ⇒ zero
// behavior change; the platform enforces simple rules (validate MaxRooms/buffer ranges, transition
// close-first, redirect-to-disabled-sibling, declared-wins seeding) and holds config as inert data
// with telemetry — it runs NO enforcement/allocation code from this block.
public sealed record MatchmakingManifest(
    [property: JsonPropertyName("enabled")] bool Enabled = false,
    [property: JsonPropertyName("capacity")] int? Capacity = null,
    [property: JsonPropertyName("reservation_ttl_seconds")] int? ReservationTtlSeconds = null,
    [property: JsonPropertyName("room_lifetime_seconds")] int? RoomLifetimeSeconds = null,
    [property: JsonPropertyName("room_idle_timeout_seconds")] int? RoomIdleTimeoutSeconds = null,
    [property: JsonPropertyName("max_rooms")] int? MaxRooms = null);
