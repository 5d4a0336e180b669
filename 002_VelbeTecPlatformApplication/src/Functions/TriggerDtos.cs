/*
 * Declares immutable records that describe a trigger, its optional retry policy and dead-letter
 * details, and a named secret binding with its status.
 */
namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// Most members are nullable, but only Entity, Fields and Ops have default values, so positional
/// callers may leave out just those last three.
/// </summary>
public sealed record TriggerDto(
    string Id,
    string Type,
    bool Enabled,
    string? Method,
    string Path,
    string? Visibility,
    string? Cors,
    string? RateLimit,
    string Auth,
    string? Channel,
    string? Filter,
    string? Delivery,
    int? Concurrency,
    RetryPolicyDto? Retry,
    DlqInfoDto? Dlq,
    string? RpcMethod,
    string? Signature,
    string? Cron,
    string? Timezone,
    string? CatchUp,
    int? TimeoutS,
    DateTime? LastFireAt,
    string? LastFireStatus,
    double? LastFireDurationS,
    DateTime? NextFireAt,
    string? Entity = null,
    IReadOnlyList<string>? Fields = null,
    IReadOnlyList<string>? Ops = null);

public sealed record RetryPolicyDto(int MaxAttempts, string Backoff);

public sealed record DlqInfoDto(bool Enabled, int ParkedCount);

public sealed record SecretBindingDto(string Name, string Status);
