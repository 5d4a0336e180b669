using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The room-attributes convention for platform-reserved keys, chiefly the identity of the player who
/// requested the room.
/// </summary>
public static class RoomAttributes
{
    public const string RequestedByPlayerIdKey = "requested_by_player_id";

    /// <summary>Whether a decoded attribute set names a <see cref="RequestedByPlayerIdKey"/> requester.</summary>
    public static bool NamesRequester(JsonElement? attributes)
        => attributes is { ValueKind: JsonValueKind.Object } a
           && a.TryGetProperty(RequestedByPlayerIdKey, out _);

    /// <summary>The decoded set with the requester identity set on top.</summary>
    public static JsonElement WithRequester(JsonElement? attributes, string requestedByPlayerId)
    {
        // Attributes that are null or not a JSON object are replaced by an empty object, not
        // merged.
        var obj = attributes is { ValueKind: JsonValueKind.Object } a
            ? JsonNode.Parse(a.GetRawText())!.AsObject()
            : new JsonObject();
        obj[RequestedByPlayerIdKey] = requestedByPlayerId;
        // Clone, because the document and its root element are disposed on return.
        using var doc = JsonDocument.Parse(obj.ToJsonString());
        return doc.RootElement.Clone();
    }

    /// <summary>
    /// The stored JSON copy with the requester identity set on top. A held copy that does not parse to
    /// an object is replaced.
    /// </summary>
    public static string WithRequester(string? attributesJson, string? requestedByPlayerId)
    {
        // With no requester, the input is returned unchanged, null included.
        if (requestedByPlayerId is null) return attributesJson!;
        JsonObject obj;
        if (string.IsNullOrWhiteSpace(attributesJson))
        {
            obj = new JsonObject();
        }
        else
        {
            // Unparseable JSON or a non-object value is discarded and replaced.
            try { obj = JsonNode.Parse(attributesJson) as JsonObject ?? new JsonObject(); }
            catch (JsonException) { obj = new JsonObject(); }
        }

        // When the same requester is already stored, the original string is returned without
        // re-serialising.
        if (obj[RequestedByPlayerIdKey] is JsonValue existingValue
            && existingValue.TryGetValue<string>(out var existing)
            && existing == requestedByPlayerId)
            return attributesJson!;
        obj[RequestedByPlayerIdKey] = requestedByPlayerId;
        return obj.ToJsonString();
    }
}
