namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

/// <summary>
/// Body for re-setting an existing platform secret. Name does not appear —
/// the catalog row's Name is immutable.
/// </summary>
public sealed record SetSecretBody(
    [property: JsonPropertyName("value")] string Value,
    [property: JsonPropertyName("description")] string? Description);
