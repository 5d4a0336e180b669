namespace VelbeTec.Platform.Application.WorldMaps;

using System.ComponentModel;
using System.Text.Json.Serialization;

/// <summary>The declared shape of one server group in one revision: the chunks it serves and where it runs.</summary>
public sealed record WorldServerGroupInput(
    [property: Description("The studio's name for this server group, 1-48 characters of letters, digits, '.', '_' or '-'. A group whose chunks and pop do not change in a new revision keeps its room.")]
    string Id,
    [property: Description("The chunk ids this server serves; each chunk of the map is in exactly one group.")]
    IReadOnlyList<string> Chunks,
    [property: Description("Optional deployment point (a Region.id such as 'fra-1') to run this server at; omitted = placed by load among the game server's pools.")]
    string? Pop = null);

/// <summary>The declared shape of one chunk: its id and the chunks it borders.</summary>
public sealed record WorldChunkInput(
    [property: Description("The chunk id, 1-48 characters of letters, digits, '.', '_' or '-', unique in the map.")]
    string Id,
    [property: Description("The chunk ids this chunk borders. A border is declared on both sides: if 'a' lists 'b', 'b' must list 'a'.")]
    IReadOnlyList<string>? Neighbours);

/// <summary>The request body of uploading a world map: the declared chunk list, and the server groups that
/// serve it.</summary>
public sealed record WorldMapPutRequest(
    IReadOnlyList<WorldChunkInput> Chunks,
    IReadOnlyList<WorldServerGroupInput>? Servers = null);

/// <summary>One declared chunk as the listing shows it.</summary>
public sealed record WorldChunkDto(string Id, IReadOnlyList<string> Neighbours);

/// <summary>One server group as the listing shows it: the chunks it serves, its deployment
/// point, and its state.</summary>
public sealed record WorldServerDto(
    string Id,
    IReadOnlyList<string> Chunks,
    string? Pop,
    string State,
    [property: JsonPropertyName("room_name")]
    string? RoomName,
    [property: JsonPropertyName("last_error")]
    string? LastError);

/// <summary>The stored world-map document: one revision's chunk list and server groups.</summary>
public sealed record WorldMapDto(
    [property: JsonPropertyName("function_id")] string FunctionId,
    [property: JsonPropertyName("executor_slug")] string ExecutorSlug,
    string Env,
    int Revision,
    [property: JsonPropertyName("content_hash")] string ContentHash,
    [property: JsonPropertyName("uploaded_at")] DateTime UploadedAt,
    [property: JsonPropertyName("uploaded_by")] string UploadedBy,
    IReadOnlyList<WorldChunkDto> Chunks,
    IReadOnlyList<WorldServerDto> Servers);
