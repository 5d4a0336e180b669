using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// A start-up report a machine sends about one phase of its start-up.
/// </summary>
public sealed record StartupReportRequest(
    string Phase,
    string Status,
    [property: JsonPropertyName("exit_code")] int? ExitCode = null,
    string? Detail = null);
