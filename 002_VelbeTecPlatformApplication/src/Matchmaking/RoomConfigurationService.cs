using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
///     A function's room configuration: capacity, the reservation TTL, the lifetime/idle bounds,
///     and the `max_rooms` cap.
/// </summary>
/// <param name="FunctionId">The function whose configuration this is.</param>
/// <param name="FunctionSlug">The function slug.</param>
/// <param name="Capacity">The roster size of a room.</param>
/// <param name="ReservationTtlSeconds">How long a reservation blocks a seat.</param>
/// <param name="RoomLifetimeSeconds">The lifetime ceiling of a room.</param>
/// <param name="RoomIdleTimeoutSeconds">The idle cap; null = disabled.</param>
/// <param name="MaxRooms">How many rooms the function may open.</param>
/// <param name="Version">The configuration version.</param>
/// <param name="UpdatedAt">When the row was last written.</param>
/// <param name="UpdatedBy">Who last wrote it.</param>
public sealed record RoomConfigurationDto(
    [property: JsonPropertyName("function_id")] string FunctionId,
    [property: JsonPropertyName("function_slug")] string FunctionSlug,
    int Capacity,
    [property: JsonPropertyName("reservation_ttl_seconds")]
    int ReservationTtlSeconds,
    [property: JsonPropertyName("room_lifetime_seconds")]
    int RoomLifetimeSeconds,
    [property: JsonPropertyName("room_idle_timeout_seconds")]
    int? RoomIdleTimeoutSeconds,
    [property: JsonPropertyName("max_rooms")]
    int MaxRooms,
    int Version,
    [property: JsonPropertyName("updated_at")]
    DateTime UpdatedAt,
    [property: JsonPropertyName("updated_by")]
    string UpdatedBy);

/// <summary>
///     What the developer writes for one function's room configuration.
/// </summary>
/// <param name="Capacity">How many players fill the roster.</param>
/// <param name="ReservationTtlSeconds">How long a reservation blocks a seat before lapsing.</param>
/// <param name="RoomLifetimeSeconds">The lifetime ceiling of a room.</param>
/// <param name="RoomIdleTimeoutSeconds">The idle cap; null = disabled.</param>
/// <param name="MaxRooms">How many rooms the function may hold open.</param>
public sealed record
    RoomConfigurationPutRequest(
        int Capacity,
        [property: JsonPropertyName("reservation_ttl_seconds")]
        int ReservationTtlSeconds,
        [property: JsonPropertyName("room_lifetime_seconds")]
        int RoomLifetimeSeconds,
        [property: JsonPropertyName("room_idle_timeout_seconds")]
        int? RoomIdleTimeoutSeconds,
        [property: JsonPropertyName("max_rooms")]
        int MaxRooms);

/// <summary>The outcome of a configuration write: the stored row and whether it was new.</summary>
/// <param name="Config">The row after the write.</param>
/// <param name="Created">True when this was the first save rather than an edit.</param>
public sealed record RoomConfigurationPutOutcome(
    RoomConfigurationDto Config,
    bool Created);
