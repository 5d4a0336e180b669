namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json;

/// <summary>Result of POST game world wrapper (map JSON + inline-created flag).</summary>
public sealed record CliWorldMapResult(JsonElement Map, bool Created);
