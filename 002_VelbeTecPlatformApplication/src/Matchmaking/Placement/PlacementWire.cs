using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>
/// The placement decision on the wire: <c>"place"</c> / <c>"start"</c> / <c>"wait"</c>.
///
/// Decoding is deliberately forgiving about unrecognised actions: they decode to <c>null</c>.
/// </summary>
public sealed record PlacementVerdictWire(string Kind, string? RoomName);

/// <summary>
/// Decoding does not invert encoding for every verdict. A Place or Start with a blank room name
/// encodes fine but decodes to null.
/// </summary>
public static class PlacementWire
{
    /// <summary>snake_case enum and property names on the wire.</summary>
    public static JsonSerializerOptions Options { get; } =
        new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) },
        };

    /// <summary>
    /// Any kind other than Place or Start encodes as "wait" with no room name, including an
    /// undefined enum value.
    /// </summary>
    public static PlacementVerdictWire ToWire(PlacementVerdict verdict) => verdict.Kind switch
    {
        PlacementVerdictKind.Place => new PlacementVerdictWire("place", verdict.RoomName),
        PlacementVerdictKind.Start => new PlacementVerdictWire("start", verdict.RoomName),
        _ => new PlacementVerdictWire("wait", null),
    };

    /// <summary>
    /// Returns <c>null</c> for an action this service does not know, and for a place or start
    /// without a room name.
    /// </summary>
    public static PlacementVerdict? FromWire(PlacementVerdictWire? wire) => wire?.Kind switch
    {
        "place" => !string.IsNullOrWhiteSpace(wire.RoomName) ? PlacementVerdict.Place(wire.RoomName) : null,
        "start" => !string.IsNullOrWhiteSpace(wire.RoomName) ? PlacementVerdict.Start(wire.RoomName) : null,
        "wait" => PlacementVerdict.Wait,
        _ => null,
    };
}
