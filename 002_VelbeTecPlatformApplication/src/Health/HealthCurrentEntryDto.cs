namespace VelbeTec.Platform.Application.Health;

/// <summary>
/// One row of the current-time read model: the latest probe per (pop, system).
/// `CurrentStatus` is the derived status; `LastStatus` and `LastSignal` are what the last
/// probe reported. `LastOutcome` is the last probe's outcome, or `null` when there is none.
/// </summary>
public sealed record HealthCurrentEntryDto(
    string Pop,
    string System,
    string CurrentStatus,
    string LastStatus,
    string? LastSignal,
    DateTime LastProbeAt,
    int SecondsSinceProbe,
    string? LastOutcome = null);
