using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>Startup report entry for a pool machine.</summary>
public sealed record CliStartupReportDto(
    [property: JsonPropertyName("phase")] string Phase,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("exit_code")] int? ExitCode,
    [property: JsonPropertyName("detail")] string Detail,
    [property: JsonPropertyName("at")] DateTimeOffset At,
    [property: JsonPropertyName("source")] string Source);

/// <summary>Machine pool row.</summary>
public sealed record CliPoolMachineDto(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("state")] string State,
    [property: JsonPropertyName("image_version")] string ImageVersion,
    [property: JsonPropertyName("last_error")] string LastError,
    [property: JsonPropertyName("draining_at")] DateTimeOffset? DrainingAt = null,
    [property: JsonPropertyName("dead_at")] DateTimeOffset? DeadAt = null,
    [property: JsonPropertyName("startup_report")] CliStartupReportDto[]? StartupReport = null);

/// <summary>Body for updating the machine pool.</summary>
public sealed record CliMachinePoolPutBody(
    [property: JsonPropertyName("desired_size")] int DesiredSize,
    [property: JsonPropertyName("rooms_per_machine")] int RoomsPerMachine,
    [property: JsonPropertyName("image_version")] string ImageVersion);
