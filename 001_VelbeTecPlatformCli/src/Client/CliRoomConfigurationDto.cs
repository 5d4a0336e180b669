/*
 * Describes one function's room settings as read from JSON, with the snake_case names mapped onto
 * the properties by attribute.
 */
namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

/// <summary>
/// Only the idle timeout is nullable; every other number is a plain int, so a JSON null in any of
/// them makes deserialization throw.
/// </summary>
public sealed record CliRoomConfigurationDto(
    [property: JsonPropertyName("function_id")]
    string FunctionId,

    [property: JsonPropertyName("function_slug")]
    string FunctionSlug,

    [property: JsonPropertyName("capacity")]
    int Capacity,

    [property: JsonPropertyName("reservation_ttl_seconds")]
    int ReservationTtlSeconds,

    [property: JsonPropertyName("room_lifetime_seconds")]
    int RoomLifetimeSeconds,

    [property: JsonPropertyName("room_idle_timeout_seconds")]
    int? RoomIdleTimeoutSeconds,

    [property: JsonPropertyName("max_rooms")]
    int MaxRooms,

    [property: JsonPropertyName("version")]
    int Version,

    [property: JsonPropertyName("updated_at")]
    DateTime UpdatedAt,

    [property: JsonPropertyName("updated_by")]
    string UpdatedBy
);
