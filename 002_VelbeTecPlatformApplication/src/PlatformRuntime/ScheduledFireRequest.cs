namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// The internal request the scheduled dispatcher hands the runtime. <see cref="TriggerId"/> and
/// <see cref="Cause"/> identify the trigger and why it fired.
/// </summary>
public sealed record ScheduledFireRequest(
    string ProjectId,
    string FunctionId,
    string Slug,
    string RuntimeUrl,
    string TriggerId,
    string Cause,
    int? TimeoutS,
    string? Env = null,
    string TriggerType = "scheduled",
    string? Body = null);
