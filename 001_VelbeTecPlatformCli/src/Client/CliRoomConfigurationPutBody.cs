/*
 * Carries five room settings under the same JSON names as CliRoomConfigurationDto, without its
 * function, version and update fields.
 */
namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

/// <summary>
/// RoomIdleTimeoutSeconds is the only field here that may be null.
/// </summary>
public sealed record CliRoomConfigurationPutBody(
    [property: JsonPropertyName("capacity")] int Capacity,
    [property: JsonPropertyName("reservation_ttl_seconds")] int ReservationTtlSeconds,
    [property: JsonPropertyName("room_lifetime_seconds")] int RoomLifetimeSeconds,
    [property: JsonPropertyName("room_idle_timeout_seconds")] int? RoomIdleTimeoutSeconds,
    [property: JsonPropertyName("max_rooms")] int MaxRooms
);
