/*
 * Holds a JSON response whose items sit in a "data" array.
 */
namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

public sealed record CliDataList<T>(
    [property: JsonPropertyName("data")]
    T[] Data
);
