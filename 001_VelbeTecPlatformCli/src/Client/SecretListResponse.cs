/*
 * Wraps the secret catalog list, whose entries arrive under the JSON key "data".
 */
namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

public sealed record SecretListResponse([property: JsonPropertyName("data")] PlatformSecretDto[] Data);
