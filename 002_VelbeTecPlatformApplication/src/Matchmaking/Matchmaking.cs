/*
 * Defines the JSON shapes for matchmaker configurations: a create request in which every field is
 * nullable, and a response DTO that makes name, enabled flag, access mode, drain window, search
 * timeout, room types and timestamps required values. Multi-word members get snake_case JSON names
 * from attributes, and the admission filter and settings stay as raw JsonElement values.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Because every member is nullable, a field missing from the JSON and one sent as null both arrive
/// as null. The property: target puts each attribute on the generated property, where
/// System.Text.Json reads it.
/// </summary>
public sealed record MatchmakerConfigCreateRequest(
    string? Name,
    bool? Enabled,
    [property: JsonPropertyName("access_mode")] string? AccessMode,
    [property: JsonPropertyName("fill_strategy")] string? FillStrategy,
    [property: JsonPropertyName("drain_window_seconds")] int? DrainWindowSeconds,
    [property: JsonPropertyName("search_timeout_seconds")] int? SearchTimeoutSeconds,
    [property: JsonPropertyName("on_timeout")] string? OnTimeout,
    [property: JsonPropertyName("max_players_per_match")] int? MaxPlayersPerMatch,
    [property: JsonPropertyName("admission_filter")] JsonElement? AdmissionFilter,
    [property: JsonPropertyName("lobby_state_schema_ref")] string? LobbyStateSchemaRef,
    [property: JsonPropertyName("decision_function_slug")] string? DecisionFunctionSlug,
    JsonElement? Settings,
    [property: JsonPropertyName("room_types")] IReadOnlyList<MatchmakerRoomTypeLinkDto>? RoomTypes);

/// <summary>
/// Room types use a separate response link type from the request's MatchmakerRoomTypeLinkDto.
/// </summary>
public sealed record MatchmakerConfigDto(
    string? Id,
    [property: JsonPropertyName("project_id")] string? ProjectId,
    string? Env,
    string Name,
    bool Enabled,
    [property: JsonPropertyName("access_mode")] string AccessMode,
    [property: JsonPropertyName("fill_strategy")] string? FillStrategy,
    [property: JsonPropertyName("drain_window_seconds")] int DrainWindowSeconds,
    [property: JsonPropertyName("search_timeout_seconds")] int SearchTimeoutSeconds,
    [property: JsonPropertyName("on_timeout")] string? OnTimeout,
    [property: JsonPropertyName("max_players_per_match")] int? MaxPlayersPerMatch,
    [property: JsonPropertyName("admission_filter")] JsonElement? AdmissionFilter,
    [property: JsonPropertyName("lobby_state_schema_ref")] string? LobbyStateSchemaRef,
    [property: JsonPropertyName("decision_function_slug")] string? DecisionFunctionSlug,
    [property: JsonPropertyName("settings")] JsonElement? Settings,
    [property: JsonPropertyName("room_types")] IReadOnlyList<MatchmakerRoomTypeLinkResponseDto> RoomTypes,
    [property: JsonPropertyName("created_at")] DateTime CreatedAt,
    [property: JsonPropertyName("updated_at")] DateTime UpdatedAt);
